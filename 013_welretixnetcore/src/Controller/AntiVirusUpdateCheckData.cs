namespace welreTix.netcore.Data
{
    /// <summary>
    /// Where an antivirus logs a failed signature update: the event id that counts as "not up to
    /// date" when it appears in the log within the last EventlogHours. EventlogQuery selects a
    /// channel path (read by EventLogQuery) instead of a classic log name.
    /// </summary>
    public class AntiVirusUpdateCheckData
    {
        public bool EventlogQuery { get; set; }
        public string EventlogPath { get; set; }
        public long EventlogId { get; set; }
        public double EventlogHours { get; set; }
    }
}
