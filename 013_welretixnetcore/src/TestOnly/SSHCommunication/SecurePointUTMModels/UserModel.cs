/*
 * Parses one user row into a name plus comma-separated group and permission lists.
 */
namespace welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels;

public class UserModel
{
    public string? Name { get; set; }
    public string[]? Groups{ get; set; }
    public string[]? Permissions { get; set; }

    internal static UserModel? Transform(ReadOnlyMemory<char> readOnlyMemory)
    {
        if (readOnlyMemory.Span.Contains('|'))
        {
            var memories = readOnlyMemory.ToString().Split('|');
            // Needs four or more fields and a non-empty first one; field 1 is not read, and the
            // name is kept untrimmed.
            if(memories.Length > 3 && memories[0].Length > 0)
            {
                return new UserModel()
                {
                    Name = memories[0].ToString(),
                    Groups = TransformData(memories[2]),
                    Permissions = TransformData(memories[3])
                };
            }
            return null;
        }
        return null;
    }

    /// <summary>
    /// Always returns an array: the comma-split entries, or the whole text as one entry even when
    /// it is empty.
    /// </summary>
    private static string[] TransformData(string readOnlyMemory)
    {
       if(readOnlyMemory.Contains(',')) 
        {
            return readOnlyMemory.Split(',').Select(x=> x.ToString()).ToArray();
        }
       return new [] {readOnlyMemory.ToString()};
    }
}
