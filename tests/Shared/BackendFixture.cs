// Test helper for the backend stand-in (stubs/backend, the stand-in for the product's backend server
// that commands the devices): makes sure it answers on 127.0.0.1:23462, hands it data to serve and
// reads back what the programs sent it.
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace welreTix.Tests;

[CollectionDefinition("backend")]
public class BackendCollection : ICollectionFixture<BackendFixture>
{
}

/// <summary>One request (or hub call, Method "HUB", Route "{hub}/{method}") a program sent.</summary>
public class BackendRequest
{
    public long Seq { get; set; }
    public string Method { get; set; }
    public string Route { get; set; }
    public string Query { get; set; }
    public string Body { get; set; }
}

public class BackendFixture : IDisposable
{
    public const string Url = "http://127.0.0.1:23462/";
    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    public HttpClient Http { get; } = new() { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromSeconds(30) };

    FileStream _lock;
    Process _process;

    /// <summary>
    /// Test projects run in parallel but share the one address, so a file lock gives one of them the
    /// stand-in at a time. Starts the built stand-in when nothing answers yet (it ends with this
    /// process) and clears what an earlier user left in it.
    /// </summary>
    public BackendFixture()
    {
        _lock = TakeLock(TimeSpan.FromMinutes(15));
        if (!Answers())
        {
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false };
            foreach (var arg in new[] { FindDll(), "--parent", Environment.ProcessId.ToString(), "--Logging:LogLevel:Default", "None" })
                start.ArgumentList.Add(arg);
            _process = Process.Start(start);
            var until = DateTime.UtcNow.AddSeconds(60);
            while (!Answers())
            {
                if (DateTime.UtcNow > until || _process.HasExited)
                    throw new InvalidOperationException($"The backend stand-in does not answer on {Url} (is the port taken by something else?)");
                Thread.Sleep(200);
            }
        }
        Post("_stub/reset", null);
    }

    public void Dispose()
    {
        if (_process != null)
        {
            _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
        Http.Dispose();
        _lock.Dispose();
    }

    /// <summary>
    /// Serves <paramref name="body"/> (serialized to JSON) on <paramref name="route"/>, e.g. "api/device/GetAssigmentModel".
    /// With <paramref name="once"/> it answers one request only, before the lasting reply (the last one handed without it).
    /// </summary>
    public void Hand(string route, object body, int status = 200, bool once = false) =>
        HandJson(route, JsonSerializer.Serialize(body), status, once);

    public void HandJson(string route, string json, int status = 200, bool once = false) =>
        Post($"_stub/data/{route.TrimStart('/')}?status={status}&once={once}", new StringContent(json, Encoding.UTF8, "application/json"));

    public void HandBytes(string route, byte[] bytes, string contentType = "application/octet-stream")
    {
        var content = new ByteArrayContent(bytes);
        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
        Post($"_stub/data/{route.TrimStart('/')}", content);
    }

    public void Drop(string route) => Http.DeleteAsync($"_stub/data/{route.TrimStart('/')}").Result.EnsureSuccessStatusCode();

    /// <summary>The number of the last request received so far; pass it to Received to see only later ones.</summary>
    public long Mark() => long.Parse(Http.GetStringAsync("_stub/mark").Result);

    public List<BackendRequest> Received(string route, long after = 0) =>
        JsonSerializer.Deserialize<List<BackendRequest>>(Http.GetStringAsync($"_stub/received?route={Uri.EscapeDataString(route)}&after={after}").Result, Json);

    /// <summary>Waits until <paramref name="route"/> was received after <paramref name="after"/>; returns those requests (empty after the timeout).</summary>
    public List<BackendRequest> WaitReceived(string route, long after = 0, int timeoutMs = 30000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        var list = Received(route, after);
        while (list.Count == 0 && DateTime.UtcNow < until)
        {
            Thread.Sleep(100);
            list = Received(route, after);
        }
        return list;
    }

    /// <summary>
    /// Makes the backend call <paramref name="method"/> on the clients of <paramref name="hub"/> (e.g. "hubs/development"),
    /// the arguments in JSON as an ASP.NET Core hub sends them; returns how many clients are connected.
    /// </summary>
    public int Push(string hub, string method, params object[] args) =>
        int.Parse(Post($"_stub/hub/{hub.Trim('/')}/{method}", new StringContent(JsonSerializer.Serialize(args, Json), Encoding.UTF8, "application/json")));

    public int Connections(string hub) => int.Parse(Http.GetStringAsync($"_stub/hub/{hub.Trim('/')}").Result);

    /// <summary>Aborts the connection <paramref name="connectionId"/> of <paramref name="hub"/>, as a dropped network would.</summary>
    public void DropConnection(string hub, string connectionId) => Http.DeleteAsync($"_stub/hub/{hub.Trim('/')}?connection={connectionId}").Result.EnsureSuccessStatusCode();

    string Post(string path, HttpContent content)
    {
        var response = Http.PostAsync(path, content).Result;
        response.EnsureSuccessStatusCode();
        return response.Content.ReadAsStringAsync().Result;
    }

    static FileStream TakeLock(TimeSpan timeout)
    {
        var until = DateTime.UtcNow + timeout;
        while (true)
        {
            try
            {
                return new FileStream(Path.Combine(Path.GetTempPath(), "welreTix.backend.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException) when (DateTime.UtcNow < until)
            {
                Thread.Sleep(500);
            }
        }
    }

    bool Answers()
    {
        try
        {
            return Http.GetStringAsync("_stub").Result.Contains("backend stand-in");
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>stubs/backend/bin/{the tests' configuration}/net10.0/welreTix.backend.dll, built through the tests' ProjectReference.</summary>
    static string FindDll()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        var configuration = dir.Parent?.Name;
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "welreTix.sln")))
            dir = dir.Parent;
        if (dir == null)
            throw new InvalidOperationException("welreTix.sln not found above " + AppContext.BaseDirectory);
        var bin = Path.Combine(dir.FullName, "stubs", "backend", "bin");
        var dll = Path.Combine(bin, configuration ?? "Debug", "net10.0", "welreTix.backend.dll");
        if (File.Exists(dll))
            return dll;
        return Directory.EnumerateFiles(bin, "welreTix.backend.dll", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();
    }
}
