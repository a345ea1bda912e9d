/*
 * Holds a token string together with its expiration time.
 */
using System;

namespace welreTix.netcore.Data
{
    public class AuthResponse
    {
        public DateTime Expiration { get; set; }

        public string Token { get; set; }
    }
}
