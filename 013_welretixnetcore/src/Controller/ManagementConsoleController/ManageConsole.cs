using welreTix.netcore.Controller.ChocoManagementController;

namespace welreTix.netcore.Controller.ManagementConsoleController
{
    /// <summary>
    /// What the management console last handed the agent: its Chocolatey catalogue.
    /// </summary>
    public static class ManageConsole
    {
        public static ChocoPackagesDto ChocoPackagesDto { get; set; } = new ChocoPackagesDto();
    }

    public class ChocoPackagesDto
    {
        public List<ChocoPackage> Packages { get; set; } = new List<ChocoPackage>();
    }
}
