/*
 * Gathers display and touch-input details for the current session and serializes them as XML into
 * screenData.xml and touchData.xml in the ServiceSecurity folder. GetTouchData combines the
 * system-wide maximum touch count with one InputDevice entry per pointer device reported by
 * Windows.Devices.Input. GetAllScreensData enables DPI awareness before asking MonitorFetcher for
 * the monitor list, and saves only when at least one monitor comes back. Both save methods
 * overwrite their file and return false on failure.
 */
using welreTix.userSessionHelper.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Windows.Devices.Input;

namespace welreTix.userSessionHelper.Controller
{
    public static class ScreenDataController
    {
        [DllImport("user32.dll")]
        public static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);
        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int nIndex);
        public static void GetTouchData()
        {
            // A value of 0 means no touch digitizer is reported.
            int maxTouchPoints = GetSystemMetrics(95); // SM_MAXIMUMTOUCHES
            TouchData touchData = new TouchData
            {
                AvailableTouchPoints = maxTouchPoints,
                AvailableInputDevices = new List<InputDevice>(),

            };



            // Each pointer device, including mouse and pen, gets an entry. The type is stored as
            // the enum name, such as "Touch", and MaxContacts is narrowed from uint to int.
            IReadOnlyList<PointerDevice> inputDevices = PointerDevice.GetPointerDevices();



            if (inputDevices != null)
            {
                foreach (PointerDevice device in inputDevices)
                {
                    InputDevice availableInputDevice = new InputDevice();
                    availableInputDevice.InputDeviceType = device.PointerDeviceType.ToString();
                    availableInputDevice.InputDeviceIntegrated = device.IsIntegrated;
                    availableInputDevice.InputDeviceTouchPoints = (int)device.MaxContacts;
                    touchData.AvailableInputDevices.Add(availableInputDevice);
                }

            }

            SaveTouchData(touchData);
        }
        public static void GetAllScreensData()
        {
            // Awareness is set before fetching because it affects the coordinates Windows reports
            // to the process.
            MonitorFetcher.EnableDpiAwareness();
            List<NewDeviceScreenDto> allScreen = MonitorFetcher.GetAllScreensData();

            // An empty list writes nothing, so a screenData.xml from an earlier run stays in
            // place.
            if (allScreen.Count() > 0)
            {
                SaveScreenData(allScreen);

            }
        }
        public static bool SaveScreenData(List<NewDeviceScreenDto> screenData)
        {

            string screenDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", @"screenData.xml");
            try
            {
                // XmlSerializer writes the list under an ArrayOfNewDeviceScreenDto root, with one
                // element per monitor.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<NewDeviceScreenDto>));
                using (StreamWriter myWriter = new StreamWriter(screenDataPath))
                {
                    xmlSerializer.Serialize(myWriter, screenData);
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static bool SaveTouchData(TouchData touchData)
        {

            string screenDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", @"touchData.xml");
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(TouchData));
                using (StreamWriter myWriter = new StreamWriter(screenDataPath))
                {
                    xmlSerializer.Serialize(myWriter, touchData);
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Values used in NewDeviceScreenDto.Orientation; XmlSerializer writes them by name.
    /// </summary>
    public enum DisplayOrientation
    {
        Horizontal,
        Vertical,
        MirrorImageSymetricalHorizontal,
        MirrorImageSymetricalVertical
    }
    // SM_MAXIMUMTOUCHES = 95
}
