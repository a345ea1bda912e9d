// Stand-in for welreTix.netcore.Ldap.AuthenticationHandler: provisioning of the operational users
// from the directory (AD/LDAP). No directory can be reached here, so it only records what it was
// asked to provision.
namespace welreTix.netcore.Ldap
{
    public static class AuthenticationHandler
    {
        private static readonly List<object> _provisionedSources = new List<object>();

        /// <summary>
        /// Source devices whose LDAP users were asked for, in order.
        /// </summary>
        public static IReadOnlyList<object> ProvisionedSources => _provisionedSources;

        public static bool RoleUserProvisioned { get; private set; }

        public static Task ProvisionOperationalLdapUserAsync(object sourceDevice, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            lock (_provisionedSources)
            {
                _provisionedSources.Add(sourceDevice);
            }
            return Task.CompletedTask;
        }

        public static void ProvisionOperationalRoleUser()
        {
            RoleUserProvisioned = true;
        }
    }
}
