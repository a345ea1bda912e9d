/*
 * Hashes a file's bytes with SHA-256 and returns 64 lowercase hex characters, the same form
 * NormalizeSha256 yields, so the two compare as plain strings.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.RustDeskController.Helper
{
    public static class Sha256Util
    {
        public static async Task<string> ComputeFileSha256Async(string path, CancellationToken ct)
        {
            await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024, useAsync: true);
            using var sha = SHA256.Create();
            var hash = await sha.ComputeHashAsync(stream, ct);
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
