// Stand-in for the Windows Update Agent service of this machine (the host behind WUApiLib): its
// catalogue of updates with their download/install state, and its update history. Both live in
// catalogue.json in WUAPI_STANDIN_DIR (or <temp>/wuapi-standin), so a run hands the host its
// updates there, and what one process installs a later one sees.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WUApiLib
{
    public static class WindowsUpdateAgent
    {
        private static readonly object _sync = new object();
        private static readonly JsonSerializerOptions _json = new JsonSerializerOptions
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };
        private static string _directory;
        private static Catalogue _current;
        private static int _installing;

        public static string Directory
        {
            get
            {
                lock (_sync)
                {
                    return _directory ??= Environment.GetEnvironmentVariable("WUAPI_STANDIN_DIR")
                                          ?? Path.Combine(Path.GetTempPath(), "wuapi-standin");
                }
            }
        }

        /// <summary>Points the host at another catalogue directory (read on next use).</summary>
        public static void Open(string directory)
        {
            lock (_sync)
            {
                _directory = directory;
                _current = null;
            }
        }

        public static List<Update> Updates => Current.Updates;

        public static List<UpdateHistoryEntry> History => Current.History;

        internal static bool IsBusy => Volatile.Read(ref _installing) > 0;

        private static string FilePath => Path.Combine(Directory, "catalogue.json");

        private static Catalogue Current
        {
            get
            {
                lock (_sync)
                {
                    if (_current == null)
                    {
                        _current = File.Exists(FilePath)
                            ? JsonSerializer.Deserialize<Catalogue>(File.ReadAllText(FilePath), _json) ?? new Catalogue()
                            : new Catalogue();
                    }
                    return _current;
                }
            }
        }

        public static void Save()
        {
            lock (_sync)
            {
                System.IO.Directory.CreateDirectory(Directory);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Current, _json));
            }
        }

        internal static void Change(Action change)
        {
            lock (_sync)
            {
                change();
                Save();
            }
        }

        internal static List<Update> Search(Func<Update, bool> filter)
        {
            lock (_sync)
            {
                return Current.Updates.Where(filter).ToList();
            }
        }

        internal static List<IUpdateHistoryEntry> QueryHistory(int startIndex, int count)
        {
            lock (_sync)
            {
                // The agent's history lists the newest entry first.
                return Current.History
                    .OrderByDescending(x => x.Date)
                    .Skip(startIndex)
                    .Take(count)
                    .Cast<IUpdateHistoryEntry>()
                    .ToList();
            }
        }

        internal static IDisposable BeginInstall()
        {
            Interlocked.Increment(ref _installing);
            return new InstallScope();
        }

        private sealed class InstallScope : IDisposable
        {
            private int _disposed;

            public void Dispose()
            {
                if (Interlocked.Exchange(ref _disposed, 1) == 0)
                    Interlocked.Decrement(ref _installing);
            }
        }

        private class Catalogue
        {
            public List<Update> Updates { get; set; } = new List<Update>();
            public List<UpdateHistoryEntry> History { get; set; } = new List<UpdateHistoryEntry>();
        }
    }
}
