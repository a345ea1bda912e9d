/*
 * Wraps a SecurityState value as the only additional field it carries.
 */
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    public class AdditionalFieldsDto
    {
        public SecurityState SecurityStates { get; set; }
    }
}
