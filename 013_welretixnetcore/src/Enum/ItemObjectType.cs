/*
 * Lists 29 object kinds numbered implicitly from 0, so Organisation is 0, Device is 5 and
 * UserPrinter is 28. Inserting a member mid-list renumbers every later one.
 */
namespace welreTix.netcore.Enum
{
    public enum ItemObjectType
    {
        Organisation,

        Reseller,

        Customer,

        SubCustomer,

        Branch,

        Device,

        RemoteAdminUser,

        StartVSApp,

        Manufacturer,

        Model,

        CustomerGroup,

        ResellerGroup,

        OrganisationGroup,

        DeviceGroup,

        TimeTracking,

        Executable,

        Diagnose,

        Antivirus,

        WindowsStore,

        FavoritStart,

        FavoritDesktop,

        WindowsDesktopSetting,

        Desktop,

        DeploymentData,

        User,

        ZALRIZAConnectLogin,

        GPO,

        DeployPackage,

        UserPrinter
    }
}
