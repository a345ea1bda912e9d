/*
 * Holds a bearer token and its expiry, deserialized from the auth endpoint.
 */
using System;

namespace welreTix.agent_Updater.ServiceModels
{
    public class AuthResponse
    {
        public DateTime Expiration { get; set; }
        public string Token { get; set; }
    }
}
