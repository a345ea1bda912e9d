namespace welreTix.netcore.Data
{
    /// <summary>
    /// One group policy setting of a GPO report.
    /// </summary>
    public class GpoEntry
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
