namespace welreTix.netcore.Controller.Recognizer
{
    /// <summary>A network scan RecognizeElements runs in turn: Start, then poll IsDone (or Stop at the deadline).</summary>
    public interface IRecognizer
    {
        bool IsDone { get; set; }

        void Start();

        void Stop();
    }
}
