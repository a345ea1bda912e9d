namespace welreTix.netcore.Controller.Recognizer.ZeroConfirm.DNS
{
    /// <summary>
    /// DNS question classes; unlike Class, it adds ANY (0xff) to match every class.
    /// </summary>
    internal enum QClass : ushort
    {
        // Same as Class
        IN = 0x1, // Internet
        CS = 0x2, // CSNET
        CH = 0x3, // CHAOS
        HS = 0x4, // HESIOD

        // Same as RClass
        ANY = 0xff // ANY
    }
}
