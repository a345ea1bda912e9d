namespace welreTix.client.Models
{
    /// <summary>
    /// The user's client settings, stored as XML in Settings.xml (GlobalData.SaveSettings /
    /// LoadSettings).
    /// </summary>
    public class ClientSettings
    {
        public bool AreRemoteServicesActive { get; set; }

        public bool IsRemoteActive { get; set; }

        public bool ShowNotifications { get; set; }

        public bool OrderTicketsDescending { get; set; }

        public bool WindowsHello { get; set; }

        public int DetectionCameraIndex { get; set; }

        public int DetectionInterval { get; set; }

        public bool DetectionActive { get; set; }
    }
}
