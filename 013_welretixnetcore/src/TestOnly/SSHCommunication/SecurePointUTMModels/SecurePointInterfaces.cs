/*
 * Parses one row of an interface listing into name, type, flags, zones, MAC address,
 * autonegotiation and link state, with private helpers decoding individual fields. Column
 * positions shift by one for each optional qos or adi column the caller detected.
 */
namespace welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels;

public class SecurePointInterfaces
{
    public string? Name { get; set; }
    public string? Type { get; set; }
    public string[]? Flags { get; set; }
    public string[]? Zones { get; set; }
    public bool? IsUp { get; set; }
    public string? MacAddress { get; set; }
    public bool? IsAutoNegationOn { get; set; }

    /// <summary>
    /// Needs at least seven '|' fields, and field 0 is not read. Without qos or adi columns, zones
    /// come from field 4 and both options and state from field 6; with both, zones come from 5,
    /// options from 7 and state from 8, so such a row needs nine fields.
    /// </summary>
    internal static SecurePointInterfaces? Transform(ReadOnlyMemory<char> readOnlyMemory, bool isqosContains, bool isadiContains)
    {
        var memories = readOnlyMemory.ToString().Split(@"|");
        var result = new SecurePointInterfaces();
        if( memories.Length < 7)
        {
            return null;
        }
        if(memories[1].Length > 0)
        {
            result.Name = memories[1].ToString().Trim();
        }
        if(memories[2].Length > 0)
        {
            result.Type = GetInterfaceType(memories[2].ToString().Trim().ToLower());
        }
        if(memories[3].Length > 0)
        {
            result.Flags  = GetFlags(memories[3].ToString());
        }
        var sqos = isqosContains ? 1 : 0;
        var adi = isadiContains ? 1 : 0;
        if(memories[4 + sqos].Length > 0)
        {

           // Comma-separated zones are kept untrimmed, while a single zone is trimmed.
           if(memories[4 + sqos].Contains(','))
            {           
                result.Zones =  memories[4 + sqos].Split(',');
            }
           else
            {
                result.Zones = new [] { memories[4 + sqos].ToString().Trim() };
            }
        }
        if(memories[6 + sqos].Length > 0)
        {
           var vals = TransformFromOptions(memories[6 + sqos].ToString());
            // Options yield [mac, autonegotiation], and either slot may be null.
            if(vals !=null)
            {
                result.MacAddress = vals[0];
                if(vals[1] !=null)
                {
                    result.IsAutoNegationOn = TransformIsAutoOn(vals[1].ToLower());
                }
            }
        }
        if(memories[6 + sqos + adi].Length > 0)
        {
           result.IsUp = TransformState(memories[6 + sqos+ adi].ToString());
        }
        
        
        return result;
    }

    /// <summary>
    /// Uses the first space-separated word, lowercased and trimmed: "UP ..." gives true, "down"
    /// gives false, anything else gives null.
    /// </summary>
    private static bool?TransformState(string readOnlyMemory)
    {
        var memories = readOnlyMemory;
        if(readOnlyMemory.Contains(' '))
        {
            var spl = readOnlyMemory.Split(' ');
            if(readOnlyMemory.Length > 0)
            {
                memories = spl[0];
            }
        }
        switch(memories.ToLower().Trim())
        {
            case "down":
            return false;
            case "up":
            return true;
        }
        return null;
    }
    private static bool? TransformIsAutoOn(string autoOnString)
    {
       switch(autoOnString)
        {
            case "on":
            return true;
            case "off":
            return false;
        }
        return null;

   }
    /// <summary>
    /// Returns a two-slot array, mac then autonegotiation, filled by prefix match on each
    /// comma-separated item with no trimming of its front; a single item fills one slot, and an
    /// empty string or a lone unrecognised item gives null.
    /// </summary>
    private static string[]? TransformFromOptions(string voptions)
    {
        var result = new string[2];
        if(voptions.Length > 0 && voptions.Contains(','))
        {
            foreach (var item in voptions.Split(','))
            {     
                if (item.Length > 0)
                {
                    var opts = item.ToString();
                    if (opts.StartsWith("mac="))
                    {
                        result[0] = opts.Replace("mac=", "").Trim();
                    }
                    else if (opts.StartsWith("autonegotiation="))
                    {
                        result[1] = opts.Replace("autonegotiation=", "").Trim();
                    }
                }
            }
            
            return result;
        }
        if (voptions.Length > 0)
        {
            var opts = voptions.ToString();
            if (opts.StartsWith("mac="))
            {
                return [opts.Replace("mac=", "").Trim(), null];
            }
            else if (opts.StartsWith("autonegotiation="))
            {
                return [null, opts.Replace("autonegotiation=", "").Trim()];
            }
            return null;
        }
        return null;
    }
    /// <summary>
    /// Splits on commas, wraps a single flag in a one-element array, and gives null for an empty
    /// string.
    /// </summary>
    private static string[]? GetFlags(string readOnlyMemory)
    {
        if(readOnlyMemory.Length > 0 && readOnlyMemory.Contains(','))
        {
            return readOnlyMemory.Split(',').Select(y => y.ToString()).ToArray();
        }
        if(readOnlyMemory.Length > 0)
        {
            return [readOnlyMemory.ToString()];
        }
        return null;
    }

    /// <summary>
    /// Empty text or "unknown" in any case means no type and returns null.
    /// </summary>
    private static string? GetInterfaceType(string type)
    {
        if(!string.IsNullOrEmpty(type) && type.ToLower() != "unknown")
        {
            return type;
        }
        return null;
    }
}
