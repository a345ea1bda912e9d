/*
 * Streams an HTTP GET response body into a file after creating the target's folder. A non-success
 * status throws before the file is opened, so no file is created in that case.
 */
using System.Net.Http;

namespace welreTix.netcore.Controller.RustDeskController.Helper
{
    public sealed class FileDownloader
    {
        private readonly HttpClient _http;

        public FileDownloader(HttpClient http)
        {
            _http = http;
        }

        public async Task DownloadToFileAsync(Uri uri, string targetPathTmp, CancellationToken ct)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(targetPathTmp)!);

            // ResponseHeadersRead returns once the headers arrive, so the body is copied straight
            // to disk rather than held in memory first.
            using var resp = await _http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, ct);
            resp.EnsureSuccessStatusCode();

            await using var fs = new FileStream(targetPathTmp, FileMode.Create, FileAccess.Write, FileShare.None, 64 * 1024, useAsync: true);
            await resp.Content.CopyToAsync(fs, ct);
        }
    }
}
