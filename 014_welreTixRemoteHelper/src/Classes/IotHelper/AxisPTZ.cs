/*
 * Drives an Axis network camera over its HTTP CGI interface as an IPTZ implementation. Init stores
 * the credentials in one shared HttpClientHandler, builds the ptz.cgi base URL and probes up to
 * ten camera channels for their image size, so it has to run before any other call. Each control
 * method first asks the base class whether the change is allowed, then sends one GET with a query
 * such as move=, zoom= or backlight=, turning any exception into false. GetTypes reads the list of
 * image formats from param.cgi.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace welreTix.RemoteHelper.Classes.IotHelper;

internal class AxisPTZ: IPTZ
{
    private bool _ForReport;
    /// <summary>
    /// ptz.cgi endpoint built by Init; every control query string is appended to it.
    /// </summary>
    private string _url;
    private string _host;
    /// <summary>
    /// Filled by GetHeightWidth with one entry per channel that answered with a valid size;
    /// GetCameras hands out this same list.
    /// </summary>
    private List<Screen> _cameras = new List<Screen>();
    /// <summary>
    /// Shared by every HttpClient made here; the clients are built with disposeHandler false, so
    /// disposing one leaves the handler and its credentials usable for the next call.
    /// </summary>
    private HttpClientHandler _clientHandler;
    private bool _isSsl;

    internal AxisPTZ(bool isSsl)
    {
        _isSsl = isSsl;
    }
    
    
    
    /// <summary>
    /// Takes the text between the first and second '=' of the reply, trims it and splits on commas,
    /// dropping empty entries; e.g. 'Properties.Image.Format=jpeg,mjpeg' gives ["jpeg", "mjpeg"].
    /// Returns null on a network error, a failing status, an unreadable body or a body without '='.
    /// </summary>
    internal override async Task<string[]> GetTypes()
    {
        using (var client = new HttpClient(_clientHandler, false))
        {
            HttpResponseMessage response = null;

            try
            {
               response=await client.GetAsync("http" + (_isSsl ? "s" : "") +"://" + _host + "/axis-cgi/param.cgi?action=list&group=Properties.Image.Format");
            }
            catch (Exception e)
            {
                return null;
            }
            
            if (response != null)
            {
               
                if (response.IsSuccessStatusCode)
                {
                    string ans=null;
                    try
                    {
                        ans = await response.Content.ReadAsStringAsync();
                    }
                    catch (Exception e)
                    {
                        return null;
                    }
                    
                    if (!string.IsNullOrEmpty(ans)&&ans.Contains("="))
                    {
                        var parts = ans.Split("=");
                        var part = parts[1];
                        part = part.Trim();
                        if (part.Contains(","))
                        {
                            return part.Split(",", StringSplitOptions.RemoveEmptyEntries);
                        }
                        return new[] { part };
                    }

                    return null;
                }

                return null;
            }
            
            return null;
        }
    }

    /// <summary>
    /// Joins the vertical word chosen by x with the horizontal word chosen by y, e.g. x = 10, y =
    /// -10 sends move=upleft and 0, 0 sends move= with no word. When the base class refuses,
    /// nothing is sent but true is still returned; only an exception gives false.
    /// </summary>
    internal override async Task<bool> SetNewPosition(int x, int y) // x-possitive-up, y-positive-right
    {
        if (await base.SetNewPosition(x, y))
        {
            using (var client = new HttpClient(_clientHandler, false))
            {
                var cmd = x > 0 ? "up" : x < 0 ? "down" : "";
                cmd += y > 0 ? "right" : y < 0 ? "left" : "";
                try
                {
                    HandleMessage(await client.GetAsync(_url + "?move=" + cmd));
                }
                catch
                {
                    return false;
                }
            }
        }

        return true;
    }
    
    /// <summary>
    /// Sends move=home; like SetNewPosition it returns true when the base class refuses and nothing
    /// is sent.
    /// </summary>
    internal override async Task<bool> SetOldPosition()
    {
        if (await base.SetOldPosition())
        {
            using (var client = new HttpClient(_clientHandler, false))
            {
                try
                {
                    HandleMessage(await client.GetAsync(_url + "?move=home"));
                }
                catch
                {
                    return false;
                }
            }
        }

        return true;
    }
    
    /// <summary>
    /// Also keeps the host for GetTypes; the result is true only when at least one camera channel
    /// reported a size.
    /// </summary>
    internal override async Task<bool> Init(string host, string uName, string uPWD)
    {
        _clientHandler = new HttpClientHandler() { Credentials = new NetworkCredential(uName, uPWD) };
        _url = "http" + (_isSsl ?"s":"") + "://" + host + "/axis-cgi/com/ptz.cgi";
        _host = host;
        return await GetHeightWidth(host);
    }
    
    /// <summary>
    /// Queries imagesize.cgi for channels 1 to 10 in order and stops at the first exception,
    /// failing status or unparsable size, so only a run of channels starting at 1 is recorded.
    /// CurrentSize is assigned before its null check, so a successful reply with a bad body leaves
    /// it null, while a network failure keeps the last good size.
    /// </summary>
    private async Task<bool> GetHeightWidth(string host)
    {
        using (var client = new HttpClient(_clientHandler, false))
        {
            int cnt = 1;

            while (cnt <= 10)
            {
                HttpResponseMessage response = null;
                try
                {
                    response = await client.GetAsync("http" + (_isSsl ? "s" : "") +"://" + host + "/axis-cgi/imagesize.cgi?camera=" + cnt);
                }
                catch
                {
                    break;
                }
                if(response==null)
                    break;

                if (!response.IsSuccessStatusCode)
                    break;
                
               CurrentSize=TransformAnswer(await response.Content.ReadAsStringAsync());
               if (CurrentSize == null)
                   break;

               _cameras.Add(new Screen()
               {
                   Id = cnt, Rectangle = new Rectangle(0, 0, CurrentSize[0], CurrentSize[1])
               });
               cnt++;
            }

            return _cameras.Count > 0;
        }
    }
    
    //$string[0]="width = 640"
    //$string[1]="height=480"
    private int[] TransformAnswer(string task)
    {
        // Splits on CRLF when present, otherwise on LF, taking width from the first line and
        // height from the second. Empty text, fewer than two lines, a non-numeric value or a size
        // of zero or less gives null.
        if (!string.IsNullOrEmpty(task))
        {
            string[] parts;

            if (task.Contains("\r\n"))
            {
                parts = task.Split("\r\n");
            }
            else
            {
                parts = task.Split("\n");
            }

            int width, height;
            if (parts.Length > 1 && TryGetData(parts[0], out width) && TryGetData(parts[1], out height))
            {
                if(width>0&&height>0)
                    return new []{width,height};
            }
        }

        return null;
    }
    
    /// <summary>
    /// Parses the trimmed text between the first and second '=' as an int, e.g. 'height = 480'
    /// gives 480; no '=' or a non-integer leaves answer at -1 and returns false.
    /// </summary>
    private bool TryGetData(string data, out int answer)
    {
        answer = -1;
        if (data.Contains("="))
        {
            data = data.Split("=")[1].Trim();
            if (int.TryParse(data, out var ans))
            {
                answer = ans;
                return true;
            }

            return false;
        }

        return false;
    }
    
    /// <summary>
    /// Sends backlight=on or off; false comes only from the base class refusing or from an
    /// exception, since HandleMessage returns true for any response.
    /// </summary>
    internal override async Task<bool> GetBackLight(bool newValue)
    {
        if (await base.GetBackLight(newValue))
        {
            using (var client = new HttpClient(_clientHandler, false))
            {
                try
                {
                    var msg = await client.GetAsync(_url + "?backlight=" + (newValue ? "on" : "off"));
                    return HandleMessage(msg);
                }
                catch
                {
                    return false;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Sends Current.Zoom rather than newZoom, so the value used is whatever the base class holds
    /// in Current after its check.
    /// </summary>
    internal override async Task<bool> SetNewZoom(int newZoom)
    {
        if (await base.SetNewZoom(newZoom))
        {
            using (var client = new HttpClient(_clientHandler, false))
            {
                try
                {
                    var msg = await client.GetAsync(_url + "?zoom=" + Current.Zoom);
                    return HandleMessage(msg);
                }
                catch
                {
                    return false;
                }
            }
        }

        return false;
    }
    
    internal override async Task<bool> SetAutoFocus(bool newValue)
    {
        if (await base.SetAutoFocus(newValue))
        {
            using (var client = new HttpClient(_clientHandler, false))
            {
                try
                {
                    var msg = await client.GetAsync(_url + "?autofocus=" + (newValue?"on":"off"));
                    return HandleMessage(msg);
                }
                catch
                {
                    return false;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Sends nothing and reports success for every angle.
    /// </summary>
    internal override async Task<bool> FieldAngle(int angle)
    {
        return true;
    }

    internal override List<Screen> GetCameras()
    {
        return _cameras;
    }

    internal override void Deinit()
    {
        base.Deinit();
    }

    internal override Task Reset(string ev)
    {
        return base.Reset(ev);
    }

    /// <summary>
    /// Unlike the other setters, it ignores whether the base call accepted the focus and always
    /// sends focus= with Current.Focus.Value.
    /// </summary>
    internal async Task<bool> SetFocus(int focus)
    {
        await base.SetFocus(focus);
        using (var client = new HttpClient(_clientHandler, false))
            {
                try
                {
                    var msg = await client.GetAsync(_url + "?focus=" + Current.Focus.Value);
                    return HandleMessage(msg);
                }
                catch
                {
                    return false;
                }
            }
    }

    /// <summary>
    /// Sends brightness= with the value held in Current.Brightness after the base class accepts.
    /// </summary>
    internal override async Task<bool> Brightness(int newBrightness)
    {
        if (await base.Brightness(newBrightness))
        {
            using (var client = new HttpClient(_clientHandler, false))
            {
                try
                {
                    var msg = await client.GetAsync(_url + "?brightness=" + Current.Brightness.Value);
                    return HandleMessage(msg);
                }
                catch
                {
                    return false;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true without reading the response status.
    /// </summary>
    private bool HandleMessage(HttpResponseMessage message)
    {
        return true;
    }
}
