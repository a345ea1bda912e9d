namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.FileModule.Detectors
{
    /// <summary>
    /// Interface for file type detectors
    /// </summary>
    public interface IDetector
    {
        /// <summary>
        /// File type detection
        /// </summary>
        /// <param name="stream">
        /// Stream that can contain file with known type
        /// </param>
        /// <returns>
        ///Returns <see langword="true"/> if file has know type; otherwise, <see langword="false"/>
        /// </returns>
        string Precondition { get; }
        /// <summary>
        /// Detect reads the stream and returns true when it holds a file of this detector's type.
        /// </summary>
        string Extension { get; }
        bool Detect(Stream stream);
    }
}
