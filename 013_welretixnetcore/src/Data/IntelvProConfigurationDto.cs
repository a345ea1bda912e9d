/*
 * Carries one configuration record under a Guid id. MandantId is a string, and the credentials and
 * XML data are held as raw byte arrays.
 */
using welreTix.netcore.Enum;
using System;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data
{
    public class IntelvProConfigurationDto
    {
        public Guid Id { get; set; }
        public string MandantId { get; set; }
        public byte[] XMLCredentials { get; set; }
        public byte[] InitialUserCredentials { get; set; }
        public byte[] XMLData { get; set; }
    }
}
