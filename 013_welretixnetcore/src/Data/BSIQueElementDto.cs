namespace welreTix.netcore.Data
{
    /// <summary>
    /// One element of the BSI questionnaire.
    /// </summary>
    public class BSIQueElementDto
    {
        public Guid Id { get; set; }
        public string Category { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
