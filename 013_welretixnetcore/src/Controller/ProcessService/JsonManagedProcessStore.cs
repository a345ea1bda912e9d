/*
 * Persists a list of ManagedProcessCacheEntry objects as a JSON array in one file and reads it
 * back. Loading treats a missing file or directory as an empty cache, and it logs and rethrows
 * every other failure. Saving writes the array to a uniquely named temporary file beside the
 * target, flushes it to disk and then moves it over the target. Because of that, the target path
 * is only replaced once the complete array has been written. When no logger is supplied, a no-op
 * logger is used.
 */
using welreTix.netcore.Controller.ProcessService.MultiInstanceProcess;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.ProcessService
{
    public sealed class JsonManagedProcessStore : IManagedProcessStore
    {
        private readonly string _path;
        private readonly ILogger<JsonManagedProcessStore> _logger;

        public JsonManagedProcessStore(
            string path,
            ILogger<JsonManagedProcessStore>? logger = null)
        {
            // Resolving to an absolute path here fixes the target, even if the current directory
            // changes later.
            _path = Path.GetFullPath(path);
            _logger = logger ?? NullLogger<JsonManagedProcessStore>.Instance;
        }

        public async Task<IReadOnlyList<ManagedProcessCacheEntry>> LoadAsync(
            CancellationToken cancellationToken)
        {
            try
            {
                await using FileStream stream = new(
                    _path,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read);

                // A file holding the JSON literal null deserializes to null and becomes an
                // InvalidDataException, which the general handler logs and rethrows; only an
                // absent file or directory yields an empty list.
                List<ManagedProcessCacheEntry> entries =
                    await JsonSerializer.DeserializeAsync<List<ManagedProcessCacheEntry>>(
                        stream,
                        cancellationToken: cancellationToken)
                        .ConfigureAwait(false)
                        ?? throw new InvalidDataException("The process cache is null.");

                _logger.LogInformation(
                    "Prozess-Cache geladen. ProfileCount={ProfileCount}",
                    entries.Count);

                return entries;
            }
            catch (FileNotFoundException)
            {
                _logger.LogInformation("Noch keine Prozess-Cachedatei vorhanden");
                return Array.Empty<ManagedProcessCacheEntry>();
            }
            catch (DirectoryNotFoundException)
            {
                _logger.LogInformation("Noch kein Prozess-Cacheverzeichnis vorhanden");
                return Array.Empty<ManagedProcessCacheEntry>();
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // The filter limits this branch to cancellation through this token; any other
                // OperationCanceledException reaches the general handler.
                _logger.LogDebug("Laden des Prozess-Caches abgebrochen");
                throw;
            }
            catch (Exception ex)
            {
                // Only the exception type name is logged, not its message, and the exception still
                // propagates.
                _logger.LogError(
                    "Prozess-Cache konnte nicht geladen werden. Fehlertyp={ErrorType}",
                    ex.GetType().Name);

                throw;
            }
        }

        public async Task SaveAsync(
            IReadOnlyList<ManagedProcessCacheEntry> entries,
            CancellationToken cancellationToken)
        {
            // Creating the parent directory lets the first save succeed where LoadAsync reported
            // DirectoryNotFoundException.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);

            // The name sits in the target's own directory, and CreateNew below throws rather than
            // reuse an existing file.
            string temporary = _path + "." + Guid.NewGuid().ToString("N") + ".tmp";

            try
            {
                await using (FileStream stream = new(
                    temporary,
                    FileMode.CreateNew,
                    FileAccess.Write,
                    FileShare.None))
                {
                    await JsonSerializer.SerializeAsync(
                        stream,
                        entries,
                        cancellationToken: cancellationToken).ConfigureAwait(false);

                    // FlushAsync hands buffered bytes to the operating system, and
                    // Flush(flushToDisk: true) then asks it to write them to the device before the
                    // move.
                    await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
                    stream.Flush(flushToDisk: true);
                }

                // This is the last cancellation check, since the save cannot be cancelled once the
                // move has replaced the target.
                cancellationToken.ThrowIfCancellationRequested();

                File.Move(temporary, _path, overwrite: true);

                _logger.LogDebug(
                    "Prozess-Cachedatei gespeichert. ProfileCount={ProfileCount}",
                    entries.Count);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                _logger.LogDebug("Speichern des Prozess-Caches abgebrochen");
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    "Prozess-Cache konnte nicht gespeichert werden. Fehlertyp={ErrorType}",
                    ex.GetType().Name);

                throw;
            }
            finally
            {
                // After a successful move the temporary file is gone, so this only removes
                // leftovers from failed or cancelled saves.
                if (File.Exists(temporary))
                {
                    File.Delete(temporary);
                }
            }
        }
    }
}
