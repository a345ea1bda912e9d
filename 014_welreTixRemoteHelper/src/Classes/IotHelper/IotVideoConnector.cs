using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using welreTix.RemoteHelper.Helper;
using Newtonsoft.Json;

namespace welreTix.RemoteHelper.Classes.IotHelper
{
    internal class IotVideoConnector
    {
        private byte[] _videoSrc;

        public CancellationTokenSource CancellationTokenSource { get; set; }

        private IVideoUser user;

        /// <summary>
        /// Settings are JSON; invalid JSON falls back to a default SettingsClass, while null
        /// settings leave s null, so the RTSP frame rate becomes 15 and proxy use false.
        /// </summary>
        public async Task<bool> Init(string deviceLink, string settings, string uName, string pwd, string phrase = null)
        {
            SettingsClass s = null; 
            if (settings != null)
            {
                try
                {
                    s = JsonConvert.DeserializeObject<SettingsClass>(settings);
                }
                catch
                {
                    s = new SettingsClass();
                }
            }

            if (deviceLink.Contains("rtsp://"))
            {
                user = new RtspClient(s == null ? 15 : s.FrameRate);
            }
            else
            {
                user = new MJpegClient();
            }
            
           return await this.InsertVideo(deviceLink, uName, pwd, "", s?.IsProxy ?? false);
        }

        public event EventHandler<string> Ends;

        public string Error { get; private set; }

        private async Task<bool> InsertVideo(string url, string name, string pwd, string dName, bool isProxy,
            int quality = 0)
        {
                user.Broken += User_Broken;
                user.NewImage += User_NewImage;
                user.Started += User_Started;
                user.Stoped += User_Stoped;
                // The empty device name goes through Decrypt too, and any value that fails to
                // decrypt reaches Start as null.
                return await user.Start(url, Decrypt(name), Decrypt(pwd), isProxy, Decrypt(dName));
        }

        public int Quality { get; private set; }

        private string Decrypt(string text)
        {
            try
            {
                return Helper.Utils.DecryptString(text);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The EndMessage arrives as the sender; a stop not flagged IsStoped raises Ends with its
        /// error text, while a flagged one stores the text in Error and cancels the token source.
        /// </summary>
        private void User_Stoped(object sender, EventArgs e)
        {
            if (sender != null)
            {
                var data = sender as EndMessage;
                if (!data.IsStoped)
                {
                    this.Ends?.Invoke(null,data.ErrorMessage);
                }
                else
                {
                    this.Error = data.ErrorMessage;
                    CancellationTokenSource.Cancel();
                }
            }
        }

        private void User_Started(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// The frame object arrives as the sender; only the newest image and its quality are kept.
        /// </summary>
        private void User_NewImage(object sender, NewImageReceived e)
        {
            if (sender != null)
            {
                var video = (NewImageReceived)sender;
                _videoSrc = video.Image;
                this.Quality = video.Quality;
            }
        }

        /// <summary>
        /// Any broken event with a sender cancels the token source.
        /// </summary>
        private void User_Broken(object sender, EventArgs e)
        {
            if (sender != null)
            {
                CancellationTokenSource.Cancel();
            }
        }
    }
}
