/*
 * Turns the agent version state into the package download URI. It also brings the expected SHA-256
 * into the lowercase 64-character hex form that Sha256Util produces. Missing or malformed input
 * throws InvalidOperationException.
 */
using welreTix.netcore.Data;
using System;

namespace welreTix.netcore.Controller.RustDeskController.Helper
{
    public static class RustDeskPackageHelpers
    {
        public static Uri BuildZipUri(AgentVersionState state)
        {
            if (string.IsNullOrWhiteSpace(state.AgentDownloadPath))
                throw new InvalidOperationException("AgentDownloadPath is empty.");
            if (string.IsNullOrWhiteSpace(state.AgentMsiName))
                throw new InvalidOperationException("AgentMsiName is empty.");

            // The trailing slash matters because relative resolution replaces the last path
            // segment. A base ending in .../pkg combined with a.zip resolves to .../a.zip, while
            // .../pkg/ resolves to .../pkg/a.zip.
            var baseUri = new Uri(
                state.AgentDownloadPath.EndsWith("/")
                    ? state.AgentDownloadPath
                    : state.AgentDownloadPath + "/",
                UriKind.Absolute
            );

            return new Uri(baseUri, state.AgentMsiName);
        }

        public static string NormalizeSha256(string hash)
        {
            if (string.IsNullOrWhiteSpace(hash))
                throw new InvalidOperationException("ValidationHash is empty.");

            var h = hash.Trim();

            // optional prefix
            if (h.StartsWith("sha256:", StringComparison.OrdinalIgnoreCase))
                h = h["sha256:".Length..].Trim();

            // entferne typische Trennzeichen
            h = h.Replace("-", "")
                 .Replace(":", "")
                 .Replace(" ", "")
                 .Replace("\t", "")
                 .ToLowerInvariant();

            // Example: 'SHA256: AB-CD-…' with 32 byte pairs becomes 64 lowercase hex characters.
            // Other encodings, such as a base64 digest, fail here or in the hex check below.
            if (h.Length != 64)
                throw new InvalidOperationException($"ValidationHash invalid (expected 64 hex chars after normalization). Value='{hash}', Normalized='{h}'");

            foreach (var ch in h)
            {
                bool ok = (ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f');
                if (!ok)
                    throw new InvalidOperationException($"ValidationHash contains non-hex char '{ch}'. Value='{hash}', Normalized='{h}'");
            }

            return h;
        }
    }
}
