namespace welreTix.netcore.Data
{

    /// <summary>
    /// Declares the internal ProcessDto type, visible only inside its own assembly.
    /// </summary>
    internal class ProcessDto
    {
    }
}
