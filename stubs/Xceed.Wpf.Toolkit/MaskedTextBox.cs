// Stand-in for Xceed.Wpf.Toolkit.MaskedTextBox (Xceed WPF toolkit, not served by a registry):
// a plain text box under the toolkit's name.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class MaskedTextBox : TextBox
    {
    }
}
