/*
 * Pairs an RTSP video stream with an optional pan-tilt-zoom controller for one camera. Connect
 * starts the stream, subscribes to its events and, for Axis hosts, sets up an AxisPTZ and reads
 * its image formats and frame size. The movement, zoom, focus, backlight and brightness helpers
 * each forward a fixed step to PtzConnector, so they need it set, normally by Connect. Frames pass
 * on through NewImage only after the stream reports Started and before Stop, and Stop does its
 * work only once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using welreTix.RemoteHelper.Classes.Events;
using welreTix.RemoteHelper.Interfasces;

namespace welreTix.RemoteHelper.Classes.IotHelper;

internal class CameraInstance
{
    internal IPTZ PtzConnector { get; set; }
    internal RtspClient RtspClient { get; set; }

    /// <summary>
    /// Returns true only when the stream starts, a PTZ connector exists and initialises, and it
    /// reports at least one image format; events are hooked only after the stream start succeeds.
    /// </summary>
    internal async Task<bool> Connect(string ip, string rtspString, string name, string pwd)
    {
        RtspClient=new RtspClient(70);
        if (await RtspClient.Start(rtspString, name, pwd, false, null))
        {
            RtspClient.Started += RtspClient_Started;
            RtspClient.Stoped += RtspClient_Stoped;
            RtspClient.Broken += RtspClient_Broken;
            RtspClient.NewImage += RtspClient_NewImage;
            // PtzConnector is only created when the host contains "axis"; otherwise Connect returns
            // false unless a connector was already set.
            if (ip.Contains("axis"))
            {
                PtzConnector = new AxisPTZ(false);

            }
            if (PtzConnector != null && await PtzConnector.Init(ip, name, pwd))
            {
                _types =await PtzConnector.GetTypes();
                if (_types != null && _types.Length > 0)
                {
                    // CurrentSize holds width first, then height.
                    this.ImageHeight = PtzConnector.CurrentSize[1];
                    this.ImageWidth = PtzConnector.CurrentSize[0];
                    return true;
                }
                return false;
            }

            return false;
        }

        return false;
    }

    internal async Task SetAutofocus()
    {
        await this.PtzConnector.SetAutoFocus(true);
    }
    
    internal async Task SetUnAutofocus()
    {
        await this.PtzConnector.SetAutoFocus(false);
    }

    /// <summary>
    /// Turns the field angle by a fixed 5 either way; AxisPTZ answers this without sending a
    /// request.
    /// </summary>
    internal async Task ChangeAngle(bool right)
    {
        await this.PtzConnector.FieldAngle(right?5:-5);
    }
    internal async Task ZoomIn(int zoom)
    {
        await this.PtzConnector.SetNewZoom(zoom);
    }
    
    internal async Task SetUnsetBackLight(bool val)
    {
        await this.PtzConnector.GetBackLight(val);
    }
    
    internal async Task Reset(string what)
    {
        await this.PtzConnector.Reset(what);
    }
    
    /// <summary>
    /// Up and Down change only the second argument of SetNewPosition, Right and Left only the
    /// first, each by 10.
    /// </summary>
    internal async Task Up()
    {
        await this.PtzConnector.SetNewPosition(0, 10);
    }
    
    internal async Task Down()
    {
        await this.PtzConnector.SetNewPosition(0, -10);
    }
    
    internal async Task Right()
    {
        await this.PtzConnector.SetNewPosition(10, 0);
    }
    
    internal async Task Left()
    {
        await this.PtzConnector.SetNewPosition(-10, 0);
    }

    internal async Task OldPosition()
    {
        await this.PtzConnector.SetOldPosition();
    }

    /// <summary>
    /// Steps brightness by plus or minus 10.
    /// </summary>
    internal async Task SendNewBrightness(bool plusminus)
    {
        await this.PtzConnector.Brightness(plusminus ? 10 : -10);
    }
    /// <summary>
    /// _isStarted becomes non-null only in RtspClient_Started, so frames that arrive before the
    /// stream reports Started, or after Stop, are dropped.
    /// </summary>
    private void RtspClient_NewImage(object sender, NewImageReceived newImage)
    {
        if(!_isStoped)
            if(_isStarted.HasValue)
                this.NewImage?.Invoke(sender, newImage);
    }

    internal int ImageHeight { get; set; }

    internal int ImageWidth { get; set; }
    
    internal event EventHandler<NewImageReceived> NewImage; 
    /// <summary>
    /// Reports a broken stream through Stoped, passing the sender as the message when it is a
    /// string and null otherwise.
    /// </summary>
    private void RtspClient_Broken(object sender, EventArgs e)
    {
        this.Stoped?.Invoke(sender, sender as string);
    }
    
    internal event EventHandler<string> Stoped;

    /// <summary>
    /// _isStoped guards against a second stop.
    /// </summary>
    internal async Task Stop()
    {
        if (this.RtspClient != null&&!_isStoped)
        {
           
            // Set before unsubscribing, so a Stoped event raised during teardown sees it and
            // schedules no second Stop.
            _isStoped = true;
            this.RtspClient.Started -= RtspClient_Started;
            this.RtspClient.Stoped -= RtspClient_Stoped;
            this.RtspClient.Broken -= RtspClient_Broken;
            this.RtspClient.NewImage -= RtspClient_NewImage;
            PtzConnector?.Deinit();
            await this.RtspClient?.Stop();
        }
    }
    bool _isStoped = false;
    private bool? _isStarted = null;

    /// <summary>
    /// When the stream stops by itself, Stop runs on a separate task so this handler isn't held up
    /// by the async teardown; Stoped is raised in every case with null sender and message.
    /// </summary>
    private void RtspClient_Stoped(object sender, EventArgs e)
    {
        if (!_isStoped)
        {
           Task.Factory.StartNew(async () =>
            {
                await this.Stop();
            });
        }

        this.Stoped?.Invoke(null, null);
    }

    /// <summary>
    /// Refreshes _types from the connector; true when at least one format is reported.
    /// </summary>
    internal async Task<bool> GetTypes()
    {
        _types = await PtzConnector.GetTypes();
        return _types != null && _types.Length > 0;
    }
    /// <summary>
    /// Starts empty instead of null and is replaced by Connect or GetTypes, which can store null.
    /// </summary>
    internal string[] _types = Array.Empty<string>();

    private void RtspClient_Started(object sender, EventArgs e)
    {
        _isStarted = true;
    }
}
