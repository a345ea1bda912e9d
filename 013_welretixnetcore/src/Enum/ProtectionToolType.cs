/*
 * Protection tool kinds numbered from 0, KSC 0 through SPD 4.
 */
namespace welreTix.netcore.Enum
{
    public enum ProtectionToolType
    {
        KSC,

        WSS,

        FSS,

        AS,

        SPD
    }
}
