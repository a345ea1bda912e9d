/*
 * Carries a file's old path, new path and name, all optional strings.
 */
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data
{
    public class GatewayFileDto
    {
        public string? oldPath { get; set; }
        public string? newPath { get; set; }
        public string? fileName { get; set; }
    }
}
