namespace welreTix.netcore.Data
{
    /// <summary>
    /// What a deployment script returns.
    /// </summary>
    public enum DeploymentScriptReturnValueType
    {
        None,
        BSIElement,
        BSIList
    }
}
