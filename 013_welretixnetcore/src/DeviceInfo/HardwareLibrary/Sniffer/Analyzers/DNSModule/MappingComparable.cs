namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.DNSModule
{
    /// <summary>An answer with the question it answered.</summary>
    internal class MappingComparable
    {
        public MappingComparable(string answer, string question)
        {
            Answer = answer;
            Question = question;
        }

        public string Answer { get; }
        public string Question { get; }
    }

    /// <summary>Two mappings are the same when answer and question both match (case-insensitively).</summary>
    internal class MappingComparer : IEqualityComparer<MappingComparable>
    {
        public bool Equals(MappingComparable x, MappingComparable y)
        {
            return string.Equals(x?.Answer, y?.Answer, StringComparison.OrdinalIgnoreCase)
                && string.Equals(x?.Question, y?.Question, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(MappingComparable obj)
        {
            return (obj.Answer?.ToLowerInvariant().GetHashCode() ?? 0) ^ (obj.Question?.ToLowerInvariant().GetHashCode() ?? 0);
        }
    }
}
