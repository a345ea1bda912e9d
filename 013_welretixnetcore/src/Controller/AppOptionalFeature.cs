namespace welreTix.netcore.Controller
{
    /// <summary>
    /// One Windows capability as Get-WindowsCapability prints it through ConvertTo-Json (State is
    /// the capability state's number).
    /// </summary>
    public class AppOptionalFeatureRaw
    {
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public int State { get; set; }
        public string Description { get; set; }
        public bool RequiresRestart { get; set; }
    }

    /// <summary>
    /// One Windows capability as the agent keeps it in OptionalAppFeaturesJson.
    /// </summary>
    public class AppOptionalFeature
    {
        public string FeatureInternalName { get; set; }
        public string FeatureShowName { get; set; }
        public int FeatureState { get; set; }
        public string FeatureDescription { get; set; }
        public bool FeatureRequiresRestart { get; set; }
    }
}
