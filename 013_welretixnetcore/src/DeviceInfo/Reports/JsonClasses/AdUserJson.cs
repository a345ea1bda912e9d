/*
 * Holds one user entry: DName and Name strings, a TsUser flag, an optional OU name, and
 * password-change and creation times that may be absent.
 */
using System;
using System.DirectoryServices.AccountManagement;

namespace welreTix.netcore.DeviceInfo.Reports.JsonClasses
{
    public class AdUserJson
    {
        public string DName { get; set; }
        public bool TsUser { get; set; }
        public string Name { get; set; }
        public string? OuName { get; set; }
        public DateTime? PasswordLastChange { get; set; }
        public DateTime? UserCreationDate { get; set; }
    }
}
