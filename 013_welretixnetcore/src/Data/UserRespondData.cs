/*
 * Holds a user name and domain name with a raw byte sequence.
 */
namespace welreTix.netcore.Data;

public class UserRespondData
{
    public string UserName { get; set; }
    public string DomainName { get; set; }
    public byte[] Sequence { get; set; }
}
