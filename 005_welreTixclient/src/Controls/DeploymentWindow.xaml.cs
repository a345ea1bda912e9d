/*
 * Window whose code-behind only loads its layout and sets the AppDeployment text element to a
 * fixed label.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaction logic for DeploymentWindow.xaml
    /// </summary>
    public partial class DeploymentWindow : Window
    {

        public DeploymentWindow()
        {
            InitializeComponent();

            AppDeployment.Text = "App Deployment";
        }
    }
}
