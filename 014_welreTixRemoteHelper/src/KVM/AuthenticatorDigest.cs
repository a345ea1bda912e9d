/*
 * Authenticates the stream held in m_socket with an MD5 digest challenge-response sent in a binary
 * message format: a header is followed by fields that each start with a one-byte length, and
 * header bytes 5 to 8 hold the payload length, least significant byte first. Authenticate picks
 * the path from m_digestType. For DIGEST it runs AuthFirst to send the user name and service and
 * to parse the realm and nonce, then AuthSecond to compute the response, then sends the completed
 * fields and maps the reply status. For DIGEST2 it hands over to Authenticate2, which repeats the
 * DIGEST2 overload of AuthFirst (that overload parses the challenge and computes and sends the
 * response itself) and ends with the closing message sent by the second AuthSecond. Hashing goes
 * through DigestCalcHA1, DigestCalcResponse and HexMD5, and IntToStrX writes the length fields.
 */
using System.Text;
using System.Security.Cryptography;

namespace welreTix.RemoteHelper.KVM;

/// <summary>
/// Digest Authentication methods
/// </summary>
public class AuthenticatorDigest : Authenticator
{
    /// <summary>
    /// Service path sent in every request and hashed into HA2 as "POST:/RedirectionService". Its 19
    /// characters go on the wire after a one-byte length prefix.
    /// </summary>
    private const string RedirectionService = "/RedirectionService";
    /// <summary>
    /// Method name that AuthSecond passes to DigestCalcResponse as the first part of HA2.
    /// </summary>
    private const string DigestMethod = "POST";
    /// <summary>
    /// Fixed nonce count sent in the nc field and mixed into the response hash. Its eight
    /// characters set NCLength.
    /// </summary>
    private const string DigestNC = "00000002";
    private const string Digest2Qop = "auth";
    /// <summary>
    /// Size of every PacketBuffer and receive array, so one read takes at most 8192 bytes of a
    /// reply.
    /// </summary>
    private const int DataSize = 8192;
    /// <summary>
    /// Upper bounds that ParseBufferLength checks per field. A received length byte above the
    /// matching limit fails the parse.
    /// </summary>
    private const int MAX_LENGTH_REALM_DIGEST = 64;
    private const int MAX_LENGTH_NONCE_DIGEST = 32;
    private const int MAX_LENGTH_SERVICE_DIGEST = 32;
    private const int MAX_LENGTH_CNONCE_DIGEST = 32;
    private const int MAX_LENGTH_QOP_DIGEST = 8;
    public const int MAX_LENGTH_USER_NAME_DIGEST = 64;
    private const int MAX_LENGTH_NC_DIGEST = 32;
    private const int MAX_LENGTH_RESPONSE_DIGEST = 32;
    /// <summary>
    /// Credentials and mode are fixed at construction. m_user and m_pwd go into every hash, and
    /// m_user is also sent in clear as the user-name field.
    /// </summary>
    private string m_user;
    private string m_pwd;
    private AuthType m_digestType;

    /// <summary>
    /// Perform Digest Authentication with the AMT FW
    /// </summary>
    /// <param name="socket">AMT socket</param>
    /// <param name="user">User name</param>
    /// <param name="pwd">User password</param>
    /// <param name="digestType">authentication type Digest or Digest</param>
    public AuthenticatorDigest(Stream socket, string user, string pwd, AuthType digestType) : base(socket)
    {
        this.m_user = user;
        this.m_pwd = pwd;
        this.m_digestType = digestType;
    }

    /// <summary>
    /// Perform Authentication with the AMT FW
    /// </summary>
    public async Task<AuthenticationResult> Authenticate()
    {
        // DIGEST2 goes to the separate Authenticate2 path. Any other type continues with the
        // DIGEST flow below.
        if (AuthType.DIGEST2 == m_digestType)
        {
            return await Authenticate2();
        }

        MSG_DigestAuthentication digestResponse = new MSG_DigestAuthentication();
        // Clearing UserName leaves zeros beyond UserNameLength. AuthFirst fills in the name after
        // parsing the challenge.
        Array.Clear(digestResponse.UserName, 0, digestResponse.UserName.Length);

        // AuthFirst sends the user name and service, receives the challenge, and returns
        // digestResponse with realm, nonce, user and service set.
        var (result, response) = await AuthFirst(digestResponse);

        if (result != AuthenticationResult.Success)
        {
            // A failure from the first exchange is returned unchanged.
            Console.WriteLine("<AuthenticatorDigest::Authenticate> First authentication (only user name) failed");
            return result;
        }
        //extract the relavent data from the packet and sends the next authentication packet

        (result, response) = await AuthSecond(response);
        if (result != AuthenticationResult.Success)
        {
            Console.WriteLine("<AuthenticatorDigest::Authenticate> Second authentication failed");
            return result;
        }

        // The final message is built in a fresh buffer: the header from PrepareAuthMsg, then the
        // seven length-prefixed fields from FillBuffer, which also writes the payload length into
        // bytes 5 to 8.
        PacketBuffer packetSeconAuth = new PacketBuffer(DataSize);
        PrepareAuthMsg(packetSeconAuth, AuthType.DIGEST);
        FillBuffer(packetSeconAuth, response);

        MSG_AuthenticateSession sessionResponse = new MSG_AuthenticateSession();
        sessionResponse.DataLength = (UInt32)(packetSeconAuth.Length - System.Runtime.InteropServices.Marshal.SizeOf(typeof(MSG_AuthenticateSession)));

        try
        {
            // A write error ends authentication with Failure instead of propagating.
            m_socket.Write(packetSeconAuth.Data, 0, packetSeconAuth.Length);
        }
        catch
        {
            return AuthenticationResult.Failure;
        }

        // The same buffer is zeroed and reused for the reply.
        packetSeconAuth.Memset();
        CancellationTokenSource tokenSource = new CancellationTokenSource();
        // The token cancels the read after 30 seconds. Cancellation throws, and the catch turns
        // that into Failure.
        tokenSource.CancelAfter(new TimeSpan(0, 0, 30));
        int readCount = 0;
        try
        {
            readCount = await m_socket.ReadAsync(packetSeconAuth.Data, 0, packetSeconAuth.Length, tokenSource.Token);
        }
        catch
        {
            return AuthenticationResult.Failure;
        }

        packetSeconAuth.Length = readCount;
        // The reply must be exactly the size of MSG_AuthenticateSessionReply. A shorter or longer
        // read is treated as failure.
        if (packetSeconAuth.Length != System.Runtime.InteropServices.Marshal.SizeOf(typeof(MSG_AuthenticateSessionReply)))
        {
            Console.WriteLine("<AuthenticatorDigest::Authenticate> Socket fail receive");
            return AuthenticationResult.Failure;
        }

        MSG_AuthenticateSessionReply packetSeconAuthContent = MSG_AuthenticateSessionReply.FromBytes(packetSeconAuth.Data);
        // The status in the reply header decides the final result through
        // AMTRes2AuthenticationResult.
        return AMTRes2AuthenticationResult(packetSeconAuthContent.hdr.UnionData.Status);
    }

