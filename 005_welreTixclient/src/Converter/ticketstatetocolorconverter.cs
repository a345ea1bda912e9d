/*
 * Colours a ticket's CurrentTaskState for bindings with brushes taken from
 * Application.Current.Resources rather than the GlobalData dictionary the other colour converters
 * use. New is neutral, Running and Paused are blue, Stopped and Closed are green, OnHold is orange
 * and Blocked is red. Cancelled has no case and gets the neutral colour.
 */
using welreTix.client.ServiceModels;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace welreTix.client.Converter
{
    public class TicketStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value is CurrentTaskState)
            {
                if(value is CurrentTaskState)
                {
                    // States with no case, such as Cancelled, leave the switch and reach the
                    // neutral return just after it.
                    switch ((CurrentTaskState)value)
                    {
                        case CurrentTaskState.New:
                            return Application.Current.Resources["MainContrastColor"] as SolidColorBrush;
                        case CurrentTaskState.Running:
                        case CurrentTaskState.Paused:
                            return Application.Current.Resources["ModernUIBlue"] as SolidColorBrush;
                        case CurrentTaskState.Stopped:
                        case CurrentTaskState.Closed:
                            return Application.Current.Resources["ModernUIGreen"] as SolidColorBrush;
                        case CurrentTaskState.OnHold:
                            return Application.Current.Resources["ModernUIOrange"] as SolidColorBrush;
                        case CurrentTaskState.Blocked:
                            return Application.Current.Resources["ModernUIRed"] as SolidColorBrush;
                    }
                }
                // Default for task states without a case of their own.
                return Application.Current.Resources["MainContrastColor"] as SolidColorBrush;
            }
            // Reached for null and for values of any other type.
            return Application.Current.Resources["MainContrastColor"] as SolidColorBrush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
