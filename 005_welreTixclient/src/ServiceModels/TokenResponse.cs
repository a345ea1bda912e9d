using System;

namespace welreTix.client.ServiceModels
{
    /// <summary>
    /// The backend's sign-in answer: the session with its bearer token.
    /// </summary>
    public class TokenResponse
    {
        public SessionDto Session { get; set; }
        public DateTime Expiration { get; set; }
    }

    public class SessionDto
    {
        public string Token { get; set; }
    }

    /// <summary>
    /// The device's sign-in request: its ids and the two hashes the backend checks.
    /// </summary>
    public class CheckDeviceLoginChallenge
    {
        public Guid DeviceID { get; set; }
        public string AuthHash { get; set; }
        public string DoubleCheckAuthHash { get; set; }
        public string CurrentLoggedInDeviceUser { get; set; }
        public Guid MandantId { get; set; }
        public Guid ResellerId { get; set; }
        public Guid CustomerId { get; set; }
    }
}
