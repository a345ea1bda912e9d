/*
 * Bearer token and expiry read from the device-token endpoint's JSON reply.
 */
using System;

public class AuthResponse
{
    public DateTime Expiration { get; set; }

    public string Token { get; set; }
}
