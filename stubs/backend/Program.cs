// Stand-in for the product's backend server (the server that commands the devices), not rebuilt.
// Every REST call is kept in memory (GET /_stub/received) and answered with what a run handed in
// (POST /_stub/data/{route}, or --data <folder>); with nothing handed, a route answers the empty
// form its caller accepts. The auth routes issue a token; the licence check always refuses.
using System.Diagnostics;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Protocol;
using Microsoft.Extensions.DependencyInjection.Extensions;
using welreTix.backend;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:23462");
builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
builder.Services.AddSingleton<Store>();
builder.Services.AddSignalR();
builder.Services.RemoveAll<IHubProtocol>();
builder.Services.AddSingleton<IHubProtocol, RecordingHubProtocol>();

var app = builder.Build();
var store = app.Services.GetRequiredService<Store>();
var log = app.Logger;
var seed = builder.Configuration["data"] ?? Environment.GetEnvironmentVariable("WELRETIX_BACKEND_DATA");
if (!string.IsNullOrEmpty(seed))
    store.Seed(seed);

// The update hub is reached as base address + "/UpdateHub", so its path starts with "//".
app.Use((context, next) =>
{
    if (context.Request.Path.Value?.StartsWith("//") == true)
        context.Request.Path = "/" + context.Request.Path.Value.TrimStart('/');
    return next(context);
});
app.UseRouting();

foreach (var hub in new[] { "/hubs/development", "/UpdateHub", "/GatewayHub", "/hubs/{name}" })
    app.MapHub<StubHub>(hub);

// ---- what a run uses ----
app.MapGet("/_stub", () => "welreTix backend stand-in");
app.MapGet("/_stub/mark", () => store.Last);
app.MapGet("/_stub/received", (string route, long? after) => store.List(route, after ?? 0));
app.MapPost("/_stub/reset", () => store.Reset());
app.MapPost("/_stub/data/{**route}", async (string route, int? status, bool? once, HttpRequest request) =>
{
    using var body = new MemoryStream();
    await request.Body.CopyToAsync(body);
    store.Hand(route, new Served { Status = status ?? 200, ContentType = request.ContentType ?? "application/json", Body = body.ToArray(), Once = once == true });
});
app.MapDelete("/_stub/data/{**route}", (string route) => store.Drop(route));
app.MapGet("/_stub/hub/{**hub}", (string hub) => store.Connections(hub));
// Aborts the hub's connections (or the one ?connection= names), as a dropped network would;
// clients that reconnect come back.
app.MapDelete("/_stub/hub/{**hub}", (string hub, string connection) =>
{
    foreach (var client in store.Clients.Where(c => c.Value == Store.Key(hub) && (connection == null || c.Key.ConnectionId == connection)))
        client.Key.GetHttpContext()?.Abort();
});
// The body is the JSON array of the arguments; the last path segment is the client method.
app.MapPost("/_stub/hub/{**path}", async (string path, HttpRequest request, IHubContext<StubHub> hubs) =>
{
    var cut = path.LastIndexOf('/');
    var hub = Store.Key(path[..cut]);
    using var doc = await JsonDocument.ParseAsync(request.Body);
    var arguments = doc.RootElement.EnumerateArray().Select(e => (object)e.Clone()).ToArray();
    await hubs.Clients.Group(hub).SendCoreAsync(path[(cut + 1)..], arguments);
    return store.Connections(hub);
});

// ---- the backend's own routes ----
app.Map("/{**path}", async context =>
{
    var request = context.Request;
    var route = request.Path.Value.Trim('/');
    using var body = new MemoryStream();
    await request.Body.CopyToAsync(body);
    store.Receive(request.Method, route, request.QueryString.Value, request.ContentType, body.ToArray());

    int status;
    if (Store.Key(route) == "api/device/checkorsetdevicelicense")
    {
        // The server-side licence check: always refused (OK with a JSON false).
        status = 200;
        await context.Response.WriteAsJsonAsync(false);
    }
    else if (store.Take(route, out var served))
    {
        status = served.Status;
        context.Response.StatusCode = status;
        context.Response.ContentType = served.ContentType;
        await context.Response.Body.WriteAsync(served.Body);
    }
    else if (Store.Key(route).StartsWith("api/auth/"))
    {
        // Device, updater and client logins: AuthResponse (Token, Expiration in UTC) and the
        // client's TokenResponse (Session.Token, Expiration) read the same body.
        status = 200;
        var token = Guid.NewGuid().ToString("N");
        await context.Response.WriteAsJsonAsync(new { token, expiration = DateTime.UtcNow.AddHours(1), session = new { token }, firstLogin = false, passwordReset = false });
    }
    else
    {
        status = Done.StatusFor(route, request.Method);
        context.Response.StatusCode = status;
    }
    log.LogInformation("{Method} {Route}{Query} -> {Status}", request.Method, route, request.QueryString.Value, status);
});

// Started by a test fixture with --parent <pid>: ends with that process, even if it dies first.
if (int.TryParse(builder.Configuration["parent"], out var parent))
    _ = Task.Run(async () =>
    {
        while (Alive(parent))
            await Task.Delay(1000);
        await app.StopAsync();
    });

