/*
 * Declares Receiver, whose only member, Checked, ignores its url and port and always returns true.
 */
using welreTix.RemoteHelper.Vnc;

using System.Drawing.Imaging;
using System.Net.Http;
using System.Net.Http.Json;

using System.Text.Json;
using System.Text.Unicode;
using System.Threading.Channels;


namespace welreTix.RemoteHelper;
public class Receiver
{

    private bool Checked(string url,int port)
    {
        return true;
    }
}
