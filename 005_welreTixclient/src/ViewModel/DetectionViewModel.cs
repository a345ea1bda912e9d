/*
 * Backs the detection settings screen. Init stops any running face detection, checks whether
 * Windows Hello can be used, copies the stored settings into bindable properties, and then fills
 * CameraCollection with one PNG snapshot from each video capture device. On ARM only the warning
 * flag is set. The save command writes the edited values back to GlobalData.Settings, persists
 * them, restarts detection if it is active and closes the control. The cancel command does the
 * same restart and close without writing anything.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welreTix.client.Controls;
using welreTix.client.Models;
using Microsoft.AspNetCore.SignalR.Client;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Windows.Input;
using Windows.Devices.Enumeration;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Security.Credentials;
using Windows.Storage.Streams;

namespace welreTix.client.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// </summary>
    public class DetectionViewModel : ObservableObject
    {

        /// <summary>
        /// Backing fields for the bindable properties below; each property raises change
        /// notification through SetProperty.
        /// </summary>
        private ObservableCollection<DetectionCamera> _cameraCollection = new ObservableCollection<DetectionCamera>();
        bool _windowsHelloChecked;
        bool _changes;
        bool _isCreating;
        int _detectionInterval;
        DetectionCamera _selectedCamera;
        bool _isOpen;
        bool _showArmWarning;
        bool _isHelloActive;

        public bool SavedDetection { get; set; }

        /// <summary>
        /// Changes is set by comparing the new value with the stored setting, not with the previous
        /// value. Nothing in this class sets it back to false, so toggling away and back still
        /// leaves it true.
        /// </summary>
        public bool WindowsHelloChecked
        {
            get => _windowsHelloChecked;
            set
            {
                if (GlobalData.Settings.WindowsHello != value)
                {
                    Changes = true;
                }
                SetProperty(ref _windowsHelloChecked, value);
            }
        }

        public bool Changes
        {
            get => _changes;
            set
            {
                SetProperty(ref _changes, value);
            }
        }

        public bool IsCreating
        {
            get => _isCreating;
            set => SetProperty(ref _isCreating, value);
        }
        /// <summary>
        /// Like WindowsHelloChecked, Changes becomes true only when the value differs from
        /// GlobalData.Settings.DetectionInterval. Here the comparison runs after the field is
        /// updated.
        /// </summary>
        public int DetectionInterval
        {
            get => _detectionInterval; set
            {
                SetProperty(ref _detectionInterval, value);
                if (value != GlobalData.Settings.DetectionInterval)
                    Changes = true;
            }
        }

        /// <summary>
        /// Any non-null selection marks that camera as used and sets Changes, even if it is the
        /// camera already saved. Setting null leaves both untouched.
        /// </summary>
        public DetectionCamera SelectedCamera
        {
            get => _selectedCamera; set
            {
                SetProperty(ref _selectedCamera, value);
                if (SelectedCamera != null)
                {
                    SelectedCamera.UseCamera = true;
                    Changes = true;
                }
            }
        }
        public bool IsOpen
        {
            get => _isOpen;
            set => SetProperty(ref _isOpen, value);
        }

        public bool ShowArmWarning
        {
            get => _showArmWarning;
            set => SetProperty(ref _showArmWarning, value);
        }

        public bool IsHelloActive
        {
            get => _isHelloActive;
            set => SetProperty(ref _isHelloActive, value);
        }

        public ObservableCollection<DetectionCamera> CameraCollection
        {
            get => _cameraCollection;
            set => SetProperty(ref _cameraCollection, value);
        }

        /// <summary>
        /// Each command field is created on the first get of its property through ??= style lazy
        /// creation and reused afterwards.
        /// </summary>
        private ICommand _cancelDetection;

        /// <summary>
        /// close detection settings without saving
        /// </summary>
        public ICommand CancelDetection
        {
            get
            {
                return _cancelDetection ??
                    (_cancelDetection = new RelayCommand<object>(async element =>
                    {
                        // The command parameter must be the settings control itself; any other
                        // object makes the command do nothing. Detection is restarted here because
                        // Init stopped it while the screen was open.
                        if (element is DetectionSettingsControl detection)
                        {
                            if (GlobalData.Settings.DetectionActive)
                                ViewModelLocator.Current.Main.StartFaceDetection();
                            detection.CloseDetectionAnimation();

                        }
                    }));
            }
        }

        private ICommand _refreshCameraPreviewCommand;

        /// <summary>
        /// refresh camera previews
        /// </summary>
        public ICommand RefreshCameraPreviewCommand
        {
            get
            {
                return _refreshCameraPreviewCommand ??
                    (_refreshCameraPreviewCommand = new RelayCommand<object>(async element =>
                    {
                        SetAvailableCameras();
                    }));
            }
        }

        private ICommand _getCameras;

        public ICommand GetCameras
        {
            get
            {
                return _getCameras ??
                    (_getCameras = new RelayCommand<object>(async element =>
                    {
                        
                    }));
            }
        }

        private ICommand _saveDetectionSettingsCommand;

        public ICommand SaveDetectionSettingsCommand
        {
            get
            {
                // Values are written into GlobalData.Settings before SaveSettings runs. If that
                // returns false, the in-memory settings already hold the new values, but
                // SavedDetection stays false and the control stays open.
                return _saveDetectionSettingsCommand ??
                    (_saveDetectionSettingsCommand = new RelayCommand<object>(async element =>
                    {

                        GlobalData.Settings.WindowsHello = WindowsHelloChecked;
                        // DetectionCameraIndex is changed only when a camera is selected;
                        // otherwise the previously stored index is kept.
                        if (SelectedCamera != null)
                        {
                            GlobalData.Settings.DetectionCameraIndex = SelectedCamera.CameraIndex;
                        }
                        GlobalData.Settings.DetectionInterval = DetectionInterval;
                        if (GlobalData.SaveSettings())
                        {
                            SavedDetection = true;
                            if (element is DetectionSettingsControl detection)
                            {
                                if (GlobalData.Settings.DetectionActive)
                                    ViewModelLocator.Current.Main.StartFaceDetection();

                                detection.CloseDetectionAnimation();


                            }

                        }
                    }));
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it. Properties after the Hello check are filled
        /// only once that await completes. Loading the stored values through the setters does not
        /// raise Changes because they match the settings.
        /// </summary>
        public async void Init()
        {
            if (!GlobalData.IsArmArchitecture)
            {
                ShowArmWarning = false;
                IsHelloActive = await IsWindowsHelloConfigured();
                SavedDetection = false;
                WindowsHelloChecked = GlobalData.Settings.WindowsHello;
                DetectionInterval = GlobalData.Settings.DetectionInterval;
                // Detection is stopped while the screen is open; both the cancel and save commands
                // restart it when DetectionActive is set.
                if (GlobalData.Settings.DetectionActive)
                    ViewModelLocator.Current.Main.StopFaceDetection();
                SetAvailableCameras();
            }
            else
            {
                ShowArmWarning = true;
            }
        }

        /// <summary>
        /// Async void, with IsCreating true for the whole enumeration. CameraIndex is the device's
        /// position in the FindAllAsync result. A device whose initialization or capture throws is
        /// skipped, but later devices keep their positions: if device 1 fails out of three, the
        /// collection holds cameras with indices 0 and 2.
        /// </summary>
        public async void SetAvailableCameras()
        {
            try
            {
                IsCreating = true;
                var allVideoDevices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
                // The collection is cleared only after enumeration returns, so the old previews
                // stay visible until then.
                CameraCollection.Clear();
                for (int i = 0; i < allVideoDevices.Count; i++)
                {
                    var cam = new DetectionCamera();
                    cam.CameraName = allVideoDevices[i].Name;
                    cam.CameraIndex = i;
                    var captureManager = new MediaCapture();
                    try
                    {

                    await captureManager.InitializeAsync(new MediaCaptureInitializationSettings()
                    {
                        VideoDeviceId = allVideoDevices[i].Id
                    });
                    // Subscribed after successful initialization and always unsubscribed in the
                    // finally block below, together with disposing the capture.
                    captureManager.Failed += MediaCapture_Failed;

                    // Create a lowlag capture to take advantage of the fast photo capture availability.
                    LowLagPhotoCapture lowLagCapture = await captureManager.PrepareLowLagPhotoCaptureAsync(ImageEncodingProperties.CreateUncompressed(MediaPixelFormat.Bgra8));

                    // Get a low lag capture.
                    var capturedPhoto = await lowLagCapture.CaptureAsync();
                    // The frame's bitmap is taken before FinishAsync releases the low-lag capture.
                    SoftwareBitmap softwareBitmap = capturedPhoto.Frame.SoftwareBitmap;

                    await lowLagCapture.FinishAsync();

                    using (InMemoryRandomAccessStream ms = new InMemoryRandomAccessStream())
                    {

                        // The BGRA frame is encoded as PNG into an in-memory stream, which Convert
                        // then reads into the preview byte array.
                        BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, ms);
                        encoder.SetSoftwareBitmap(softwareBitmap);


                        await encoder.FlushAsync();
                        cam.CameraPreview = await Convert(ms);
                    }

                    CameraCollection.Add(cam);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                    finally
                    {
                        // Runs for every device, whether its snapshot succeeded or threw.
                        captureManager.Failed -= MediaCapture_Failed;
                        captureManager.Dispose();
                    }
                }
                IsCreating = false;
            }
            catch (Exception ex)
            {
                // Reached when enumeration itself fails, so IsCreating is still cleared and the
                // collection stays as it was before the call.
                IsCreating = false;
                Debug.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Reads the whole stream from position 0, sized by its current Size. For example, a
        /// 40,000-byte PNG yields a 40,000-element array, independent of where the stream's write
        /// position ended.
        /// </summary>
        private async Task<byte[]> Convert(Windows.Storage.Streams.IRandomAccessStream s)
        {
            var reader = new DataReader(s.GetInputStreamAt(0));
            var buffer = new byte[(int)s.Size];
            await reader.LoadAsync((uint)s.Size);
            reader.ReadBytes(buffer);
            return buffer;
        }

        private void MediaCapture_Failed(MediaCapture sender, MediaCaptureFailedEventArgs errorEventArgs)
        {
        }

        /// <summary>
        /// Returns true only when Hello is supported and a credential request named "checkHello",
        /// replacing any existing one, ends in Success or UserCanceled. Any other status or any
        /// exception gives false.
        /// </summary>
        public async Task<bool> IsWindowsHelloConfigured()
        {
            try
            {
                var helloAvailible = await KeyCredentialManager.IsSupportedAsync();
                if (helloAvailible)
                {
                    var hello = await KeyCredentialManager.RequestCreateAsync("checkHello", KeyCredentialCreationOption.ReplaceExisting);
                    if (hello.Status == KeyCredentialStatus.Success || hello.Status == KeyCredentialStatus.UserCanceled)
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }

        }

    }
}
