/*
 * Displays one comment. Clicking its text runs the ToggleFullsize command of the CommentDto bound
 * as DataContext.
 */
using welreTix.client.ServiceModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaction logic for CommentControl.xaml
    /// </summary>
    public partial class CommentControl : UserControl
    {
        public CommentControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assumes the DataContext is a CommentDto; the command is run with no parameter.
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as CommentDto).ToggleFullsize.Execute(null);
        }

        private void CommentString_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
