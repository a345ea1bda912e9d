namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// Lets one package download/extraction run at a time.
    /// </summary>
    public interface IDownloadExtractionState
    {
        bool TryStart();
        void Finish();
    }
}
