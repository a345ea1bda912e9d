namespace welreTix.client.ServiceModels
{
    /// <summary>
    /// Picks the backend the REST clients talk to. Test is the local backend stand-in.
    /// </summary>
    public enum EnviromentSate
    {
        Local,
        Preview,
        Productiv,
        Test,
    }
}
