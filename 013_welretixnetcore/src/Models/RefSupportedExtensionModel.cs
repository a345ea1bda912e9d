/*
 * Pairs an id with one supported file extension string.
 */
using System;

namespace welreTix.netcore.Models;

public class RefSupportedExtensionModel
{
    public Guid Id { get; set; }

    public string FileExtension { get; set; }
}
