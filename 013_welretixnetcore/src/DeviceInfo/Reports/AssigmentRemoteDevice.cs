/*
 * Keeps a settable list of ReportDto items and a RemoteServerEnum value fixed when the object is
 * built.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
namespace welreTix.netcore.DeviceInfo.Reports
{
    public class AssigmentRemoteDevice : IReportRespository
    {
        public List<ReportDto> Reports { get; set; }
        /// <summary>
        /// This property is get-only, so only the constructor can set the server value.
        /// </summary>
        public RemoteServerEnum RemoteServerEnumObject { get; }
        public AssigmentRemoteDevice(RemoteServerEnum remoteServer)
        {
            RemoteServerEnumObject = remoteServer;
        }
        public async Task SendReports(int deliviter)
        {
        }
        private ServiceStates IsRemoteWorking()
        {

            return ServiceStates.Null;
        }
    }
}
