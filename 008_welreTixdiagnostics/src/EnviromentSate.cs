namespace welreTix.diagnostics
{
    /// <summary>
    /// Backend environment the REST clients pick their base address from (the same three values as the updater's).
    /// </summary>
    public enum EnviromentSate
    {
        Local,
        Preview,
        Productiv,
    }
}
