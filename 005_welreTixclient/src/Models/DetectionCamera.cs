using CommunityToolkit.Mvvm.ComponentModel;

namespace welreTix.client.Models
{
    /// <summary>
    /// A camera offered for face detection, with a preview image (PNG bytes).
    /// </summary>
    public class DetectionCamera : ObservableObject
    {
        private bool _useCamera;
        private byte[] _cameraPreview;

        public string CameraName { get; set; }

        public int CameraIndex { get; set; }

        public bool UseCamera
        {
            get => _useCamera;
            set => SetProperty(ref _useCamera, value);
        }

        public byte[] CameraPreview
        {
            get => _cameraPreview;
            set => SetProperty(ref _cameraPreview, value);
        }
    }
}
