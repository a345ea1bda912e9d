/*
 * Lists every agent version's patch notes, newest first, with only the newest one expanded. It
 * also shows the machine name and, when a local QR image file exists, that image. All content is
 * filled in after the window has loaded, by awaiting the connection's version list. The OK button
 * closes the window with a positive dialog result.
 */
using welreTix.client.ServiceModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace welreTix.client.Controls
{
    public partial class PatchNotesWindow : Window
    {
        public PatchNotesWindow()
        {
            InitializeComponent();
            Loaded += PatchNotesWindow_Loaded;
        }

        private async void PatchNotesWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var versions = await GlobalData.Connection.GetAllAgentVersionInfo();
            if (versions != null && versions.Count > 0)
            {
                // Sorting by insert date, descending, puts the latest release first, and that is
                // the one expanded below.
                var ordered = versions.OrderByDescending(d => d.InsertDate).ToList();
                bool first = true;
                foreach (var ver in ordered)
                {
                    var patchElement = new PatchNoteControl();
                    patchElement.patchName.Text = ver.AgentVersion;
                    patchElement.patchDate.Text = ver.InsertDate.Date.ToShortDateString();
                    patchElement.patchNotesText.Text = ver.PatchNodes;
                    if (first)
                    {
                        patchElement.ShowPatchNotes = true;
                        patchElement.patchNotesRow.Height = GridLength.Auto;
                        first = false;
                    }
                    this.patchesStack.Children.Add(patchElement);
                }
            }

            if (System.IO.File.Exists(GlobalData.LOCAL_QR_IMAGE_FILE))
            {
                // If the image fails to load, the error is logged and the QR section keeps its
                // default visibility.
                try
                {
                    device_qr_image.Source = new BitmapImage(new Uri(GlobalData.LOCAL_QR_IMAGE_FILE));
                    device_qr_stack.Visibility = Visibility.Visible;
                }
                catch (Exception ex) { GlobalData.logger.Error("SET DEVICE QR-IMAGE" + ex); }
            }

            deviceName_tb.Text = Environment.MachineName;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult only works when the window was opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }
    }
}
