// Stand-in for Xceed.Wpf.Toolkit.DateTimePicker (Xceed WPF toolkit, not served by a registry):
// the WPF date picker under the toolkit's name.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : DatePicker
    {
    }
}
