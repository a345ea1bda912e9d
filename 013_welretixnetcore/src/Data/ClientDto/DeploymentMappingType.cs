/*
 * Deployment mapping kinds declared on one line, Script (0) through zalriZaPackage (11).
 */
namespace welreTix.netcore.Data.ClientDto
{


    public enum DeploymentMappingType
    {
        Script, iDSPlayer, Office365,CloudBackup,Other, NotePad, WindowsPatch, WindowsFeature, IntelPatch, FujitsuPatch, zalriZaAgent, zalriZaPackage
    }



}
