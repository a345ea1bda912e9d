namespace welreTix.netcore.Data
{
    /// <summary>
    /// One level of a warn limit: crossing Value raises the limit to Level.
    /// </summary>
    public class WarnLimit
    {
        public Guid Id { get; set; }
        public int Level { get; set; }
        public double Value { get; set; }
    }
}
