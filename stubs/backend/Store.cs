// Stand-in for the product's backend server (the server that commands the devices), not rebuilt.
// Store: what the programs sent (kept in memory, read back by a run) and what a run handed the
// stand-in to serve.
using System.Collections.Concurrent;
using System.Text;

namespace welreTix.backend
{
    /// <summary>One request (or hub call) a program sent to the backend.</summary>
    public class Received
    {
        public long Seq { get; set; }
        public DateTime Time { get; set; }
        public string Method { get; set; }
        public string Route { get; set; }
        public string Query { get; set; }
        public string ContentType { get; set; }
        public string Body { get; set; }
    }

    /// <summary>A reply a run handed in for one route.</summary>
    public class Served
    {
        public int Status { get; set; }
        public string ContentType { get; set; }
        public byte[] Body { get; set; }
        public bool Once { get; set; }
    }

    public class Store
    {
        const int Keep = 20000;
        long _seq;
        readonly ConcurrentQueue<Received> _received = new();
        readonly ConcurrentDictionary<string, List<Served>> _served = new();
        readonly ConcurrentDictionary<string, int> _connections = new();

        /// <summary>The connected hub clients, each with its hub key.</summary>
        public ConcurrentDictionary<Microsoft.AspNetCore.SignalR.HubCallerContext, string> Clients { get; } = new();

        /// <summary>Routes are matched without leading/trailing slashes and without case.</summary>
        public static string Key(string route) => (route ?? "").Trim('/').ToLowerInvariant();

        public long Last => Interlocked.Read(ref _seq);

        public Received Receive(string method, string route, string query, string contentType, byte[] body)
        {
            var text = body.Length == 0 ? "" : IsText(contentType) ? Encoding.UTF8.GetString(body) : Convert.ToBase64String(body);
            var entry = new Received { Seq = Interlocked.Increment(ref _seq), Time = DateTime.UtcNow, Method = method, Route = route.Trim('/'), Query = query, ContentType = contentType, Body = text };
            _received.Enqueue(entry);
            while (_received.Count > Keep && _received.TryDequeue(out _)) { }
            return entry;
        }

        public List<Received> List(string route, long after) =>
            _received.Where(r => r.Seq > after && (string.IsNullOrEmpty(route) || Key(r.Route) == Key(route))).ToList();

        /// <summary>
        /// Replies handed "once" are served first, one per request in the order handed; after them
        /// the lasting reply (the last one handed without "once"), if any.
        /// </summary>
        public void Hand(string route, Served served) =>
            _served.AddOrUpdate(Key(route), _ => new List<Served> { served }, (_, list) =>
            {
                lock (list)
                {
                    if (!served.Once)
                        list.RemoveAll(s => !s.Once);
                    list.Add(served);
                }
                return list;
            });

        public bool Take(string route, out Served served)
        {
            served = null;
            if (!_served.TryGetValue(Key(route), out var list))
                return false;
            lock (list)
            {
                served = list.FirstOrDefault(s => s.Once) ?? list.FirstOrDefault();
                if (served?.Once == true)
                    list.Remove(served);
            }
            return served != null;
        }

        public void Drop(string route) => _served.TryRemove(Key(route), out _);

        public void Reset()
        {
            _received.Clear();
            _served.Clear();
        }

        /// <summary>
        /// Seeds from a folder: each file serves the route named by its path below the folder
        /// (a .json file without its extension, as JSON; any other file as bytes).
        /// </summary>
        public void Seed(string folder)
        {
            foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                var route = Path.GetRelativePath(folder, file).Replace(Path.DirectorySeparatorChar, '/');
                var json = route.EndsWith(".json", StringComparison.OrdinalIgnoreCase);
                Hand(json ? route[..^5] : route, new Served { Status = 200, ContentType = json ? "application/json" : "application/octet-stream", Body = File.ReadAllBytes(file) });
            }
        }

        public void Connected(string hub, int delta) => _connections.AddOrUpdate(hub, Math.Max(delta, 0), (_, n) => Math.Max(n + delta, 0));

        public int Connections(string hub) => _connections.TryGetValue(Key(hub), out var n) ? n : 0;

        static bool IsText(string contentType) =>
            string.IsNullOrEmpty(contentType) || contentType.Contains("json") || contentType.StartsWith("text/") || contentType.Contains("x-www-form-urlencoded");
    }
}
