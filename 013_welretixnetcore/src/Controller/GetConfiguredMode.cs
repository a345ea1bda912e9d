namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Control mode of the AMT firmware as the provisioning tool reports it. AmtInfo names the
    /// modes by the tool's words, AMTAuthController and AMTController by the activation states;
    /// each pair is one mode.
    /// </summary>
    public enum GetConfiguredMode
    {
        Deactivatedinpreprovisioningstate,
        NotConfigured = Deactivatedinpreprovisioningstate,
        ActivatedinCCM,
        ClientControlMode = ActivatedinCCM,
        ActivatedinACM,
        AdminControlMode = ActivatedinACM
    }
}
