using System;

namespace welreTix.diagnostics.WebAPIs
{
    /// <summary>
    /// Reply to a device login challenge, carrying the token and when it stops being valid.
    /// </summary>
    public class AuthResponse
    {
        /// <param name="Expiration">expiration date/time of jwt</param>
        /// <param name="Token">jwt</param>
        public DateTime Expiration { get; set; }
        public string Token { get; set; }
    }
}
