/*
 * Builds one service record from a '|' separated row, reading each field at a column position
 * found in the header.
 */
namespace welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels;

public class ServicesModel
{
    public string? Name { get; set; }
    public string? Protocol { get; set; }
    public string? Description { get; set; }
    public int? SrcPort { get; set; }
    public int? DstPort { get; set; }
    public int? Id { get; set; }


    /// <summary>
    /// numbers holds header positions for id, name, proto, ct_helper, src-ports and dst-ports, in
    /// that order, and a null slot skips that field. Rows need more than five fields. Id is kept
    /// only when positive, ports only when zero or more, and the ct_helper column fills Description
    /// when non-empty. A position past the row's end throws, which Transformservices catches.
    /// </summary>
    internal static ServicesModel? Transform(ReadOnlyMemory<char> memory, int?[] numbers)
    {
        var memories = memory.ToString().Split(@"|").Select(y => y.ToString().Trim()).ToArray();
        if (memories.Length > 5)
        {
            var result = new ServicesModel();
            if (numbers[0].HasValue && int.TryParse(memories[numbers[0].Value], out var id) && id > 0)
            {
                result.Id = id;
            }
            if (numbers[1].HasValue)
            {
                result.Name = memories[numbers[1].Value];
            }
            if (numbers[2].HasValue)
            {
                result.Protocol = memories[numbers[2].Value];
            }
            if (numbers[3].HasValue)
            {
                if (!string.IsNullOrEmpty(memories[numbers[3].Value]))
                {
                    result.Description = memories[numbers[3].Value];
                }
            }
            if (numbers[4].HasValue && int.TryParse(memories[numbers[4].Value], out var scrpart) && scrpart > -1)
            {
                result.SrcPort = scrpart;
            }
            if (numbers[5].HasValue && int.TryParse(memories[numbers[5].Value], out var dstport) && dstport > -1)
            {
                result.DstPort = dstport;
            }
            return result;
        }
        return null;
    }
}
