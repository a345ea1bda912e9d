/*
 * Carries a password and a backup password for one user on one device.
 */
using System;

namespace welreTix.netcore.Data;

public class NewPasswordDto
{
    public Guid DeviceId { get; set; }
    public Guid UserId { get; set; }
    public string Password { get; set; }
    public string PasswordBackup { get; set; }
}
