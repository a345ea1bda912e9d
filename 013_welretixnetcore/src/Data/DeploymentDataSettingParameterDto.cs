/*
 * One named parameter with a value and a type kept as strings; IsMandatory is nullable, so unset
 * differs from false.
 */
namespace welreTix.netcore.Data
{
    public class DeploymentDataSettingParameterDto
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
        public string Comment { get; set; }
        public bool IsCounter { get; set; }
        public bool? IsMandatory { get; set; }
    }
}
