/*
 * Handles the end of a navigation in an embedded web view. It finds the active device whose URL
 * matches the loaded page and reports the outcome to the gateway view model. Devices flagged for
 * removal get Removed or NotRemoved on the calling thread. Other devices get Started or NotStarted
 * on a thread-pool task, and the web error status is passed as text when navigation fails.
 */
using welreTix.client.ViewModel;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaktionslogik für GatewayUserControl.xaml
    /// </summary>
    public partial class GatewayUserControl : UserControl
    {
        private GatewayViewModel Vm => DataContext as GatewayViewModel;



        public GatewayUserControl()
        {
            InitializeComponent();
        }

        private void WebView_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            if (sender is WebView2 webview)
            {
                // A trailing slash is stripped so a page address ending in one still matches a
                // device URL stored without it; TrimEnd removes all trailing slashes, not just
                // one.
                var url = webview.Source.AbsoluteUri;

                if (url.EndsWith("/"))
                    url = url.TrimEnd('/');

                // Picks the first overview group holding an active device with that URL, then the
                // first such device in it; when nothing matches, the navigation is ignored.
                var gatewayOverview = Vm.OverViewDevices.FirstOrDefault(y => y.Devices.Any(z => z.Url == url && z.IsActiv));

                if (gatewayOverview != null)
                {
                    var device = gatewayOverview.Devices.FirstOrDefault(z => z.Url == url && z.IsActiv);
                    if (device != null)
                    {
                        if (device.ToRemove)
                        {
                            if (e.IsSuccess)
                            {
                                Vm.Removed(device);
                            }
                            else
                            {
                                Vm.NotRemoved(device, e.WebErrorStatus.ToString());
                            }
                        }
                        else
                        {
                            if (e.IsSuccess)
                            {
                                // Runs off the UI thread and is not awaited, so this handler
                                // returns before Started finishes.
                                Task.Run(async () => await Vm.Started(device));
                            }
                            else
                            {
                                Task.Run(async () => await Vm.NotStarted(device, e.WebErrorStatus.ToString()));
                            }
                        }
                    }
                }
            }
        }
    }
}
