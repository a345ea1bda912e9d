/*
 * Models INI-style content: IniFile keeps a category with its name-value properties and comment
 * lines, both lists created empty by the constructor, and IniProperty is one name-value pair.
 */
using System.Collections.Generic;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Scripts.Hardenning;

internal class IniFile
{
    public string Category { get; set; }
    public List<IniProperty> Properties { get; set; }
    public List<string> Comments { get; set; }

    public IniFile()
    {
        Properties = new List<IniProperty>();
        Comments = new List<string>();
    }
}

public class IniProperty
{
    public string Name { get; set; }
    public string Value { get; set; }
}
