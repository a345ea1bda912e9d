using welreTix.timetracking.Lib.Data;
using welreTix.netcore.WebAPI;
using System.Collections.Generic;

namespace melraLor.timetracker.Controller
{
    /// <summary>
    /// Reader abstraction used by TimeRecordingController; ReaderData and ReaderMapping must be set
    /// by InitReader before GetTags or reconnect is called.
    /// </summary>
    public interface IReaderInterface
    {
        #region Properties

        TokenResponse ReaderToken { get; set; }

        BasicDeviceShortDto ReaderData { get; set; }

        AttendanceLocationReferenceMappingDto ReaderMapping { get; set; }


        #endregion Properties

        /// <summary>
        /// Inits the reader
        /// </summary>
        /// <param name="readerData"></param>
        /// <param name="readerMapping"></param>
        bool InitReader(BasicDeviceShortDto readerData, AttendanceLocationReferenceMappingDto readerMapping);

        /// <summary>
        /// Rebuilds the connection from the stored ReaderData and returns the new connection state.
        /// </summary>
        bool ReConnectReader();

        /// <summary>
        /// Set to false by disconnect events; only connected readers are polled, and only
        /// disconnected ones are reconnected.
        /// </summary>
        bool IsConnected { get; set; }

        /// <summary>
        /// Reads out th rfid tags in range
        /// </summary>
        List<string> GetTags();

        /// <summary>
        /// A test method for beep sound enabled devices
        /// </summary>
        void DoBeep();
    }
}
