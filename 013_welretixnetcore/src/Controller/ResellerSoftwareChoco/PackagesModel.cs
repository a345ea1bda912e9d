using welreTix.netcore.Controller.ChocoManagementController;

namespace welreTix.netcore.Controller.ResellerSoftwareChoco
{
    /// <summary>
    /// Matches package names of a deployment against the software catalogue of the console.
    /// </summary>
    public static class PackagesModel
    {
        /// <summary>
        /// The catalogue packages whose name is one of packageNames (case ignored).
        /// </summary>
        public static List<ChocoPackage> CompareWith(string[] packageNames, List<ChocoPackage> packages)
        {
            if (packageNames == null || packages == null)
                return new List<ChocoPackage>();

            var names = new HashSet<string>(packageNames.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()), StringComparer.OrdinalIgnoreCase);
            return packages.Where(x => x.PackageName != null && names.Contains(x.PackageName)).ToList();
        }
    }
}
