/*
 * Names a rollout file by folder and file name and carries its deployment parameter list.
 */
using welreTix.netcore.Data;
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    public class RolloutFileDto
    {
        public string folderName { get; set; }
        public string fileName { get; set; }
        public List<DeploymentDataSettingParameterDto> parameters { get; set; }
    }
}
