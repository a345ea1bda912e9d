namespace welreTix.netcore
{
    /// <summary>
    /// String helpers called as extension methods.
    /// </summary>
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
