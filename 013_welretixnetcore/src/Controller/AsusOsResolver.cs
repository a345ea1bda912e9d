using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Sucht die ASUS OS-Id für ein NUC-Modell über den GetPDOS-Dienst.
    /// Kein ModelId nötig – nur Modell-String + Ziel-OS (Windows 11/Windows 10/Linux).
    /// </summary>
    public static class AsusOsResolver
    {
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        // === Response-Modelle für GetPDOS (nur die benötigten Felder) ===
        private sealed class AsusGetPdosResponse
        {
            public ResultBlock Result { get; set; }
        }
        private sealed class ResultBlock
        {
            public List<OsItem> Obj { get; set; } = new();
        }
        public sealed class OsItem
        {
            [JsonPropertyName("Id")] public string Id { get; set; } = "";
            [JsonPropertyName("Name")] public string Name { get; set; } = "";
        }

        /// <summary>
        /// Sucht die ASUS OS-Id für das gegebene Modell. Rückgabe null, wenn nichts passt.
        /// </summary>
        public static async Task<int?> GetAsusOsIdAsync(
            string nucModel,
            string website = "de",
            CancellationToken ct = default)
        {
            try
            {
                var url =
                    $"https://www.asus.com/support/api/product.asmx/GetPDOS" +
                    $"?model={Uri.EscapeDataString(nucModel)}&website={Uri.EscapeDataString(website)}";

                using var req = new HttpRequestMessage(HttpMethod.Get, url);
                req.Headers.UserAgent.ParseAdd("dorlenix-os-resolver/1.0");

                using var resp = await _http.SendAsync(req, ct).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();

                var payload = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                var data = JsonSerializer.Deserialize<AsusGetPdosResponse>(
                    payload,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                var list = data?.Result?.Obj;
                if (list is null || list.Count == 0)
                    return null;

                // Zielstring aus dem aktuellen OS bauen (z. B. "Windows 11 64-bit")
                var target = BuildTargetOsName();

                // 1) Versuch: Name enthält Windows-Version + Bitness
                var exact = list.FirstOrDefault(i =>
                    ContainsIgnoreCase(i.Name, target.version) &&
                    (target.bitness == null || ContainsIgnoreCase(i.Name, target.bitness)));

                if (exact != null && int.TryParse(exact.Id, out var idExact))
                    return idExact;

                // 2) Fallback: nur OS-Version matchen
                var loose = list.FirstOrDefault(i =>
                    ContainsIgnoreCase(i.Name, target.version));

                if (loose != null && int.TryParse(loose.Id, out var idLoose))
                    return idLoose;
            }
            catch
            {
            }

            return null;
        }

        private static (string version, string bitness) BuildTargetOsName()
        {
            // Welche OS-Familie?
            bool isWin = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            bool isLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
            bool isMac = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

            string version;
            string bitness = null;

            if (isWin)
            {
                // grobe Unterscheidung: Build >= 22000 → Windows 11
                version = (Environment.OSVersion.Version.Build >= 22000) ? "Windows 11" : "Windows 10";
                bitness = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
            }
            else if (isLinux)
            {
                version = "Linux";
                bitness = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
            }
            else if (isMac)
            {
                version = "Mac OS";
            }
            else
            {
                version = "Windows";
            }

            return (version, bitness);
        }

        private static bool ContainsIgnoreCase(string haystack, string needle)
            => needle != null && haystack?.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
