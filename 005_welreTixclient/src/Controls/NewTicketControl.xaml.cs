using System.Windows.Controls;

namespace welreTix.client.Controls
{
    /// <summary>
    /// The new-ticket panel of the main window.
    /// </summary>
    public partial class NewTicketControl : UserControl
    {
        public NewTicketControl()
        {
            InitializeComponent();
        }
    }
}
