using System.Windows;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaction logic for AssignmentWindow.xaml
    /// </summary>
    public partial class AssignmentWindow : Window
    {
        /// <summary>
        /// Window with no behaviour of its own beyond its XAML.
        /// </summary>
        public AssignmentWindow()
        {
            InitializeComponent();
        }
    }
}
