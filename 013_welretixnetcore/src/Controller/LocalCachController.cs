using welreTix.netcore.Data;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using Newtonsoft.Json;
using NLog;

namespace welreTix.netcore.Controller
{
    internal class LocalCachController
    {
        /// <summary>
        /// Holds no state, so creating an instance has no side effects.
        /// </summary>
        public LocalCachController()
        {

        }
    }
}
