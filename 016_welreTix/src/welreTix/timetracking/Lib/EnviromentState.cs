using System;

namespace welreTix.timetracking.Lib
{
    /// <summary>
    /// Defines the Environment State
    /// </summary>
    public enum EnviromentState
    {
        /// <summary>
        /// Local Host
        /// </summary>
        Local,

        /// <summary>
        /// Preview Productiv
        /// </summary>
        Preview,

        /// <summary>
        /// Productiv Stage
        /// </summary>
        Productiv,

        /// <summary>
        /// Web Test Stage
        /// </summary>
        Test
    }
}
