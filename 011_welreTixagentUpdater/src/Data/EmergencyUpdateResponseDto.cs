/*
 * Carries the emergency update answer from the rescue service: name, URL, update hash and
 * certificate hash.
 */
namespace welreTix.agent_Updater.Data
{
    public class EmergencyUpdateResponseDto
    {
            public string UpdateName { get; set; }
            public string UpdateURL { get; set; }
            public string UpdateHash { get; set; }
            public string CertHash { get; set; }
    }
}
