/*
 * Code-behind for a user control that only loads its XAML layout; all behavior comes from the
 * markup and its bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaction logic for BackupJobControl.xaml
    /// </summary>
    public partial class BackupJobControl : UserControl
    {
        public BackupJobControl()
        {
            InitializeComponent();
        }
    }
}
