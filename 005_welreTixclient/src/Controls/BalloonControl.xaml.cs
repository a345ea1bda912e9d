using System.Windows.Controls;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaction logic for BalloonControl.xaml
    /// </summary>
    public partial class BalloonControl : UserControl
    {
        /// <summary>
        /// Hosts balloon entries in a stack panel declared in XAML.
        /// </summary>
        public BalloonControl()
        {
            InitializeComponent();
        }
    }
}
