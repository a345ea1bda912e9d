/*
 * Pairs a nullable name with nullable raw bytes, with no validation.
 */
namespace welreTix.netcore
{
    public class ScriptModel
    {
        public string? Name { get; set; }
        public byte[]? FileVal { get; set; }
    }
}
