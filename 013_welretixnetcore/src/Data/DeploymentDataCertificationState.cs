namespace welreTix.netcore.Data
{
    /// <summary>
    /// Certification state of deployment data.
    /// </summary>
    public enum DeploymentDataCertificationState
    {
        NotCertified,
        Certified
    }
}
