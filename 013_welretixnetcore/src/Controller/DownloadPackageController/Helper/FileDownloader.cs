using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using welreTix.netcore.Controller.DownloadPackageController.Helper;
using welreTix.netcore.Controller.DownloadPackageController.Models;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller.DownloadPackageController.Helper
{
    /// <summary>
    /// Downloads files from remote URIs and saves them to the local file system.
    /// </summary>
    /// <remarks>Use the FileDownloader class to asynchronously download files from HTTP endpoints directly to a
    /// specified local path. This class is suitable for retrieving update packages, artifacts, or other resources where
    /// local file storage is required. All network operations are performed asynchronously to avoid blocking the calling
    /// thread. The class does not support download resumption or partial content retrieval; each download operation
    /// overwrites the target file. Designed for use with a shared HttpClient instance to manage network
    /// resources.</remarks>
    public sealed class FileDownloader
    {
        private readonly HttpClient _http;

        public FileDownloader(HttpClient http)
        {
            _http = http;
        }

        /// <summary>
        /// Any existing file at targetPathTmp is replaced, and a non-success HTTP status throws
        /// before the file is opened.
        /// </summary>
        public async Task DownloadToFileAsync(Uri uri, string targetPathTmp, CancellationToken ct)
        {
            // The parent folder is created first so the FileStream below cannot fail on a missing
            // directory.
            Directory.CreateDirectory(Path.GetDirectoryName(targetPathTmp)!);

            // ResponseHeadersRead lets the body stream straight to disk instead of being buffered
            // in memory.
            using var resp = await _http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, ct);
            resp.EnsureSuccessStatusCode();

            // FileShare.None keeps other readers away from a partially written file until this
            // stream is disposed.
            await using var fs = new FileStream(
                targetPathTmp,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None,
                bufferSize: 64 * 1024,
                useAsync: true);

            await resp.Content.CopyToAsync(fs, ct);
        }
    }
}
