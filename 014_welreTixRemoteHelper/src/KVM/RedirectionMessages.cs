using System;
using System.Runtime.InteropServices;

namespace welreTix.RemoteHelper.KVM;

/// <summary>
/// Authentication types of the Intel AMT redirection protocol (byte 4 of an AuthenticateSession
/// message): 3 digest, 4 digest with qop.
/// </summary>
public enum AuthType : byte
{
    DIGEST = 3,
    DIGEST2 = 4
}

public enum AuthenticationResult
{
    Success,
    Failure,
    AuditLogFailure
}

public enum DIGEST_FIELDS
{
    DIGEST_FIELD_USERNAME,
    DIGEST_FIELD_REALM,
    DIGEST_FIELD_NONCE,
    DIGEST_FIELD_SERVICE,
    DIGEST_FIELD_CNONCE,
    DIGEST_FIELD_NC,
    DIGEST_FIELD_RESPONSE,
    DIGEST_FIELD_QOP
}

/// <summary>
/// A send or receive buffer; Length counts the bytes in use.
/// </summary>
public class PacketBuffer
{
    public byte[] Data { get; set; }
    public int Length { get; set; }

    public PacketBuffer(int size)
    {
        Data = new byte[size];
        Length = size;
    }

    public void Memset()
    {
        Array.Clear(Data, 0, Data.Length);
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MsgHdrUnion
{
    public byte Status;
    public byte Reserved1;
    public byte Reserved2;
}

/// <summary>
/// The first 4 bytes of every redirection message: the command, then status (replies) or
/// reserved bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MsgHdr
{
    public byte Type;
    public MsgHdrUnion UnionData;
}

/// <summary>
/// AuthenticateSession request header: 4 header bytes, the auth type, the little-endian length of
/// the data that follows (9 bytes).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MSG_AuthenticateSession
{
    public MsgHdr Hdr;
    public byte AuthType;
    public UInt32 DataLength;

    public byte[] ToBytes()
    {
        byte[] result = new byte[Marshal.SizeOf(typeof(MSG_AuthenticateSession))];
        MemoryMarshal.Write(result, in this);
        return result;
    }

    public static MSG_AuthenticateSession FromBytes(byte[] data)
    {
        return MemoryMarshal.Read<MSG_AuthenticateSession>(data);
    }
}

/// <summary>
/// AuthenticateSession reply: header (status in UnionData), auth type, data length, data.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MSG_AuthenticateSessionReply
{
    public MsgHdr hdr;
    public byte authType;
    public UInt32 dataLength;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public byte[] data;

    public static MSG_AuthenticateSessionReply FromBytes(byte[] bytes)
    {
        MSG_AuthenticateSession head = MSG_AuthenticateSession.FromBytes(bytes);
        MSG_AuthenticateSessionReply reply = new MSG_AuthenticateSessionReply
        {
            hdr = head.Hdr,
            authType = head.AuthType,
            dataLength = head.DataLength,
            data = new byte[256]
        };
        int offset = Marshal.SizeOf(typeof(MSG_AuthenticateSession));
        Buffer.BlockCopy(bytes, offset, reply.data, 0, (int)Math.Min(reply.data.Length, Math.Max(0, Math.Min(head.DataLength, bytes.Length - offset))));
        return reply;
    }
}

/// <summary>
/// Fields of a digest authentication, each with its length byte.
/// </summary>
public class MSG_DigestAuthentication
{
    public byte UserNameLength;
    public byte[] UserName = new byte[AuthenticatorDigest.MAX_LENGTH_USER_NAME_DIGEST];
    public byte RealmLength;
    public byte[] Realm = new byte[64];
    public byte NonceLength;
    public byte[] Nonce = new byte[32];
    public byte ServiceLength;
    public byte[] Service = new byte[32];
    public byte CNonceLength;
    public byte[] CNonce = new byte[32];
    public byte NCLength;
    public byte[] NC = new byte[32];
    public byte ResponseLength;
    public byte[] Response = new byte[32];
}

/// <summary>
/// Digest authentication with qop.
/// </summary>
public class MSG_DigestAuthentication2
{
    public MSG_DigestAuthentication DigestAuth = new MSG_DigestAuthentication();
    public byte QopLength;
    public byte[] Qop = new byte[8];
}
