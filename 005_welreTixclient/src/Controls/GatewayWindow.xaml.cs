/*
 * Hosts the gateway web view and drives it from static events on the main window. A URL-change
 * event makes sure the WebView2 core exists and navigates to the URL on the dispatcher. If the
 * core is still null, it sets Source instead. An end-start event detaches the navigation handler
 * and stores the result of closing the view model. Finished navigations are matched against the
 * selected gateway view's URL and the waiting devices, then reported as removed, not removed,
 * started or not started.
 */
using welreTix.client.ViewModel;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaktionslogik für GatewayWindow.xaml
    /// </summary>
    public partial class GatewayWindow : Window
    {
        private GatewayViewModel Vm => DataContext as GatewayViewModel;

        public GatewayWindow()
        {
            InitializeComponent();
            // Subscribes to a static event, so each constructed window adds its own handler; the
            // sender carries the target URL as a string.
            MainWindow.ChangedUrlConcluded += async (e, a) =>
            {
                GlobalData.logger.Info($"MainWindow.ChangedUrlConcluded {e?.ToString()}");
                // WPF controls must be used on their dispatcher thread. The awaited operation
                // completes once the async lambda yields at its first await, not when navigation
                // finishes.
                await Dispatcher.BeginInvoke(new Action(async () =>
                {
                    var URL = e as string;

                    try
                    {
                        // A failure here is logged and not rethrown, so execution continues to the
                        // null check on CoreWebView2 below.
                        await WebViewContent.EnsureCoreWebView2Async();
                        GlobalData.logger.Error($"WebViewContent.EnsureCoreWebView2Async");
                    }
                    catch (Exception x)
                    {
                        GlobalData.logger.Error($"WebViewContent.EnsureCoreWebView2Async ex: {x?.ToString()}");
                    }

                    if (WebViewContent.CoreWebView2 != null)
                    {
                        try
                        {
                            WebViewContent.CoreWebView2.Navigate(URL);
                            GlobalData.logger.Error($"WebViewContent.CoreWebView2.Navigate : {URL}");
                        }
                        catch (Exception x)
                        {
                            GlobalData.logger.Error($"WebViewContent.CoreWebView2.Navigate ex: {x?.ToString()}");
                        }
                    }
                    else
                    {
                        GlobalData.logger.Error($"WebViewContent.CoreWebView2 ISNULL");

                        try
                        {
                            // Setting Source also starts navigation; new Uri throws on a null or
                            // malformed URL, and that exception is caught and logged.
                            WebViewContent.Source = new Uri(URL);
                        }
                        catch (Exception x)
                        {
                            GlobalData.logger.Error($"WebViewContent.Source ex: {x?.ToString()}");

                        }
                    }
                }));
            };

            MainWindow.EndStart += async (e, a) =>
            {
                await Dispatcher.Invoke(async () =>
                {
                    // The completion handler is removed before closing, so navigations finishing
                    // during shutdown are not reported; IsViewStarted then takes the value Close
                    // returns.
                    WebViewContent.NavigationCompleted -= WebView_NavigationCompleted;
                    Vm.IsViewStarted = await Vm.Close();
                });
            };

            Activated += (e, a) =>
            {
                // Every activation marks the view as started again, overriding the value set on
                // shutdown.
                Vm.IsViewStarted = true;
            };
        }

        internal void CloseEvent()
        {
            Vm.Events_EndGatewayHandle(null, null);
        }
        /// <summary>
        /// Both dimensions must exceed 400; for example 800 by 300 ends the gateway handling
        /// instead of sending the new size.
        /// </summary>
        internal void ChangeSize(Size newSize)
        {
            if (newSize.Width > 400 && newSize.Height > 400)
                Vm.SendChanges(newSize);
            else
                Vm.Events_EndGatewayHandle(null, null);
        }



        private void WebView_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                // Reads the control's current Source rather than the event sender, trimming
                // trailing slashes so it compares equal to stored URLs.
                var UrlAbsolutUri = WebViewContent.Source.AbsoluteUri;

                if (UrlAbsolutUri.EndsWith("/"))
                    UrlAbsolutUri = UrlAbsolutUri.TrimEnd('/');

                GlobalData.logger.Info($"url getted {UrlAbsolutUri}");
                if (ViewModelLocator.Current.GatewayViewModel.SelectedGatewayView != null)
                    GlobalData.logger.Info($"SelectedGatewayView  URL{ViewModelLocator.Current.GatewayViewModel.SelectedGatewayView.Url}");

                // Nothing is reported unless a gateway view is selected and its URL equals the
                // trimmed page URL exactly.
                if (ViewModelLocator.Current.GatewayViewModel.SelectedGatewayView != null)
                {
                    if (ViewModelLocator.Current.GatewayViewModel.SelectedGatewayView?.Url == UrlAbsolutUri)
                    {
                        GlobalData.logger.Info("SelectedGatewayView Matched URL");
                        // Takes the first waiting device with that URL; if there is none, the
                        // waiting URLs are only written to the log.
                        var device = Vm.WaitingDevices?.FirstOrDefault(z => z.Url == UrlAbsolutUri);
                        if (device != null)
                        {
                            GlobalData.logger.Info("DeviceGatewayViewModel !=null");
                            if (device.ToRemove)
                            {
                                if (e.IsSuccess)
                                {
                                    GlobalData.logger.Info("Vm.Removed");
                                    Vm.Removed(device);
                                }
                                else
                                {
                                    GlobalData.logger.Info("Vm.NotRemoved");
                                    Vm.NotRemoved(device, e.WebErrorStatus.ToString());
                                }
                            }
                            else
                            {
                                if (e.IsSuccess)
                                {
                                    GlobalData.logger.Info("Task.Run Vm.Started");
                                    // Started and NotStarted run on the thread pool without being
                                    // awaited, unlike Removed and NotRemoved, which run on the
                                    // calling thread.
                                    Task.Run(async () => await Vm.Started(device));
                                }
                                else
                                {
                                    GlobalData.logger.Info("Task.Run Vm.NotStarted");
                                    Task.Run(async () => await Vm.NotStarted(device, e.WebErrorStatus.ToString()));
                                }
                            }
                        }
                        else
                        {
                            if (Vm.WaitingDevices != null)
                            {
                                foreach (var item in Vm.WaitingDevices)
                                {
                                    GlobalData.logger.Info($"WaitingDevice URL: {item.Url}");
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }
    }
}
