/*
 * A name and value string pair for a device sub type.
 */
namespace welreTix.netcore.Data;

public class SubTypeBaseDevice
{
    public string Name { get;set; }


    public string Value { get; set; }
}
