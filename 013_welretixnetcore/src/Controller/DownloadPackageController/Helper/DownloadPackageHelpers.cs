/*
 * Stateless helpers that turn package metadata into what an agent package download needs: an
 * absolute URI from a state's download path and file name, an install directory and a hash file
 * name per package type, a normalized lowercase SHA-256 string, and directories created or removed
 * with a status message. The methods share no state. The two type-mapping methods accept the same
 * six package types and throw ArgumentOutOfRangeException for any other value, so a new type has
 * to be added to both switches.
 */
using welreTix.netcore.Controller.DownloadPackageController.Helper;
using welreTix.netcore.Controller.DownloadPackageController.Models;
using welreTix.netcore.Data;
using System;
using System.IO;

namespace welreTix.netcore.Controller.DownloadPackageController.Helper
{
    /// <summary>
    /// Provides helper methods for managing m4Agent package retrieval, including URI construction,
    /// package type resolution, configuration lookup, hash normalization, and directory management.
    /// </summary>
    /// <remarks>This static class centralizes logic used by m4Agent update and deployment workflows. It
    /// exposes helpers for building download URLs, determining installation paths, resolving hash file names,
    /// normalizing SHA-256 values, and safely creating or deleting agent directories. Use these methods to ensure
    /// consistent handling of package metadata and directory operations in update scenarios.</remarks>
    public static class DownloadPackageHelpers
    {
        public static Uri BuildZipUri(AgentVersionState state)
        {
            if(string.IsNullOrWhiteSpace(state.AgentDownloadPath))
            {
                throw new InvalidOperationException("AgentDownloadPath is empty.");
            }

            if (string.IsNullOrWhiteSpace(state.AgentMsiName))
            {
                throw new InvalidOperationException("AgentMsiName is empty.");
            }

            // The trailing slash is needed because relative resolution replaces the last path
            // segment: a base ending in /pkgs with name a.msi resolves to /a.msi, while /pkgs/
            // resolves to /pkgs/a.msi.
            string dir = state.AgentDownloadPath.EndsWith("/")? state.AgentDownloadPath : state.AgentDownloadPath + "/";
            // UriKind.Absolute makes a relative or malformed download path throw
            // UriFormatException here.
            var baseUri = new Uri(dir, UriKind.Absolute);
            return new Uri(baseUri, state.AgentMsiName);
        }

        public static string GetInstallPathForEnum(AgentPackageType packageType)
        {
            switch(packageType)
            {
                case AgentPackageType.zalriZaRustDesk:
                    return Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "rustdesk");
                case AgentPackageType.zalriZaGatewayFiles:
                    return Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "gateway");
                case AgentPackageType.m4ALLISOCreator:
                    return GlobalData.PATH_AGENT_DEPLOYMENTS_ISOCREATOR;
                case AgentPackageType.zalriZaZTDEfiFile:
                case AgentPackageType.m4ALLZTDBoot:
                case AgentPackageType.m4ALLZTDBootFiles:
                    // Path.Combine with one argument returns it unchanged, so all three ZTD types
                    // share the ZTD deployment root with no subfolder.
                    return Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS_ZTD);
                default:
                    throw new ArgumentOutOfRangeException(nameof(packageType), packageType, "The specified download package type is not supported.");
            }
        }

        public static DownloadPackageOptions GetDownloadOptions(AgentPackageType packageType, string installRoot)
        {
            // hashFileName is a bare file name, not a full path; it is passed on unchanged as
            // StateFilePath, together with the install root and the fixed temp subfolder name.
            string hashFileName;
            switch(packageType)
            {
                case AgentPackageType.zalriZaRustDesk:
                    hashFileName = "rustdesk.sha256";
                    break;
                case AgentPackageType.zalriZaGatewayFiles:
                    hashFileName = "gateway.sha256";
                    break;
                case AgentPackageType.m4ALLISOCreator:
                    hashFileName = "iso-creator.sha256";
                    break;
                case AgentPackageType.m4ALLZTDBoot:
                    hashFileName = "zero-touch-deployment-boot.sha256";
                    break;
                case AgentPackageType.m4ALLZTDBootFiles:
                    hashFileName = "zero-touch-deployment-bootfiles.sha256";
                    break;
                case AgentPackageType.zalriZaZTDEfiFile:
                    hashFileName = "zero-touch-deployment-efi.sha256";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(packageType), packageType, "The specified download package type is not supported.");
            }

            return new DownloadPackageOptions(
                InstallRoot: installRoot,
                StateFilePath: hashFileName,
                DownloadType: packageType,
                TempSubFolder: "temp"); 
        }

        /// <summary>
        /// Example: "  SHA256: AB-CD..." is trimmed, the prefix is stripped case-insensitively,
        /// separators are removed and letters are lowercased, leaving "abcd...", which must then be
        /// exactly 64 characters, all 0-9 or a-f.
        /// </summary>
        public static string NormalizeSha256(string hash)
        {
            if (string.IsNullOrWhiteSpace(hash))
            {
                throw new InvalidOperationException("ValidationHash is empty.");
            }

            string hashItem = hash.Trim();
            if(hashItem.StartsWith("sha256:", StringComparison.OrdinalIgnoreCase))
            {
                hashItem = hashItem["sha256:".Length..].Trim();
            }

            // Only dashes, colons, spaces and tabs are removed; any other character left inside,
            // such as a newline between groups, fails the length or hex check.
            hashItem = hashItem.Replace("-", "").Replace(":", "").Replace(" ", "").Replace("\t", "").ToLowerInvariant();
            if (hashItem.Length != 64)
            {
                throw new InvalidOperationException($"ValidationHash invalid (expected 64 hex chars after normalization). " +
                                                    $"Value='{hash}', Normalized='{hashItem}'");
            }

            foreach (var ch in hashItem)
            {
                // The check runs after lowercasing, so uppercase hex passes, while a letter such
                // as 'g' throws.
                bool isHex = (ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f');
                if (!isHex)
                {
                    throw new InvalidOperationException($"ValidationHash contains non-hex char '{ch}'. Value='{hash}', Normalized='{hashItem}'");
                }
            }

            return hashItem;
        }

        public static string EnsureDirectoryExists(string path, string pathName)
        {
            // Unlike the URI and hash helpers, the directory helpers do not throw on a blank path;
            // they return a message string, so the outcome can only be told apart by its text.
            if (string.IsNullOrWhiteSpace(path))
            {
                return "The directory path must be provided.";
            }

            if (Directory.Exists(path))
            {
                return "GALRINORGatewayfiles directory " + pathName + " already exists at " + path + ".";
            }

            Directory.CreateDirectory(path);
            return "GALRINORGatewayfiles directory " + pathName + " was created at " + path + ".";
        }

        public static string DeleteDirectory(string path)
        {
            if(string.IsNullOrWhiteSpace(path))
            {
                return "The directory path must be provided.";
            }

            if (!Directory.Exists(path))
            {
                return "Directory " + path + " does not exist.";
            }

            // The recursive flag removes all files and subdirectories; without it, a non-empty
            // directory would throw IOException.
            Directory.Delete(path, true);
            return "Directory " + path + " was deleted.";
        }
    }
}
