/*
 * Names deployment environments, numbered from zero: Local, Preview, then Productiv.
 */
namespace welreTix.agent_Updater
{
    public enum EnviromentSate
    {
        Local,
        Preview,
        Productiv,
    }
}
