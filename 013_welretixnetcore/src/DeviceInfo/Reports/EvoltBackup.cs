/*
 * Reads BackupStatus.xml from an agent folder under Program Files and returns its text as a JSON
 * string. AgentPath is a format string whose {0} placeholder gets the Program Files path.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using Newtonsoft.Json;
namespace welreTix.netcore.DeviceInfo.Reports
{
    public class EvoltBackup : IReport
    {
        private string AgentPath { get; set; }
        public EvoltBackup(string path)
        {
            AgentPath = path;
        }
        private string SendEvoltBackupReport()
        {
            var nextevoltbackuptask = string.Empty;

            // The x86 folder is tried only when the 64-bit folder is missing. If that folder
            // exists but has no BackupStatus.xml, the result stays empty and the x86 folder is
            // never checked.
            if (System.IO.Directory.Exists(string.Format(AgentPath, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles))))
            {
                if (System.IO.File.Exists(string.Format(AgentPath, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)) + "\\BackupStatus.xml"))
                {
                    // The file's text is returned as it is and is not parsed as XML.
                    nextevoltbackuptask = System.IO.File.ReadAllText(string.Format(AgentPath, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)) + "\\BackupStatus.xml");
                }
            }
            else if (System.IO.Directory.Exists(string.Format(AgentPath, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86))))
            {
                if (System.IO.File.Exists(string.Format(AgentPath, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)) + "\\BackupStatus.xml"))
                {
                    nextevoltbackuptask = System.IO.File.ReadAllText(string.Format(AgentPath, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)) + "\\BackupStatus.xml");
                }
            }
            return nextevoltbackuptask;

        }

        public string GetReportJson()
        {
            // The text is serialized as a JSON string literal, so an empty result becomes "\"\"".
            return JsonConvert.SerializeObject(SendEvoltBackupReport());

        }

        public Task<string> GetReportJsonAsync()
        {
            throw new NotImplementedException();
        }
    }
}
