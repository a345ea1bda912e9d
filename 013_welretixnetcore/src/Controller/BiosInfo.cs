/*
 * Plain mutable holder for BIOS details, where the strings and the version list start empty and
 * the release date may be null.
 */
using System;
using System.Collections.Generic;

namespace welreTix.netcore.Controller;

public sealed class BiosInfo
{
    public string Manufacturer { get; set; } = "";
    public string VersionRaw { get; set; } = "";
    public string SmbiosVersion { get; set; } = "";
    public string DisplayVersion { get; set; } = "";
    public DateTime? ReleaseDate { get; set; }
    public List<string> BiosVersionStrings { get; set; } = new();
}
