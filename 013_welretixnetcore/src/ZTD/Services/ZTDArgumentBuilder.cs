/*
 * Builds the ordered command-line argument list for starting the ZTD/PXE process from a
 * ZTDConfiguration and, in SHIM mode, the prepared assets. On Windows, or when
 * UseOriginalArgumentsOnLinux is set, it emits -Action Start, an optional log path and the PXE
 * DHCP switches. With UseShim it first validates the TFTP boot names and the signing options, then
 * appends the SHIM file, signing and signtool arguments. Relative configured paths are resolved
 * against assetDirectory. The platform's own argument list from the configuration is appended last
 * in every case. Any invalid or missing value throws before the list is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ZTD.Models;

namespace ZTD.Services;

public sealed class ZTDArgumentBuilder
{
    /// <summary>
    /// preparedAssets is read only when the UseShim branch runs, so it may be null otherwise;
    /// resolvedSignToolPath, when non-blank, takes precedence over ShimSignToolPath on Windows.
    /// </summary>
    public IReadOnlyCollection<string> Build(
        ZTDConfiguration configuration,
        ZTDPreparedAssets preparedAssets,
        string assetDirectory,
        string resolvedSignToolPath = null)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentException.ThrowIfNullOrWhiteSpace(assetDirectory);

        List<string> arguments = new();

        // On Linux without UseOriginalArgumentsOnLinux this whole block is skipped, and the result
        // holds only the LinuxArguments list, which may be empty.
        if (OperatingSystem.IsWindows() || configuration.UseOriginalArgumentsOnLinux)
        {
            AddValue(arguments, "-Action", "Start");

            if (!string.IsNullOrWhiteSpace(configuration.LogDirectory))
            {
                // A relative log directory is anchored at assetDirectory, e.g. "logs" with asset
                // directory "/opt/ztd" becomes "/opt/ztd/logs"; an absolute one is only
                // normalized.
                string logDirectory = Path.IsPathFullyQualified(configuration.LogDirectory)
                    ? Path.GetFullPath(configuration.LogDirectory)
                    : Path.GetFullPath(Path.Combine(assetDirectory, configuration.LogDirectory));

                AddValue(arguments, "-LogPath", logDirectory);
            }

            // The value is always non-blank, so this pair is always emitted, with the flag passed
            // explicitly as "true" or "false".
            AddValue(arguments, "-EnablePXEDHCP", configuration.EnablePxeDhcp ? "true" : "false");
            // A flag switch with no value, added only when the PXE-client-only filter is turned
            // off.
            if (!configuration.PxeClientOnlyFilter)
            {
                arguments.Add("-PXEDHCPNoPxeClientFilter");
            }

            if (configuration.UseShim)
            {
                // Assets are checked here rather than at the top because only SHIM mode consumes
                // them.
                if (preparedAssets is null)
                {
                    throw new ArgumentException("Prepared SHIM assets are required when UseShim is enabled.");
                }

                // Both validators run before any SHIM argument is added, so conflicting or unsafe
                // settings throw without reaching the argument-adding code.
                ValidateTftpBootNames(configuration);
                ValidateSigningConfiguration(configuration);

                arguments.Add("-UseShim");
                // Each AddRequiredValue throws an ArgumentException naming the switch if its value
                // is null or whitespace, so every one of these seven pairs is mandatory in SHIM
                // mode.
                AddRequiredValue(arguments, "-BootEfiUrl", preparedAssets.BootEfiSource);
                AddRequiredValue(arguments, "-ShimEfiFile", preparedAssets.ShimEfiFile);
                AddRequiredValue(arguments, "-ShimMokManagerEfiFile", preparedAssets.MokManagerEfiFile);
                AddRequiredValue(arguments, "-ShimFallbackEfiFile", preparedAssets.FallbackEfiFile);
                AddRequiredValue(arguments, "-ShimBootFileName", configuration.ShimBootFileName);
                AddRequiredValue(arguments, "-ShimSecondStageFileName", configuration.ShimSecondStageFileName);
                AddRequiredValue(arguments, "-ShimPayloadSha256", preparedAssets.BootEfiSha256);

                // Signing sources are tried in order PFX, thumbprint, create-certificate;
                // ValidateSigningConfiguration has already rejected PFX together with a
                // thumbprint.
                if (!string.IsNullOrWhiteSpace(configuration.ShimSigningPfxFile))
                {
                    string fullPfx = Path.IsPathFullyQualified(configuration.ShimSigningPfxFile)
                        ? Path.GetFullPath(configuration.ShimSigningPfxFile)
                        : Path.GetFullPath(Path.Combine(assetDirectory, configuration.ShimSigningPfxFile));

                    // Existence is checked on the resolved full path, so the exception reports the
                    // absolute location that was looked for.
                    if (!File.Exists(fullPfx))
                    {
                        throw new FileNotFoundException("ZTD signing PFX was not found.", fullPfx);
                    }

                    AddRequiredValue(arguments, "-ShimSigningPfxFile", fullPfx);

                    // An inline password is used first; the validator already forbids setting both
                    // an inline password and an environment variable.
                    if (!string.IsNullOrWhiteSpace(configuration.ShimSigningPfxPassword))
                    {
                        AddRequiredValue(arguments, "-ShimSigningPfxPassword", configuration.ShimSigningPfxPassword);
                    }
                    else if (!string.IsNullOrWhiteSpace(configuration.ShimSigningPfxPasswordEnv))
                    {
                        // The variable's value is checked here for presence, but only the variable
                        // name is passed on as the argument.
                        string? pfxPassword = Environment.GetEnvironmentVariable(configuration.ShimSigningPfxPasswordEnv);
                        if (string.IsNullOrEmpty(pfxPassword))
                        {
                            throw new ArgumentException("The PFX password environment variable is absent or empty in the worker process.");
                        }

                        AddRequiredValue(arguments, "-ShimSigningPfxPasswordEnv", configuration.ShimSigningPfxPasswordEnv);
                    }
                }
                else if (!string.IsNullOrWhiteSpace(configuration.ShimSigningCertificateThumbprint))
                {
                    // Every non-hex character (spaces, colons and so on) is stripped and the rest
                    // upper-cased, e.g. "ab:cd:…" becomes "ABCD…".
                    string thumbprint = Regex.Replace(configuration.ShimSigningCertificateThumbprint, "[^A-Fa-f0-9]", string.Empty).ToUpperInvariant();
                    // After cleaning, exactly 40 hex digits must remain, the length of a SHA-1
                    // certificate thumbprint.
                    if (!Regex.IsMatch(thumbprint, "^[A-F0-9]{40}$"))
                    {
                        throw new ArgumentException("SHIM certificate thumbprint must be exactly 40 hex characters.");
                    }

                    AddRequiredValue(arguments, "-ShimSigningCertificateThumbprint", thumbprint);
                }
                else if (configuration.ShimCreateSigningCertificate)
                {
                    arguments.Add("-ShimCreateSigningCertificate");
                }

                if (!string.IsNullOrWhiteSpace(configuration.ShimCertificateOutputFile))
                {
                    string certOutput = configuration.ShimCertificateOutputFile;
                    // Unlike the other paths, a relative output file is rejected rather than
                    // resolved against assetDirectory, and the extension check is
                    // case-insensitive.
                    if (!Path.IsPathFullyQualified(certOutput) || !string.Equals(Path.GetExtension(certOutput), ".cer", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ArgumentException("ShimCertificateOutputFile must be an absolute path ending in .cer.");
                    }

                    AddRequiredValue(arguments, "-ShimCertificateOutputFile", Path.GetFullPath(certOutput));
                }

                // The signtool argument is added only on Windows; on Linux with original arguments
                // it is neither required nor emitted.
                if (OperatingSystem.IsWindows())
                {
                    string signTool = !string.IsNullOrWhiteSpace(resolvedSignToolPath)
                        ? resolvedSignToolPath
                        : configuration.ShimSignToolPath;

                    if (string.IsNullOrWhiteSpace(signTool))
                    {
                        throw new ArgumentException("A locally available signtool.exe must be configured for Windows SHIM mode.");
                    }

                    string fullSignTool = Path.IsPathFullyQualified(signTool)
                        ? Path.GetFullPath(signTool)
                        : Path.GetFullPath(Path.Combine(assetDirectory, signTool));

                    AddRequiredValue(arguments, "-ShimSignToolPath", fullSignTool);
                }
            }
        }

        // These are appended after the built arguments whether or not the block above ran; a null
        // list is skipped.
        IReadOnlyList<string> platformArguments = OperatingSystem.IsWindows()
            ? configuration.WindowsArguments
            : configuration.LinuxArguments;

        if (platformArguments is not null)
        {
            arguments.AddRange(platformArguments);
        }

        return arguments;
    }

    /// <summary>
    /// Enforces the signing rules: no PFX with a thumbprint, no inline password with a password
    /// variable, passwords only alongside a PFX, and at least one of PFX, thumbprint or
    /// ShimCreateSigningCertificate.
    /// </summary>
    private static void ValidateSigningConfiguration(ZTDConfiguration configuration)
    {
        bool hasPfx = !string.IsNullOrWhiteSpace(configuration.ShimSigningPfxFile);
        bool hasThumbprint = !string.IsNullOrWhiteSpace(configuration.ShimSigningCertificateThumbprint);
        bool hasInlinePassword = !string.IsNullOrWhiteSpace(configuration.ShimSigningPfxPassword);
        bool hasPasswordEnvironment = !string.IsNullOrWhiteSpace(configuration.ShimSigningPfxPasswordEnv);

        if (hasPfx && hasThumbprint)
        {
            throw new ArgumentException("PFX and certificate thumbprint may not be configured together.");
        }

        if (hasInlinePassword && hasPasswordEnvironment)
        {
            throw new ArgumentException("Inline PFX password and password environment variable are mutually exclusive.");
        }

        if ((hasInlinePassword || hasPasswordEnvironment) && !hasPfx)
        {
            throw new ArgumentException("PFX password options require a signing PFX file.");
        }

        if (!hasPfx && !hasThumbprint && !configuration.ShimCreateSigningCertificate)
        {
            throw new ArgumentException("UseShim requires a PFX, certificate thumbprint, or ShimCreateSigningCertificate=true.");
        }
    }

    /// <summary>
    /// Both names must pass IsSafeTftpPath and must differ after mapping backslashes to slashes,
    /// compared case-insensitively, e.g. "EFI\boot.efi" and "efi/BOOT.efi" count as the same name
    /// and are rejected.
    /// </summary>
    private static void ValidateTftpBootNames(ZTDConfiguration configuration)
    {
        if (!IsSafeTftpPath(configuration.ShimBootFileName) || !IsSafeTftpPath(configuration.ShimSecondStageFileName))
        {
            throw new ArgumentException("Both SHIM boot names must be safe relative TFTP paths.");
        }

        string first = configuration.ShimBootFileName.Replace('\\', '/');
        string second = configuration.ShimSecondStageFileName.Replace('\\', '/');

        if (string.Equals(first, second, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("First and second SHIM boot names must differ.");
        }
    }

    /// <summary>
    /// Rejects blank, rooted or slash-prefixed values and drive-letter prefixes like "C:", then
    /// splits on both separators and rejects any empty, "." or ".." segment, e.g. "boot//x.efi" and
    /// "a/../b.efi" both fail.
    /// </summary>
    private static bool IsSafeTftpPath(string value)
    {
        if (string.IsNullOrWhiteSpace(value) ||
            Path.IsPathRooted(value) ||
            value.StartsWith('/') ||
            value.StartsWith('\\') ||
            Regex.IsMatch(value, "^[a-zA-Z]:"))
        {
            return false;
        }

        return !value
            .Replace('/', '\\')
            .Split('\\')
            .Any(segment => string.IsNullOrWhiteSpace(segment) || segment == "." || segment == "..");
    }

    /// <summary>
    /// Blank values are skipped silently, adding neither the switch nor its value.
    /// </summary>
    private static void AddValue(List<string> arguments, string name, string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            arguments.Add(name);
            arguments.Add(value);
        }
    }

    /// <summary>
    /// Unlike AddValue, a blank value throws instead of being skipped.
    /// </summary>
    private static void AddRequiredValue(List<string> arguments, string name, string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException($"Missing required PXE parameter: {name}");
        }

        arguments.Add(name);
        arguments.Add(value);
    }
}
