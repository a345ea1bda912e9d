using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace ZTD.Services;

/// <summary>
/// File checks shared by the ZTD asset preparers: paths relative to the package root, non-empty
/// files, PE (EFI) images and their machine type, SHA-256 digests as upper-case hex.
/// </summary>
public static class ZTDBootAssetService
{
    private const ushort MachineArm64 = 0xAA64;

    /// <summary>
    /// An absolute path as it is; a relative one below the package root.
    /// </summary>
    public static string ResolveConfiguredPath(string packageRoot, string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        return Path.IsPathFullyQualified(path)
            ? Path.GetFullPath(path)
            : Path.GetFullPath(Path.Combine(packageRoot, path));
    }

    public static void EnsureNonEmptyFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            throw new FileNotFoundException("ZTD asset was not found.", path);
        }
        if (new FileInfo(path).Length == 0)
        {
            throw new InvalidDataException("ZTD asset is empty: " + path);
        }
    }

    /// <summary>
    /// The file must be a PE image ("MZ", then "PE\0\0" at the offset in 0x3C); with
    /// <paramref name="requireArm64"/> its machine type must be ARM64.
    /// </summary>
    public static void EnsurePeFile(string path, bool requireArm64)
    {
        EnsureNonEmptyFile(path);
        using FileStream stream = File.OpenRead(path);
        using BinaryReader reader = new(stream);
        if (stream.Length < 0x40 || reader.ReadUInt16() != 0x5A4D)
        {
            throw new InvalidDataException("Not a PE image: " + path);
        }
        stream.Position = 0x3C;
        int peOffset = reader.ReadInt32();
        if (peOffset <= 0 || peOffset > stream.Length - 6)
        {
            throw new InvalidDataException("Not a PE image: " + path);
        }
        stream.Position = peOffset;
        if (reader.ReadUInt32() != 0x00004550)
        {
            throw new InvalidDataException("Not a PE image: " + path);
        }
        ushort machine = reader.ReadUInt16();
        if (requireArm64 && machine != MachineArm64)
        {
            throw new InvalidDataException("PE image is not ARM64: " + path);
        }
    }

    public static async Task<string> ComputeSha256Async(string path, CancellationToken cancellationToken)
    {
        await using FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan);
        byte[] hash = await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false);
        return Convert.ToHexString(hash);
    }
}
