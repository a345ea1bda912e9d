using System.Resources;

namespace welreTix.netcore.Properties
{
    /// <summary>
    /// Display texts of deployment names (Resources.resx). A name without a text there is shown as
    /// it is.
    /// </summary>
    public class Resources
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                _resourceManager ??= new ResourceManager("welreTix.netcore.Properties.Resources", typeof(Resources).Assembly);
                return _resourceManager;
            }
        }
    }
}
