/*
 * Extension method that looks up a localized string from the project resources by key, using the
 * current UI culture.
 */
using welreTix.client.Properties;

using System.Resources;

namespace welreTix.client.Helper
{
    internal static class ResourceExtensions
    {
        private static readonly ResourceManager ResLoader = Resources.ResourceManager;

        public static string GetLocalized(this string resourceKey)
        {
            return ResLoader.GetString(resourceKey);
        }
    }
}