app.Run();

static bool Alive(int pid)
{
    try
    {
        using var process = Process.GetProcessById(pid);
        return !process.HasExited;
    }
    catch (ArgumentException)
    {
        return false;
    }
}

/// <summary>
/// What a route answers when nothing was handed for it, taken from its callers: writes whose
/// callers count only 202 Accepted as done, GET commands whose callers want 200 without a body,
/// POST reads whose callers take 204 as "none", and package files (404 until handed). Other GETs
/// answer 204, other writes 200.
/// </summary>
static class Done
{
    static readonly string[] Accepted =
    {
        "api/Availability/AddServices", "api/Availability/InsertOrUpdateMaintenanceData", "api/Availability/InsertOrUpdateMaintenanceDataOffline",
        "api/availability/SetHeartbeatDataByBasicDevices", "api/Availability/SetHeartbeatDataOffline", "api/Availability/SetHeartbeatDataRemote",
        "api/Availability/SetHeartbeatDataRemoteServices", "api/Availability/SetPowerStateByDeviceIDforBasicDevices",
        "api/Availability/UpdateHeartbeatDataIsInRange", "api/Availability/UpdateWebSiteStatus", "api/basicdevice/UpdateBasicDeviceFromGateway",
        "api/device/AddNewAdapters", "api/device/AddNewAdaptersOffline", "api/device/CheckWOLBySubDevice", "api/Device/InsertDeviceChangeHistory",
        "api/Device/InsertDeviceChangeHistoryOffline", "api/device/InsertEvoltBackupData", "api/device/InsertEvoltBackupDataOffline",
        "api/device/InsertInitialEventLogDatas", "api/device/InsertOrUdpateDeviceNames", "api/device/InsertOrUpdateDeviceWindowsUpdatesOffline",
        "api/Device/InsertOrUpdateFileWatchData", "api/device/InsertOrUpdatevProDeviceInfoOffline", "api/device/InsertUserNames",
        "api/device/InsertWindowsEventLog", "api/device/InsertWindowsEventLogOffline", "api/device/ReNewAdapters", "api/device/ReNewAdaptersOffline",
        "api/device/ReNewImageFiles", "api/device/ReNewImageFilesFolders", "api/device/SetFile", "api/Device/SetHeartbeatDatabybasicdevices",
        "api/device/SetIntelvProDeviceFeatureConfigByDevice", "api/device/SetOrUpdateDeviceReseller*", "api/device/SetOrUpdateNewScreens",
        "api/device/SetPowerStateByDeviceId", "api/device/SetPowerStateByDeviceIdOffline", "api/device/UpdateAdapters",
        "api/device/UpdateAdaptersOffline", "api/device/UpdateDeploymentMapping", "api/device/UpdateDeploymentMappingOffline",
        "api/device/UpdateImageFileFolderNetworkState", "api/device/UpdateRandomUserPassword", "api/device/UpdateSystemArchitecture",
        "api/gateway/InsertWarnLimits", "api/logging/InsertDeviceErrorLogs", "api/remote/DeleteFile", "api/remote/EndRoom", "api/remote/SetDeviceKey",
        "api/remote/SetDeviceKeyOffline", "api/remote/UploadFiles", "api/remote/UploadTest", "api/report/InsertAdapterReports",
        "api/Report/SendDeviceDiagnosticsReport", "api/report/SendReportList", "api/reports/SendBasicReports", "api/watcher/UpdateDevice",
        "Diagnostics/SendDeviceDiagnosticsReport",
    };

    static readonly string[] Ok =
    {
        "api/bsi/SetBsiDeviceStatus", "api/device/ActivateAssigmentModelByPosition", "api/device/ActivateAssigmentModelByPositionOffline",
        "api/device/ActivateTempDeviceMapping", "api/device/CreateAutomatedRandomUser", "api/device/DeleteTempDeviceMapping",
        "api/device/InsertDeviceUsbDataOffline", "api/device/UpdateAllAutomatedUserWithRandomPassword", "api/device/UpdateDeviceAnyDeskData",
        "api/device/UpdateDeviceRemoteUserName", "api/device/UpdateDeviceRustDeskData", "api/device/UpdateDeviceSecurityInfoJson",
        "api/device/UpdateIsBaremetal", "api/remote/DownloadTest", "api/report/RemoveLastGPOReport",
    };

    static readonly string[] NoContent = { "api/deploys/FindFirstDeploys", "api/reports/GetBaseDevices", "api/gateway/GetDeploymentMappingsOffline" };

    // Package files the agent downloads (DownloadMsiPackage): one nobody handed is missing.
    static readonly string[] NotFound = { "Update/*" };

    static bool In(string[] routes, string route) =>
        routes.Any(r => r.EndsWith('*') ? Store.Key(route).StartsWith(Store.Key(r[..^1])) : Store.Key(route) == Store.Key(r));

    public static int StatusFor(string route, string method) =>
        In(Accepted, route) ? 202 : In(Ok, route) ? 200 : In(NoContent, route) ? 204 : In(NotFound, route) ? 404 : HttpMethods.IsGet(method) ? 204 : 200;
}
