using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.DownloadPackageController.Helper
{
    /// <summary>
    /// Provides methods for computing SHA-256 hashes of files.
    /// </summary>
    /// <remarks>Use this static class to generate SHA-256 checksums for integrity verification or data
    /// comparison. All methods are thread-safe and do not require instantiation. Files are read
    /// asynchronously.</remarks>
    public static class Sha256Util
    {
        /// <summary>
        /// Returns a lowercase hex digest, the same form NormalizeSha256 produces, so the two can
        /// be compared with ordinal equality.
        /// </summary>
        public static async Task<string> ComputeFileSha256Async(string path, CancellationToken ct)
        {
            await using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024, true);
            using var sha = SHA256.Create();
            var bytes = await sha.ComputeHashAsync(fs, ct);
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }
    }
}
