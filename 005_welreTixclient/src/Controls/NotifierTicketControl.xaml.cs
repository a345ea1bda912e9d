/*
 * Code-behind for a user control that only loads its XAML layout and adds no logic of its own.
 */
using System.Windows.Controls;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaktionslogik für NotifierTicketControl.xaml
    /// </summary>
    public partial class NotifierTicketControl : UserControl
    {
        public NotifierTicketControl()
        {
            InitializeComponent();
        }
    }
}
