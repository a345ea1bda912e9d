/*
 * A deployment script whose content and rollback content are byte arrays, together with its
 * execute type and how its return value is read; RemoveScript defaults to false.
 */
using System;

namespace welreTix.netcore.Data
{
    public class DeploymentScriptDeviceDto
    {
        public Guid ScriptId { get; set; }
        public bool RemoveScript { get; set; } = false;
        public string ScriptName { get; set; }
        public byte[] ScriptContentCrypt { get; set; }
        public byte[] RollbackScriptContentCrypt { get; set; }
        public DeploymentScriptExcecuteType ExcecuteType { get; set; }
        public DeploymentScriptReturnValueType ReturnValueType { get; set; }
    }
}
