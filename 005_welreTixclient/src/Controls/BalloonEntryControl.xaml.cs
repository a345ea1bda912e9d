/*
 * Code-behind for a user control that only loads its XAML layout; its behavior comes from the
 * markup and bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaction logic for BalloonEntryControl.xaml
    /// </summary>
    public partial class BalloonEntryControl : UserControl
    {
        public BalloonEntryControl()
        {
            InitializeComponent();
        }
    }
}