    /// <summary>
    /// Runs the DIGEST2 exchange. AuthFirst is repeated for as long as it returns QopLength 255,
    /// and then the result of the closing AuthSecond is returned.
    /// </summary>
    private async Task<AuthenticationResult> Authenticate2()
    {
        // Seeding the tuple gives response a definite value, which the compiler requires before
        // response is passed to AuthSecond after the loop.
        var (result, response) = (AuthenticationResult.Success, new MSG_DigestAuthentication2());

        MSG_DigestAuthentication2 digestResponse = new MSG_DigestAuthentication2();

        // Setting 255 first makes the loop body run at least once. After that, each AuthFirst
        // result decides whether to go again.
        digestResponse.QopLength = 255;
        Console.WriteLine("ready");
        while (digestResponse.QopLength == 255)
        {
            (result, response) = await AuthFirst(digestResponse);

            if (result != AuthenticationResult.Success)
            {
                Console.WriteLine("<AuthenticatorDigest2::Authenticate2> First authentication (only user name) failed");
                return result;
            }
            // Only the AuthFirst branch outside the challenge case that sees a nonzero byte 1
            // returns QopLength 255. Its other successful returns carry a new structure and end
            // the loop.
            digestResponse = response;
        }


        //extract the relavent data from the packet and sends the next authentication packet
        Console.WriteLine("it ");
        // The digest was already sent inside AuthFirst. This overload only sends the closing
        // message and checks the stream.
        var (resul, response2) = await AuthSecond(response);
        Console.WriteLine(resul);
        return resul;
    }

    /// <summary>
    /// This function send the session authentication digest message.
    /// The AMT responses with 401 status code 
    /// </summary>
    ///<param name="digestResponse">digest with user name equal m_user</param>
    /// <returns>the state of the response 200 if successful or 401 if failed</returns>
    private async Task<(AuthenticationResult, MSG_DigestAuthentication)> AuthFirst(MSG_DigestAuthentication digestResponse)
    {
        // First message: the header from PrepareAuthMsg, then a request in which only the user
        // name and service are set, laid out by FillBuffer.
        PacketBuffer packet = new PacketBuffer(DataSize);
        packet.Memset();
        PrepareAuthMsg(packet, AuthType.DIGEST);

        MSG_DigestAuthentication request = new MSG_DigestAuthentication();
        Array.Clear(request.UserName, 0, request.UserName.Length);

        // The length goes out as a single byte, and the name is copied as ASCII, one byte per
        // character.
        request.UserNameLength = (byte)m_user.Length;
        Buffer.BlockCopy(Encoding.ASCII.GetBytes(m_user), 0, request.UserName, 0, m_user.Length);
        request.ServiceLength = (byte)RedirectionService.Length;
        Buffer.BlockCopy(Encoding.ASCII.GetBytes(RedirectionService), 0, request.Service, 0, RedirectionService.Length);

        FillBuffer(packet, request);
        try
        {
            m_socket.Write(packet.Data, 0, packet.Length);
        }
        catch (Exception)
        {
            return (AuthenticationResult.Failure, new MSG_DigestAuthentication());
        }

        packet.Memset();
        CancellationTokenSource tokenSource = new CancellationTokenSource();
        tokenSource.CancelAfter(new TimeSpan(0, 0, 30));
        int readCount = 0;

        try
        {
            // This read must return exactly the header size, which is checked below. The payload
            // is read separately afterwards.
            readCount = await m_socket.ReadAsync(packet.Data, 0, packet.Length, tokenSource.Token);

        }
        catch (Exception)
        {
            return (AuthenticationResult.Failure, new MSG_DigestAuthentication());
        }

        packet.Length = readCount;

        // A cancellation requested by the time the read returns also counts as failure.
        if (tokenSource.Token.IsCancellationRequested)
        {
            Console.WriteLine("<AuthenticatorDigest::authFirst> Socket fail receive");
            return (AuthenticationResult.Failure, new MSG_DigestAuthentication());
        }
        if (packet.Length != System.Runtime.InteropServices.Marshal.SizeOf(typeof(MSG_AuthenticateSession)))
        {
            Console.WriteLine("<AuthenticatorDigest::authFirst> Socket fail receive");
            return (AuthenticationResult.Failure, new MSG_DigestAuthentication());
        }

        // DataLength from the header gives the number of payload bytes (realm and nonce) still to
        // come.
        var responseHdr = MSG_AuthenticateSession.FromBytes(packet.Data);
        var dataLeft = responseHdr.DataLength;

        // A new 30-second source is created for the payload read.
        tokenSource = new CancellationTokenSource();
        tokenSource.CancelAfter(new TimeSpan(0, 0, 30));
        // Reads the digest authentication response including name,realm and nonce
        try
        {
            // Payload bytes are appended directly after the header, starting at offset
            // packet.Length.
            readCount = await m_socket.ReadAsync(packet.Data, packet.Length, (int)dataLeft);
        }
        catch (Exception)
        {
            return (AuthenticationResult.Failure, new MSG_DigestAuthentication());
        }

        packet.Length += readCount;

        // Fails if the total passes the array size, or if header plus payload differs from the
        // length the header announced. For example, a header announcing 40 bytes must leave
        // packet.Length at the header size plus 40.
        if (tokenSource.Token.IsCancellationRequested || packet.Length > packet.Data.Length)
        {
            return (AuthenticationResult.Failure, new MSG_DigestAuthentication());
        }
        else if (packet.Length != System.Runtime.InteropServices.Marshal.SizeOf(typeof(MSG_AuthenticateSession)) + dataLeft)
        {
            Console.WriteLine("<AuthenticatorDigest::authFirst> Socket fail receive");
            return (AuthenticationResult.Failure, new MSG_DigestAuthentication());
        }

        // Parsing fills only realm and nonce, so the user name and service are copied in
        // afterwards.
        AuthenticationResult result = ParseDigestResponseRealmNonce(packet, ref digestResponse);
        if (result != AuthenticationResult.Success)
        {
            Console.WriteLine("<AuthenticatorDigest::authFirst> Failed to parse the data in packet and initialize the digestResponse structure");
            return (result, new MSG_DigestAuthentication());
        }

        digestResponse.UserNameLength = (byte)this.m_user.Length;
        Buffer.BlockCopy(Encoding.ASCII.GetBytes(m_user), 0, digestResponse.UserName, 0, m_user.Length);
        digestResponse.ServiceLength = (byte)RedirectionService.Length;
        Buffer.BlockCopy(Encoding.ASCII.GetBytes(RedirectionService), 0, digestResponse.Service, 0, RedirectionService.Length);

        FillBuffer(packet, digestResponse);
        return (AuthenticationResult.Success, digestResponse);
    }

