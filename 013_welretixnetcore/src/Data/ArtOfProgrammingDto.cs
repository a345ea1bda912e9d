/*
 * Two command records tagged with an ArtOfProgrammingType: ArtOfProgrammingDto carries optional
 * command text, delay and JSON string, and ArtToPing pairs a type with a Link string.
 */
using System;

using welreTix.netcore.Enum;

using static welreTix.netcore.GlobalData;

namespace welreTix.netcore.Data
{
    public class ArtOfProgrammingDto
    {
        public Guid Id { get; set; }
        public string? Command { get; set; }
        public int? Delay { get; set; }
        public string? AcceptBasicDeviceJson { get; set; }
        public ArtOfProgrammingType Type { get; set; }
    }
    public class ArtToPing
    {
        public Guid Id { get; set; }
        public ArtOfProgrammingType Art { get; set; }
        public string Link {  get; set; }
    }
}
