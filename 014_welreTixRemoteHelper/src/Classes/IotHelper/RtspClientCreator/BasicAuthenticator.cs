namespace welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator
{
    internal class BasicAuthenticator : Authenticator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BasicAuthenticator" /> class.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        public BasicAuthenticator(System.Net.NetworkCredential credentials) : base(credentials)
        {
        }

        /// <summary>
        /// Gets the authentication response.
        /// </summary>
        /// <param name="nonceCounter">The nonce counter.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="method">The method.</param>
        /// <param name="entityBodyBytes">The entity body bytes.</param>
        /// <returns></returns>
        public override string GetResponse(uint nonceCounter, string uri, string method, byte[] entityBodyBytes)
        {
            var authorization = base.Credentials.UserName + ":" + base.Credentials.Password;
            return "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(authorization));
        }
    }
}
