namespace welreTix.netcore
{
    /// <summary>
    /// Backend stage the agent talks to (same order as the timetracking library).
    /// </summary>
    public enum EnviromentState
    {
        Local,
        Preview,
        Productiv,
        Test
    }
}
