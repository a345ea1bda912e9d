/*
 * Security info model source: None (0), Ikarus (1) or Spav (2).
 */
namespace welreTix.netcore.Data
{
    public enum DeviceSecurityInfoModelType
    {
        None,
        Ikarus,
        Spav
    }
}
