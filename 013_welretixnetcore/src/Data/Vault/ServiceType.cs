namespace welreTix.netcore.Data.Vault
{
    /// <summary>
    /// Which set of encryption algorithms the vault uses. Both applies the Interim and the Extern
    /// sets together.
    /// </summary>
    public enum ServiceType
    {
        /// <summary>
        /// Bur external wir use also in both case
        /// </summary>
        Extern, 
        /// <summary>
        /// Here cryptalgorithms of the servicecontract of wach device will be used
        /// </summary>
        Interim,
        /// <summary>
        /// Would make sure that the interim and the extern are used
        /// </summary>
        Both,
        /// <summary>
        /// Here you can use your own cryptalgorithms for your devices. 
        /// </summary>
        Private
    }
}
