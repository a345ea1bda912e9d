/*
 * Holds a file's bytes and name with a Founded flag.
 */
namespace welreTix.netcore.Data.Vault
{
    public class ReceivedFile
    {
        public byte[] Data { get; set; }
        public string Name { get; set; }
        public bool Founded { get; set; }
    }
}
