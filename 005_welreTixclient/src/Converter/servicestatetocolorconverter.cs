/*
 * Chooses a brush from GlobalData.MyResourceDictionary for a Windows service status so that
 * bindings can colour it. Running is green and Stopped is red. All four pending states, whether
 * starting, continuing, pausing or stopping, are yellow because the service is still changing.
 * Paused has no case and, like any value that is not a status, gets the neutral contrast colour.
 * Only conversion from status to brush is supported.
 */
using System;
using System.ServiceProcess;
using System.Windows.Data;
using System.Windows.Media;
using welreTix.client;

namespace welreTix.client.Converter
{
    public class ServiceStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ServiceControllerStatus)
            {
                if(value is ServiceControllerStatus)
                {
                    // A Paused status is not listed and falls through to the default below.
                    switch ((ServiceControllerStatus)value)
                    {
                        case ServiceControllerStatus.Running:
                            return GlobalData.MyResourceDictionary["ModernUIGreen"] as SolidColorBrush;
                        case ServiceControllerStatus.Stopped:
                            return GlobalData.MyResourceDictionary["ModernUIRed"] as SolidColorBrush;
                        case ServiceControllerStatus.StartPending:
                            return GlobalData.MyResourceDictionary["ModernUIYellow"] as SolidColorBrush;
                        case ServiceControllerStatus.ContinuePending:
                            return GlobalData.MyResourceDictionary["ModernUIYellow"] as SolidColorBrush;
                        case ServiceControllerStatus.PausePending:
                            return GlobalData.MyResourceDictionary["ModernUIYellow"] as SolidColorBrush;
                        case ServiceControllerStatus.StopPending:
                            return GlobalData.MyResourceDictionary["ModernUIYellow"] as SolidColorBrush;
                    }
                }
            }
            // Reached for Paused, for null, and for any input that is not a
            // ServiceControllerStatus.
            return GlobalData.MyResourceDictionary["MainContrastColor"] as SolidColorBrush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
