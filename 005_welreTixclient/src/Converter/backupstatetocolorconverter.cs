/*
 * Picks a brush from GlobalData.MyResourceDictionary for an integer backup state so that bindings
 * can colour it. Only conversion from state to brush is supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using welreTix.client;

namespace welreTix.client.Converter
{
    public class BackupStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                // 0 gives the neutral contrast colour, 1 green, 2 yellow, and both 3 and 4 orange.
                switch ((int)value)
                {
                    case 0:
                        return GlobalData.MyResourceDictionary["MainContrastColor"] as SolidColorBrush;
                    case 1:
                        return GlobalData.MyResourceDictionary["ModernUIGreen"] as SolidColorBrush;
                    case 2:
                        return GlobalData.MyResourceDictionary["ModernUIYellow"] as SolidColorBrush;
                    case 3:
                        return GlobalData.MyResourceDictionary["ModernUIOrange"] as SolidColorBrush;
                    case 4:
                        return GlobalData.MyResourceDictionary["ModernUIOrange"] as SolidColorBrush;
                }
            }
            // Non-integer input or integers outside 0 to 4, such as 5, fall back to the contrast
            // colour.
            return GlobalData.MyResourceDictionary["MainContrastColor"] as SolidColorBrush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
