namespace welreTix.netcore.Data
{
    /// <summary>
    /// Progress of a deployment job (Windows Update check or install): percent done and what runs.
    /// </summary>
    public class DoWorkDto
    {
        public int Percent { get; set; }
        public string Message { get; set; }
    }
}
