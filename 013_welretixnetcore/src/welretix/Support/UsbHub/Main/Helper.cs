/*
 * Joins parallel name and value arrays into one string, writing each pair as sep0, name, sep1,
 * value, sep2.
 */
using System.Text;

namespace welreTix.Support.UsbHub.Main;

public static class Helper
{
    public static string ToString(string sep0, string[] names, string sep1, object[] values, string sep2)
    {
        var sb = new StringBuilder();
        // values must hold at least names.Length items.
        for (int i = 0; i < names.Length; i++)
        {
            sb.Append(sep0 + names[i] + sep1 + values[i] + sep2);
        }
        return sb.ToString();
    }
}
