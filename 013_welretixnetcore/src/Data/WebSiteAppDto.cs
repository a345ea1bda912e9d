namespace welreTix.netcore.Data
{
    /// <summary>
    /// A website the device watches for availability; only active ones are watched.
    /// </summary>
    public class WebSiteAppDto
    {
        public Guid Id { get; set; }
        public Guid DeviceId { get; set; }
        public string Url { get; set; }
        public bool IsActiv { get; set; }
    }
}