    /// <summary>
    /// Runs the whole DIGEST2 exchange on raw byte lists. It sends the user name and service and
    /// reads the reply. If byte 4 is 3, or 4 with byte 1 equal to 1, it parses realm, nonce and,
    /// for type 4, one more field, then computes and sends the MD5 response, returning Success when
    /// byte 1 of the answer is 0. Other replies return at once, with QopLength 255 when byte 1 is
    /// nonzero.
    /// </summary>
    private async Task<(AuthenticationResult, MSG_DigestAuthentication2)> AuthFirst(MSG_DigestAuthentication2 digestResponse)
    {
        PacketBuffer packet = new PacketBuffer(DataSize);
        packet.Memset();
        MSG_DigestAuthentication2 response = new MSG_DigestAuthentication2();
        // Header: the bytes 19, 0, 0, 0, the type byte 4, then four little-endian length bytes,
        // nine bytes in all.
        List<byte> bytelist = new(){19, 0, 0, 0, 4};
        // The payload counts one length byte plus the name, two zero bytes, one length byte plus
        // the service, and four zero bytes, hence the +8. For user "admin" that is 5 + 19 + 8 =
        // 32, giving a 41-byte message.
        bytelist.AddRange(IntToStrX(m_user.Length+RedirectionService.Length+0x8));
        bytelist.Add((byte)m_user.Length);
        bytelist.AddRange(Encoding.ASCII.GetBytes(m_user));
        // In the field order FillBuffer uses for DIGEST2, these zero length bytes sit where realm
        // and nonce go. The four after the service sit where cnonce, nc, response and qop go.
        bytelist.Add(0);
        bytelist.Add(0);
        bytelist.Add((byte)RedirectionService.Length);
        bytelist.AddRange(Encoding.ASCII.GetBytes(RedirectionService));
        bytelist.Add(0);
        bytelist.Add(0);
        bytelist.Add(0);
        bytelist.Add(0);
        packet.Data = bytelist.ToArray();

        CancellationTokenSource tokenSource = new CancellationTokenSource();
        tokenSource.CancelAfter(new TimeSpan(0, 0, 30));
        try
        {
            // A send error ends the attempt with Failure.
            m_socket.Write(packet.Data, 0, packet.Data.Length);
        }
        catch
        {
            Console.WriteLine("<AuthenticatorDigest2::authFirst> Socket fail send");
            return (AuthenticationResult.Failure, new MSG_DigestAuthentication2());
        }

        // A new 8192-byte array receives the reply, because packet.Data was replaced above by the
        // exact-size request.
        packet.Data = new byte[DataSize];
        tokenSource = new CancellationTokenSource();
        tokenSource.CancelAfter(new TimeSpan(0, 0, 30));
        int readCount = 0;
        try
        {
            readCount = await m_socket.ReadAsync(packet.Data, 0, packet.Data.Length);
        }
        catch
        {
            return (AuthenticationResult.Failure, new MSG_DigestAuthentication2());
        }
        packet.Length = readCount;
        
        // Fails on a requested cancellation, on an empty read, or when byte 0 is not 20 while byte
        // 4 is nonzero.
        if (tokenSource.Token.IsCancellationRequested || readCount <= 0 || (packet.Data[0] != 20 && packet.Data[4] > 0))
        {
            Console.WriteLine("<AuthenticatorDigest2::authFirst> Socket fail receive");
            return (AuthenticationResult.Failure, new MSG_DigestAuthentication2());
        }

        //Normal Authentificate
        if (packet.Data[4] == 3 || (packet.Data[4] == 4 && packet.Data[1] == 1))
        {
            //auslesen
            int restData = BitConverter.ToInt32(packet.Data, 5);
            // restData is the little-endian length at bytes 5 to 8. It must be positive and fit
            // inside what was read after the nine-byte header, so with readCount 50 it may be at
            // most 41.
            if (restData <= 0 || readCount < 9 || restData > readCount - 9) return (AuthenticationResult.Failure, new MSG_DigestAuthentication2());
            
            // The payload is copied out so that field offsets start at 0.
            ArraySegment<byte> tempPacket = new ArraySegment<byte>(packet.Data, 9, restData);
            byte[] arrayPacket = tempPacket.ToArray();
            
            var Index = 0;
            // Read variables from the received HTTP packet
            byte lengthRealm = arrayPacket[Index];
            // This check uses >=, so at least one byte remains for the nonce length that follows.
            if (Index + 1 + lengthRealm >= arrayPacket.Length) return (AuthenticationResult.Failure, new MSG_DigestAuthentication2());
            string Realm = Encoding.ASCII.GetString(arrayPacket, Index + 1, lengthRealm);
            Index += lengthRealm + 1;

            byte lengthNonce = arrayPacket[Index];
            // The nonce must lie entirely inside the payload.
            if (Index + 1 + lengthNonce > arrayPacket.Length) return (AuthenticationResult.Failure, new MSG_DigestAuthentication2());
            string Nonce = Encoding.ASCII.GetString(arrayPacket, Index + 1, lengthNonce);
            Index += lengthNonce + 1;

            //Digest erstellen und/oder translatieren zum AMT Response

            response.DigestAuth = new MSG_DigestAuthentication();
            response.DigestAuth.Realm = Encoding.ASCII.GetBytes(Realm);

            string NonceReal = null;
            // A new 32-character hex client nonce is sent in the reply and, for type 4, hashed
            // into hashA2.
            string CNonce = new string(GenerateCNonce()); //CNonce auch im Response Packet (ASCII CNonce)
            response.DigestAuth.CNonce = Encoding.ASCII.GetBytes(Nonce);
            response.DigestAuth.NC = Encoding.ASCII.GetBytes(Nonce);
            response.DigestAuth.Realm = Encoding.ASCII.GetBytes(Realm);
            string NonseCount = DigestNC; //Nonce Counter

            string hashA2 = "";

            if (packet.Data[4]==4) //Wenn es ein DIGEST2 AuthPacket ist wird ein Qop Wert mitgeschickt
            {
                // Type 4 carries a third length-prefixed field. Its text is kept as NonceReal,
                // inserted into hashA2 as nc:cnonce:NonceReal:, and stored in response.Qop.
                if (Index >= arrayPacket.Length) return (AuthenticationResult.Failure, new MSG_DigestAuthentication2());
                byte lengthQop = arrayPacket[Index];
                if (Index + 1 + lengthQop > arrayPacket.Length) return (AuthenticationResult.Failure, new MSG_DigestAuthentication2());
                NonceReal = Encoding.UTF8.GetString(arrayPacket, Index + 1, lengthQop);
                Index += lengthQop + 1;

                hashA2 = $"{NonseCount}:{CNonce}:{NonceReal}:";

                response.Qop = Encoding.UTF8.GetBytes(NonceReal);
            }

            // The response is the lowercase hex MD5 of HA1:nonce:hashA2 followed by
            // MD5(POST:/RedirectionService). For type 3 this gives HA1:nonce:HA2. For type 4 it
            // gives HA1:nonce:nc:cnonce:field:HA2.
            string _Hash2 = HexMD5($"POST:{RedirectionService}");
            string ha1FromSite = HexMD5($"{HexMD5($"{m_user}:{Realm}:{m_pwd}")}:{Nonce}:{hashA2}{_Hash2}");

            //Digest is built via combining all these different responses
            int copiedDataLength = m_user.Length + Realm.Length + Nonce.Length + RedirectionService.Length + CNonce.Length + NonseCount.Length + ha1FromSite.Length + 7;
            // copiedDataLength covers the seven fields plus one length byte each, and type 4 adds
            // the extra field and its length byte. With user 5, realm 10, nonce 32, service 19,
            // cnonce 32, nc 8 and response 32, this gives 138 + 7 = 145, or 150 with a 4-byte
            // extra field.
            if (packet.Data[4] == 4)
            {
                copiedDataLength += NonceReal.Length+1;
            }
            
            // The reply repeats the received type byte at position 4 and lists the fields as user,
            // realm, nonce, service, cnonce, nc, response, then the optional extra field.
            List<byte> bytes = new()
            {
                19, 0, 0, 0, packet.Data[4]
            };
            bytes.AddRange(IntToStrX(copiedDataLength));
            bytes.Add((byte)m_user.Length);
            bytes.AddRange(Encoding.ASCII.GetBytes(m_user));
            bytes.Add((byte)Realm.Length);
            bytes.AddRange(Encoding.ASCII.GetBytes(Realm));
            bytes.Add((byte)Nonce.Length);
            bytes.AddRange(Encoding.ASCII.GetBytes(Nonce));
            bytes.Add((byte)RedirectionService.Length);
            bytes.AddRange(Encoding.ASCII.GetBytes(RedirectionService));
            bytes.Add((byte)CNonce.Length);
            bytes.AddRange(Encoding.ASCII.GetBytes(CNonce));
            bytes.Add((byte)NonseCount.Length);
            bytes.AddRange(Encoding.ASCII.GetBytes(NonseCount));
            bytes.Add((byte)ha1FromSite.Length);
            bytes.AddRange(Encoding.ASCII.GetBytes(ha1FromSite));
            // The extra field is appended only when it was read and is non-empty.
            if (!(string.IsNullOrEmpty(NonceReal)))
            {
                bytes.Add((byte)NonceReal.Length);
                bytes.AddRange(Encoding.ASCII.GetBytes(NonceReal));
            }
            packet.Data = bytes.ToArray();
            try {
                m_socket.Write(packet.Data, 0, packet.Data.Length);
            } catch {
                return (AuthenticationResult.Failure, new MSG_DigestAuthentication2());
            }

            packet.Data = new byte[DataSize];
            tokenSource = new CancellationTokenSource();
            tokenSource.CancelAfter(new TimeSpan(0, 0, 30));
            try
            {
                readCount = await m_socket.ReadAsync(packet.Data, 0, packet.Data.Length);
            }
            catch
            {
                return (AuthenticationResult.Failure, new MSG_DigestAuthentication2());
            }

            // Success needs a non-empty answer whose byte 1 is 0. No other byte of the answer is
            // examined.
            if (readCount != 0 && packet.Data[1] == 0) {
                return (AuthenticationResult.Success, new MSG_DigestAuthentication2());
            }
            return (AuthenticationResult.Failure, new MSG_DigestAuthentication2());
        }
        else
        {
            // Outside the challenge case, a byte 1 of 0 is answered with the same eight-byte
            // message, starting with 64, that AuthSecond sends, and the call returns Success.
            if (packet.Data[1] == 0)
            {
                m_socket.Write(new byte[] { 64, 0, 0, 0, 0, 0, 0, 0 });
                return (AuthenticationResult.Success, response);
            }
            // A nonzero byte 1 returns Success with QopLength 255, which makes Authenticate2 call
            // again.
            response.QopLength = 255;
            return (AuthenticationResult.Success, response);
        }
    }
    /// <summary>
    /// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex digits. For ASCII-only input this
    /// matches the ASCII encoding used in DigestCalcHA1 and DigestCalcResponse.
    /// </summary>
    string HexMD5(string input)
    {
        using MD5 md5 = MD5.Create();
        byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
        return BitConverter.ToString(hash).Replace("-", "").ToLower();
    }

