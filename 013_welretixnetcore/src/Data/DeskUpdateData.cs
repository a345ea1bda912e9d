/*
 * Names one available update by its id, name and version.
 */
namespace welreTix.netcore.Data
{
    public class DeskUpdateData
    {
        public string UpdateID { get; set; }
        public string UpdateName { get; set; }
        public string UpdateVersion { get; set; }
    }
}
