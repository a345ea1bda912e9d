/*
 * Builds the authenticate-session request and maps status bytes to results. PrepareAuthMsg
 * marshals a fixed-size MSG_AuthenticateSession, carrying the session-type header and the chosen
 * AuthType, into a PacketBuffer. AMTRes2AuthenticationResult turns a status byte into an
 * AuthenticationResult. The stream given to the constructor is kept in m_socket for use by derived
 * classes; nothing here reads or writes it.
 */
using System.IO;

using System.Security.Cryptography;

using System.Runtime.InteropServices;
using Org.BouncyCastle.Tls;

namespace welreTix.RemoteHelper.KVM
{
    using System;

    public class Authenticator
    {
        #region, Protected Construction & Methods.
        protected System.IO.Stream m_socket;

        public const byte AuthenticateSession = 1;
        public const byte AUTH_STATUS_SUCCESS = 0;
        public const byte AUTH_STATUS_AUDIT_LOG_FULL_OR_LOCKED = 3;

        #endregion

        #region, Constructor & Destructor

        public Authenticator(System.IO.Stream socket)
        {
            this.m_socket = socket;
        }

        ~Authenticator()
        { }
        #endregion

        #region  (Protected) Auth messages helpers
        protected void PrepareAuthMsg(PacketBuffer packet, AuthType authType)
        {

            // MsgHdr
            MSG_AuthenticateSession msg = new MSG_AuthenticateSession
            {
                Hdr = new MsgHdr { Type = AuthenticateSession },
                AuthType = (byte)authType
            };

            // размер всего пакета
            packet.Length = Marshal.SizeOf(typeof(MSG_AuthenticateSession));
            // Exactly the marshalled struct size is copied from offset 0, so packet.Data must be
            // at least that long and ToBytes must return at least that many bytes, or BlockCopy
            // throws.
            Buffer.BlockCopy(msg.ToBytes(), 0, packet.Data, 0, packet.Length);

        }
        protected AuthenticationResult AMTRes2AuthenticationResult(byte status)
        {

            // Only status 0 and 3 are recognised; any other value, for example 1 or 255, collapses
            // to Failure.
            switch (status)
            {
                case AUTH_STATUS_SUCCESS:
                    return AuthenticationResult.Success;
                case AUTH_STATUS_AUDIT_LOG_FULL_OR_LOCKED:
                    return AuthenticationResult.AuditLogFailure;
                default:
                    return AuthenticationResult.Failure;
            }
        }
        #endregion
    }
}
