/*
 * Points to a security reference by id and URL, with a model type that classifies it.
 */
using welreTix.netcore.Data;


namespace welreTix.netcore.Data
{
   public class DeviceSecurityInfoModel
    {
        public string ReferenceId { get; set; }
        public string ReferenceURL { get; set; }
        public DeviceSecurityInfoModelType ModelType { get; set; }
    }
}
