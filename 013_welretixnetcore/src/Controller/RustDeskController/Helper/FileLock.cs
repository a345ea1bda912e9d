/*
 * Gives one process at a time exclusive use of a lock file by keeping it open with FileShare.None.
 * The lock lasts until DisposeAsync closes that stream.
 */
using System;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.RustDeskController.Helper
{
    public sealed class FileLock : IAsyncDisposable
    {
        private FileStream? _lockStream;

        public static async Task<FileLock?> AcquireAsync(string lockFilePath, CancellationToken ct)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(lockFilePath)!);

            // Opening throws IOException while another holder has the file open. The loop then
            // retries every 500 ms until it succeeds, or until the token is cancelled, which
            // throws instead of returning.
            while (true)
            {
                ct.ThrowIfCancellationRequested();

                try
                {
                    var fs = new FileStream(
                        lockFilePath,
                        FileMode.OpenOrCreate,
                        FileAccess.ReadWrite,
                        FileShare.None);

                    return new FileLock { _lockStream = fs };
                }
                catch (IOException)
                {
                    await Task.Delay(500, ct);
                }
            }
        }

        public ValueTask DisposeAsync()
        {
            try { _lockStream?.Dispose(); } catch { }
            _lockStream = null;
            return ValueTask.CompletedTask;
        }
    }
}
