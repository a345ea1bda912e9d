/*
 * The same script record as DeploymentScriptDeviceDto, but with its content as one string and no
 * rollback content.
 */
using System;

namespace welreTix.netcore.Data
{
    public class DeploymentScriptDto
    {
        public Guid ScriptId { get; set; }
        public bool RemoveScript { get; set; } = false;
        public string ScriptName { get; set; }
        public string ScriptContent { get; set; }
        public DeploymentScriptExcecuteType ExcecuteType { get; set; }
        public DeploymentScriptReturnValueType ReturnValueType { get; set; }
    }
}
