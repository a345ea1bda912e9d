namespace welreTix.netcore.Data.RemoteObjects
{
    /// <summary>
    /// One screen a viewer can select (by its index, as ChangeScreen sends it).
    /// </summary>
    public class Screen
    {
        public int Index { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
