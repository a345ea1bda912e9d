using welretix.netcore.Data;
using welretix.netcore.Enum;
using welretix.netcore.Interfaces;
using Newtonsoft.Json;
using NLog;

namespace welretix.netcore.Controller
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
