namespace welreTix.netcore.Controller.ChocoManagementController
{
    /// <summary>
    /// A Chocolatey package a deployment names.
    /// </summary>
    public class ChocoPackage
    {
        public string PackageName { get; set; }
        public string Version { get; set; }
    }
}
