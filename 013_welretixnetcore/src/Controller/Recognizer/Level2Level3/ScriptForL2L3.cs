namespace welreTix.netcore.Controller.Recognizer.Level2Level3
{
    /// <summary>The layer-2/layer-3 script scan; RecognizeElements creates it but does not run it.</summary>
    public class ScriptForL2L3
    {
    }
}
