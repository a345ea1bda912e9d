/*
 * Asks for a new user name on a device, with domain, admin flag, password and an optional customer
 * id.
 */
using System;

namespace welreTix.netcore.Data;

public class NewUserNameDto
{
    public Guid DeviceId { get; set; }
    public string DomainName { get; set; }
    public string UserName { get; set; }
    public bool IsAdmin { get; set; }
    public string Password { get; set; }
    public Guid? CustomerId { get; set; }
}
