/*
 * Serializes work across processes by holding an exclusive FileStream on a lock file. AcquireAsync
 * keeps polling until it can open the file, and the returned object releases the file in
 * DisposeAsync, which suits an await using block.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.DownloadPackageController.Helper
{
    /// <summary>
    /// Provides exclusive access by holding an open, unshared FileStream on a lock file
    /// until the lock is disposed.
    /// </summary>
    public sealed class FileLock : IAsyncDisposable
    {
        private FileStream _lockStream;

        public static async Task<FileLock> AcquireAsync(string lockFilePath, CancellationToken ct)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(lockFilePath)!);

            // After each failed open it waits 500 ms and tries again, until the open succeeds or
            // the token is cancelled, which throws OperationCanceledException from the check or
            // the delay.
            while (true)
            {
                ct.ThrowIfCancellationRequested();

                try
                {
                    var fs = new FileStream(
                        lockFilePath,
                        FileMode.OpenOrCreate,
                        FileAccess.ReadWrite,
                        FileShare.None // exclusive access
                    );

                    // The lock is the open handle, not the file's existence, so the file stays on
                    // disk after release.
                    return new FileLock { _lockStream = fs };
                }
                catch (IOException)
                {
                    // Already locked -> wait
                    await Task.Delay(500, ct);
                }
            }
        }

        public ValueTask DisposeAsync()
        {
            // Errors on close are ignored and the field is cleared, so a second DisposeAsync does
            // nothing.
            try { _lockStream?.Dispose(); } catch { }
            _lockStream = null!;
            return ValueTask.CompletedTask;
        }
    }
}
