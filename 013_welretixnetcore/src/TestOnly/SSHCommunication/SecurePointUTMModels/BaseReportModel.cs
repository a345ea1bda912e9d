/*
 * Plain data holders: SshReportModel pairs a command text with report entries, each holding a
 * name, a value and CntNmb.
 */
using System.Collections.Generic;

namespace welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels
{
    public class SshReportModel
    {
        public string Command { get; set; }
        public List<BaseReportModel> Report { get; set; }
    }

    public class BaseReportModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int CntNmb { get; set; }
    }
}