    /// <summary>
    /// This function computes the digest response from realm, nonce and a new client nonce.
    /// </summary>
    ///<param name="digestResponse">digest with user name equal m_user</param>
    /// <returns>the result and the digest holding client nonce, nonce count and response</returns>
    private async Task<(AuthenticationResult, MSG_DigestAuthentication)> AuthSecond(MSG_DigestAuthentication digestResponse, string qop = null)
    {
        //Concatenated string to make a Response for the digest auth
        string HA1 = string.Empty, Response = string.Empty, HA2 = string.Empty;
        // Arrays one slot past each limit receive copies of realm, nonce and service, truncated to
        // the array size if the source is longer.
        var realm = new char[MAX_LENGTH_REALM_DIGEST + 1];
        var nonce = new char[MAX_LENGTH_NONCE_DIGEST + 1];
        var service = new char[MAX_LENGTH_SERVICE_DIGEST + 1];
        Array.Clear(realm, 0, realm.Length);
        Array.Clear(nonce, 0, nonce.Length);
        Array.Clear(service, 0, service.Length);
        //asigns the values in the digest into needed data
        Array.Copy(digestResponse.Realm, realm, Math.Min(digestResponse.Realm.Length, realm.Length));
        Array.Copy(digestResponse.Nonce, nonce, Math.Min(digestResponse.Nonce.Length, nonce.Length));
        Array.Copy(digestResponse.Service, service, Math.Min(digestResponse.Service.Length, service.Length));

        // A new client nonce is made on each call, and its 32 characters are stored in CNonce as
        // ASCII.
        char[] ClientNonce = GenerateCNonce();
        digestResponse.CNonceLength = (byte)ClientNonce.Length;
        Array.Copy(Encoding.ASCII.GetBytes(ClientNonce), digestResponse.CNonce, digestResponse.CNonceLength);


        // With algorithm "MD5" the md5-sess branch is skipped, so HA1 is MD5(user:realm:password).
        HA1 = DigestCalcHA1("MD5", m_user, new string(realm), m_pwd, new string(nonce), new string(ClientNonce)); // "HASH1:NONCE:CNONCE "
        // With qop left null, the response is MD5(HA1:nonce:HA2), where HA2 is MD5(POST:service).
        // The HA2 argument stays empty because it is used only for auth-int.
        Response = DigestCalcResponse(HA1, new string(nonce), DigestNC, new string(ClientNonce), qop, DigestMethod, new string(service), HA2);

        //adds it to the ResponseArray
        digestResponse.ResponseLength = (byte)Response.Length;
        // The hex response always has 32 characters, equal to MAX_LENGTH_RESPONSE_DIGEST.
        Array.Copy(Encoding.ASCII.GetBytes(Response), digestResponse.Response, digestResponse.ResponseLength);
        //Nonce Count "00000002"
        byte LengthOfDigestNC = (byte)DigestNC.Length;
        digestResponse.NCLength = LengthOfDigestNC;
        Array.Copy(Encoding.ASCII.GetBytes(DigestNC), digestResponse.NC, digestResponse.NCLength);

        return (AuthenticationResult.Success, digestResponse);
    }
    /// <summary>
    /// This function sends the session done message.
    /// </summary>
    ///<param name="digestResponse">digest with user name equal m_user</param>
    /// <returns>success if the stream is still readable and writable</returns>
    private async Task<(AuthenticationResult, MSG_DigestAuthentication2)> AuthSecond(MSG_DigestAuthentication2 digestResponse)
    {
        //Send Session is Done
        PacketBuffer packetDone = new PacketBuffer(DataSize);
        // The closing message is eight bytes starting with 64, the same bytes AuthFirst sends in
        // its direct-success case.
        packetDone.Data = new byte[] { 64, 0, 0, 0, 0, 0, 0, 0 };
        try
        {
            m_socket.Write(packetDone.Data, 0, packetDone.Data.Length);
        }
        catch
        {
            return (AuthenticationResult.Failure, new MSG_DigestAuthentication2());
        }

        packetDone.Data = new byte[DataSize];
        CancellationTokenSource tokenSource = new CancellationTokenSource();
        tokenSource.CancelAfter(new TimeSpan(0, 0, 30));
        // Success means the write went through and the stream still reports that it can read and
        // write. No reply is read here.
        if (m_socket.CanRead && m_socket.CanWrite && !tokenSource.Token.IsCancellationRequested) {
            return (AuthenticationResult.Success, new MSG_DigestAuthentication2());
            }

        return (AuthenticationResult.Failure, new MSG_DigestAuthentication2());
    }
    /// <summary>
    /// Produces 32 lowercase hex characters from RandomNumberGenerator. Each draw from 0 to 15 maps
    /// to '0' to '9' or 'a' to 'f', so 11 becomes 'b'.
    /// </summary>
    private char[] GenerateCNonce()
    {
        char[] ClientNonce = new char[MAX_LENGTH_CNONCE_DIGEST];
        for (int i = 0; i < MAX_LENGTH_CNONCE_DIGEST; i++)
        {
            // Valid Chars for ACII to hex encode (sorta)
            int randomvalue = RandomNumberGenerator.GetInt32(16);
            ClientNonce[i] = (char)(randomvalue < 10 ? '0' + randomvalue : 'a' + (randomvalue - 10));
        }
        return ClientNonce;
    }
    /// <summary>
    /// This function fills the authentication digest packet
    /// </summary>
    /// <param name="packet">the authentication packet</param>
    /// <param name="request">digest with user name, realm, nonce and service</param>
    private void FillBuffer(PacketBuffer packet, MSG_DigestAuthentication request)
    {
        // Fields start right after the header. Each is one length byte followed by that many
        // bytes, in the order user, realm, nonce, service, cnonce, nc, response.
        int offset = System.Runtime.InteropServices.Marshal.SizeOf(typeof(MSG_AuthenticateSession));
        // Take provided fields (username, realm...) and put it into a single packet, the format req by Intel Me
        packet.Data[offset++] = request.UserNameLength;
        Buffer.BlockCopy(request.UserName, 0, packet.Data, offset, request.UserNameLength);
        offset += request.UserNameLength;
        packet.Data[offset++] = request.RealmLength;
        Buffer.BlockCopy(request.Realm, 0, packet.Data, offset, request.RealmLength);
        offset += request.RealmLength;
        packet.Data[offset++] = request.NonceLength;
        Buffer.BlockCopy(request.Nonce, 0, packet.Data, offset, request.NonceLength);
        offset += request.NonceLength;
        packet.Data[offset++] = request.ServiceLength;
        Buffer.BlockCopy(request.Service, 0, packet.Data, offset, request.ServiceLength);
        offset += request.ServiceLength;
        packet.Data[offset++] = request.CNonceLength;
        Buffer.BlockCopy(request.CNonce, 0, packet.Data, offset, request.CNonceLength);
        offset += request.CNonceLength;
        packet.Data[offset++] = request.NCLength;
        Buffer.BlockCopy(request.NC, 0, packet.Data, offset, request.NCLength);
        offset += request.NCLength;
        packet.Data[offset++] = request.ResponseLength;
        Buffer.BlockCopy(request.Response, 0, packet.Data, offset, request.ResponseLength);
        offset += request.ResponseLength;
        // take everything and adds it to the packet
        var dataLeft = (uint)(offset - System.Runtime.InteropServices.Marshal.SizeOf(typeof(MSG_AuthenticateSession)));
        // dataLeft is the payload size and is added to packet.Length. With field lengths 5, 10,
        // 32, 19, 32, 8 and 32 it is 138 + 7 = 145.
        packet.Length += (int)dataLeft;
        var header = MSG_AuthenticateSession.FromBytes(packet.Data);
        header.DataLength = dataLeft;
        // The payload length goes into bytes 5 to 8 least significant first, so 145 is written as
        // 145, 0, 0, 0.
        IntToStrX((int)dataLeft).CopyTo(packet.Data, 5);
    }
    /// <summary>
    /// This function fills the authentication digest packet
    /// </summary>
    /// <param name="packet">the authentication packet</param>
    /// <param name="request">digest with user name, realm, nonce and service</param>
    private void FillBuffer(PacketBuffer packet, MSG_DigestAuthentication2 request)
    {
        // Same layout as the other overload, taken from DigestAuth, plus a trailing qop field from
        // QopLength and Qop. The nonce length byte is written only when Nonce is non-empty, and
        // copies are skipped for arrays that are empty or, where checked, null.
        int offset = System.Runtime.InteropServices.Marshal.SizeOf(typeof(MSG_AuthenticateSession));
        // Any exception raised in this block is swallowed, leaving the packet as far as it had
        // been written.
        try
        {
            packet.Data[offset++] = request.DigestAuth.UserNameLength;
            Buffer.BlockCopy(request.DigestAuth.UserName, 0, packet.Data, offset, request.DigestAuth.UserNameLength);
            offset += request.DigestAuth.UserNameLength;
            packet.Data[offset++] = request.DigestAuth.RealmLength;

            if(request.DigestAuth.Realm.Length != 0)
            {
                Buffer.BlockCopy(request.DigestAuth.Realm, 0, packet.Data, offset, request.DigestAuth.RealmLength);
            }

            offset += request.DigestAuth.RealmLength;

            if (request.DigestAuth.Nonce.Length != 0)
            {
                packet.Data[offset++] = request.DigestAuth.NonceLength;
                Buffer.BlockCopy(request.DigestAuth.Nonce, 0, packet.Data, offset, request.DigestAuth.NonceLength);
                offset += request.DigestAuth.NonceLength;
            }

            packet.Data[offset++] = request.DigestAuth.ServiceLength;
            Buffer.BlockCopy(request.DigestAuth.Service, 0, packet.Data, offset, request.DigestAuth.ServiceLength);
            offset += request.DigestAuth.ServiceLength;
            packet.Data[offset++] = request.DigestAuth.CNonceLength;
            if (request.DigestAuth.CNonce.Length != 0)
            {
                Buffer.BlockCopy(request.DigestAuth.CNonce, 0, packet.Data, offset, request.DigestAuth.CNonceLength);
            }
            
            offset += request.DigestAuth.CNonceLength;
            packet.Data[offset++] = request.DigestAuth.NCLength;
            if (request.DigestAuth.NC != null && request.DigestAuth.NC.Length != 0)
            {
                Buffer.BlockCopy(request.DigestAuth.NC, 0, packet.Data, offset, request.DigestAuth.NCLength);
            }
            
            offset += request.DigestAuth.NCLength;
            packet.Data[offset++] = request.DigestAuth.ResponseLength;
            if (request.DigestAuth.Response != null && request.DigestAuth.Response.Length != 0)
            {
                Buffer.BlockCopy(request.DigestAuth.Response, 0, packet.Data, offset, request.DigestAuth.ResponseLength);
            }
            
            offset += request.DigestAuth.ResponseLength;
            packet.Data[offset++] = request.QopLength;
            if (request.Qop != null && request.Qop.Length != 0)
            {
                Buffer.BlockCopy(request.Qop, 0, packet.Data, offset, request.QopLength);
            }
            
            offset += request.QopLength;
            var dataLeft = (uint)(offset - System.Runtime.InteropServices.Marshal.SizeOf(typeof(MSG_AuthenticateSession)));
            packet.Length += (int)dataLeft;
            var header = MSG_AuthenticateSession.FromBytes(packet.Data);
            header.DataLength = dataLeft;
            IntToStrX((int)dataLeft).CopyTo(packet.Data, 5);
        }
        catch
        {

        }
    }
    /// <summary>
    /// Accepts the reply only when its status is AUTH_STATUS_SUCCESS and its authType byte equals
    /// DIGEST2. It then reads realm and nonce as consecutive length-prefixed fields, which must use
    /// up dataLength exactly, so trailing bytes fail.
    /// </summary>
    private AuthenticationResult ParseDigestResponseRealmNonce(PacketBuffer packet, ref MSG_DigestAuthentication digestResponse)
    {
        MSG_AuthenticateSessionReply packetBuff = MSG_AuthenticateSessionReply.FromBytes(packet.Data);
        if (packetBuff.hdr.UnionData.Status != AUTH_STATUS_SUCCESS || packetBuff.authType != (byte)AuthType.DIGEST2)
        {
            return AuthenticationResult.Failure;
        }
        UInt32 index = 0;
        UInt32 dataLen = packetBuff.dataLength;
        // index and dataLen are shared by both calls, so the nonce is read where the realm ended.
        AuthenticationResult status = ParseBufferLength(packetBuff.data, ref dataLen, ref digestResponse, DIGEST_FIELDS.DIGEST_FIELD_REALM, ref index);
        if (status != AuthenticationResult.Success)
        {
            return status;
        }
        status = ParseBufferLength(packetBuff.data, ref dataLen, ref digestResponse, DIGEST_FIELDS.DIGEST_FIELD_NONCE, ref index);
        if (status != AuthenticationResult.Success)
        {
            return status;
        }
        if (dataLen != 0)
        {
            return AuthenticationResult.Failure;
        }
        return AuthenticationResult.Success;
    }
    /// <summary>
    /// Reads one field. The byte at outIndexBuffer is its length, which must fit in the remaining
    /// bufferLength and the field's limit; on success the bytes go into the matching array and both
    /// counters move past the field. For example, bufferLength 20 and a length byte of 5 leave
    /// bufferLength at 14 and advance the index by 6. On failure the length byte may already have
    /// been consumed.
    /// </summary>
    public AuthenticationResult ParseBufferLength(byte[] buffer, ref UInt32 bufferLength, ref MSG_DigestAuthentication digestResponse, DIGEST_FIELDS field, ref UInt32 outIndexBuffer)
    {
        if (bufferLength < 1)
            return AuthenticationResult.Failure;
        bufferLength--;
        UInt32 retLength = buffer[outIndexBuffer++];
        if (bufferLength < retLength)
            return AuthenticationResult.Failure;

        // DIGEST_FIELD_QOP and any other value not listed reach default and fail.
        switch (field)
        {
            case DIGEST_FIELDS.DIGEST_FIELD_USERNAME:
                if (retLength > MAX_LENGTH_USER_NAME_DIGEST)
                    return AuthenticationResult.Failure;
                digestResponse.UserNameLength = (byte)retLength;
                Array.Copy(buffer, outIndexBuffer, digestResponse.UserName, 0, retLength);
                break;

            case DIGEST_FIELDS.DIGEST_FIELD_REALM:
                if (retLength > MAX_LENGTH_REALM_DIGEST)
                    return AuthenticationResult.Failure;
                digestResponse.RealmLength = (byte)retLength;
                Array.Copy(buffer, outIndexBuffer, digestResponse.Realm, 0, retLength);
                break;

            case DIGEST_FIELDS.DIGEST_FIELD_NONCE:
                if (retLength > MAX_LENGTH_NONCE_DIGEST)
                    return AuthenticationResult.Failure;
                digestResponse.NonceLength = (byte)retLength;
                Array.Copy(buffer, outIndexBuffer, digestResponse.Nonce, 0, retLength);
                break;

            case DIGEST_FIELDS.DIGEST_FIELD_SERVICE:
                if (retLength > MAX_LENGTH_SERVICE_DIGEST)
                    return AuthenticationResult.Failure;
                digestResponse.ServiceLength = (byte)retLength;
                Array.Copy(buffer, outIndexBuffer, digestResponse.Service, 0, retLength);
                break;

            case DIGEST_FIELDS.DIGEST_FIELD_CNONCE:
                if (retLength > MAX_LENGTH_CNONCE_DIGEST)
                    return AuthenticationResult.Failure;
                digestResponse.CNonceLength = (byte)retLength;
                Array.Copy(buffer, outIndexBuffer, digestResponse.CNonce, 0, retLength);
                break;

            case DIGEST_FIELDS.DIGEST_FIELD_NC:
                if (retLength > MAX_LENGTH_NC_DIGEST)
                    return AuthenticationResult.Failure;
                digestResponse.NCLength = (byte)retLength;
                Array.Copy(buffer, outIndexBuffer, digestResponse.NC, 0, retLength);
                break;

            case DIGEST_FIELDS.DIGEST_FIELD_RESPONSE:
                if (retLength > MAX_LENGTH_RESPONSE_DIGEST)
                    return AuthenticationResult.Failure;
                digestResponse.ResponseLength = (byte)retLength;
                Array.Copy(buffer, outIndexBuffer, digestResponse.Response, 0, retLength);
                break;

            default:
                return AuthenticationResult.Failure;
        }
        bufferLength -= retLength;
        outIndexBuffer += retLength;
        return AuthenticationResult.Success;
    }
    /// <summary>
    /// Handles DIGEST_FIELD_QOP itself with the 8-byte limit and forwards every other field to the
    /// first overload, applied to the nested DigestAuth.
    /// </summary>
    public AuthenticationResult ParseBufferLength(byte[] buffer, ref UInt32 bufferLength, ref MSG_DigestAuthentication2 digestResponse, DIGEST_FIELDS field, ref UInt32 outIndexBuffer)
    {
        if (field == DIGEST_FIELDS.DIGEST_FIELD_QOP)
        {
            if (bufferLength < 1)
                return AuthenticationResult.Failure;
            bufferLength--;
            UInt32 retLen = buffer[outIndexBuffer++];
            if (bufferLength < retLen)
                return AuthenticationResult.Failure;
            if (retLen > MAX_LENGTH_QOP_DIGEST)
                return AuthenticationResult.Failure;

            digestResponse.QopLength = (byte)retLen;
            Array.Copy(buffer, outIndexBuffer, digestResponse.Qop, 0, retLen);
            
            bufferLength -= retLen;
            outIndexBuffer += retLen;
            return AuthenticationResult.Success;
        }

        return ParseBufferLength(buffer, ref bufferLength, ref digestResponse.DigestAuth, field, ref outIndexBuffer);
    }
    //System.Security.Cryptography.MD5 hash
    public string DigestCalcHA1(string algorithm, string userName, string realm, string password, string nonce, string cnonce)
    {
        // HA1 is MD5(user:realm:password) in lowercase hex. Only algorithm "md5-sess", in any
        // case, rehashes it as MD5(HA1:nonce:cnonce), so "MD5" or null ignores nonce and cnonce.
        var ha1 = "";
        using (MD5 md5 = MD5.Create())
        {
            var concatenatedValues = $"{userName}:{realm}:{password}";
            var hash = md5.ComputeHash(Encoding.ASCII.GetBytes(concatenatedValues));
            // Apply algorithm transformations
            if (!string.IsNullOrEmpty(algorithm) && algorithm.Equals("md5-sess", StringComparison.OrdinalIgnoreCase))
            {
                concatenatedValues = $"{BitConverter.ToString(hash).Replace("-", "").ToLower()}:{nonce}:{cnonce}";
                hash = md5.ComputeHash(Encoding.ASCII.GetBytes(concatenatedValues));
            }
            // Extract and convert hash to lowercase hexadecimal string
            ha1 = BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
        return ha1;
    }
    /// <summary>
    /// HA2 is MD5(method:uri), with :hEntity added only for qop auth-int. The result is
    /// MD5(ha1:nonce:HA2), or MD5(ha1:nonce:nc:cnonce:qop:HA2) when qop is non-empty, all as
    /// lowercase hex of ASCII input.
    /// </summary>
    public string DigestCalcResponse(string ha1, string nonce, string nonceCount, string cnonce, string qop, string method, string digestUri, string hEntity)
    {
        var HA2 = "";
        using (MD5 md5 = MD5.Create())
        {
            var concatenatedValues = new StringBuilder();
            concatenatedValues.Append(method);
            concatenatedValues.Append(':');
            concatenatedValues.Append(digestUri);
            if (!string.IsNullOrEmpty(qop) && qop.Equals("auth-int", StringComparison.OrdinalIgnoreCase))
            {
                concatenatedValues.Append(':');
                concatenatedValues.Append(hEntity);
            }
            var hash = md5.ComputeHash(Encoding.ASCII.GetBytes(concatenatedValues.ToString()));
            HA2 = BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
        using (MD5 md5 = MD5.Create())
        {
            var concatenatedValues = new StringBuilder();
            concatenatedValues.Append(ha1);
            concatenatedValues.Append(':');
            concatenatedValues.Append(nonce);
            if (!string.IsNullOrEmpty(qop))
            {
                concatenatedValues.Append(':');
                concatenatedValues.Append(nonceCount);
                concatenatedValues.Append(':');
                concatenatedValues.Append(cnonce);
                concatenatedValues.Append(':');
                concatenatedValues.Append(qop);
            }
            concatenatedValues.Append(':');
            concatenatedValues.Append(HA2);
            var hash = md5.ComputeHash(Encoding.ASCII.GetBytes(concatenatedValues.ToString()));
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
    }
    /// <summary>
    /// Splits v into four bytes, least significant first, so 300 (0x12C) becomes 44, 1, 0, 0. This
    /// is the form written into header bytes 5 to 8.
    /// </summary>
    public static byte[] IntToStrX(int v)
    {
        return new byte[]
        {
            (byte) ((v & 0x000000ff)),
            (byte) ((v & 0x0000ff00) >> 8),
            (byte) ((v & 0x00ff0000) >> 16),
            (byte) ((v & 0xff000000) >> 24)
        };
    }
}
