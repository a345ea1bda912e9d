/*
 * Builds the list of graphics adapters on a Windows machine by combining two sources: DXGI, read
 * through raw COM vtable calls, supplies hardware identifiers and memory sizes, and WMI's
 * Win32_VideoController supplies names, driver data and PnP identifiers. GetGraphic enumerates the
 * DXGI hardware adapters first. It pairs each one with at most one WMI entry, by PCI
 * vendor/device/subsystem IDs and then by normalized name. It then appends any WMI entries left
 * unpaired. Whenever DXGI cannot be used, whether in a 32-bit process, on a load or init failure,
 * with no adapters or on an unexpected error, the whole result comes from WMI alone with zero
 * memory sizes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{
    /// <summary>
    /// Stateless helper; every method is static and keeps no data between calls, so each GetGraphic
    /// call re-queries DXGI and WMI.
    /// </summary>
    public static class GraphicModuleHelper
    {
        #region Konstanten

        /// <summary>
        /// Divisor for turning byte counts into GiB, e.g. 8589934592 bytes / 1073741824 = 8.0.
        /// </summary>
        private const double BytesPerGiB = 1024.0 * 1024.0 * 1024.0;
        /// <summary>
        /// HRESULT that EnumAdapters1 returns once the index runs past the last adapter;
        /// GetDxgiAdapters uses it as the loop's normal end rather than as an error.
        /// </summary>
        private const int DxgiErrorNotFound = -2005270526; // 0x887A0002

        /// <summary>
        /// Bits of the Flags field in the adapter description; only the software bit is used to
        /// filter adapters.
        /// </summary>
        private const uint DxgiAdapterFlagRemote = 0x00000001;
        private const uint DxgiAdapterFlagSoftware = 0x00000002;

        /// <summary>
        /// PCI vendor IDs, compared both with the DXGI VendorId and with the values parsed from the
        /// VEN_ part of WMI PNPDeviceID strings.
        /// </summary>
        private const uint VendorIdNvidia = 0x10DE;
        private const uint VendorIdAmd = 0x1002;
        private const uint VendorIdIntel = 0x8086;

        /// <summary>
        /// Slot positions in the COM vtables, counted from the first slot, so inherited IUnknown
        /// and base-interface methods are included; a wrong index would call an unrelated native
        /// function.
        /// </summary>
        private const int EnumAdapters1VTableIndex = 12;
        private const int GetDesc1VTableIndex = 10;

        /// <summary>
        /// Only these properties are fetched, so any property read later through GetWmiString or
        /// GetWmiUInt32 must appear in this list.
        /// </summary>
        private const string WmiVideoControllerQuery =
            "SELECT Name, Description, PNPDeviceID, DriverVersion, DriverDate, " +
            "InstalledDisplayDrivers, AdapterCompatibility, Status, " +
            "ConfigManagerErrorCode FROM Win32_VideoController";

        /// <summary>
        /// Interface ID passed to CreateDXGIFactory1 to request the factory interface whose vtable
        /// matches EnumAdapters1VTableIndex.
        /// </summary>
        private static readonly Guid IidIdxgiFactory1 = new Guid("770AAE78-F26F-4DBA-A829-253C83D1B387");

        #endregion

        #region Native DXGI-Anbindung

        /// <summary>
        /// Missing dxgi.dll or a missing export surfaces only at the first call, as
        /// DllNotFoundException or EntryPointNotFoundException, which GetGraphic catches.
        /// </summary>
        [DllImport("dxgi.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int CreateDXGIFactory1(
            ref Guid riid,
            out IntPtr factory);

        #endregion

        #region Public Methods

        /// <summary>
        /// Entry point; it never throws, because every failure path logs and falls back to
        /// GetGraphicFromWmiOnly, which itself swallows errors and can return an empty list. DXGI
        /// adapters come first in result order, followed by unpaired WMI entries.
        /// </summary>
        public static List<GraphicModule> GetGraphic()
        {
            try
            {
                // In a 32-bit process the SIZE_T memory fields in the DXGI description are only 32
                // bits wide, so DXGI is skipped entirely instead of reporting sizes that may be
                // cut off.
                if (!Environment.Is64BitProcess)
                {
                    GlobalData.logger.LogWarning(
                        "GraphicModuleHelper läuft als 32-Bit-Prozess. GPU-Speichergrößen oberhalb von 4 GiB können dadurch nicht zuverlässig verarbeitet werden.");

                    return GetGraphicFromWmiOnly();
                }

                List<DxgiAdapterInformation> dxgiAdapters;

                // Only load and COM failures are caught here; any other exception from enumeration
                // reaches the outer catch, which also falls back to WMI.
                try
                {
                    dxgiAdapters = GetDxgiAdapters();
                }
                catch (DllNotFoundException exception)
                {
                    GlobalData.logger.LogWarning(
                        "DXGI ist nicht verfügbar. Es wird ausschließlich WMI verwendet. " + exception);

                    return GetGraphicFromWmiOnly();
                }
                catch (EntryPointNotFoundException exception)
                {
                    GlobalData.logger.LogWarning(
                        "CreateDXGIFactory1 ist nicht verfügbar. Es wird ausschließlich WMI verwendet. " + exception);

                    return GetGraphicFromWmiOnly();
                }
                catch (COMException exception)
                {
                    GlobalData.logger.LogWarning(
                        "DXGI konnte nicht initialisiert werden. Es wird ausschließlich WMI verwendet. " + exception);

                    return GetGraphicFromWmiOnly();
                }

                // With no hardware adapters (software adapters are already filtered out) nothing
                // could be paired, so WMI alone is used.
                if (dxgiAdapters.Count == 0)
                {
                    GlobalData.logger.LogWarning(
                        "DXGI hat keine Grafikadapter geliefert. Es wird ausschließlich WMI verwendet.");

                    return GetGraphicFromWmiOnly();
                }

                // GetWmiAdapters returns an empty list instead of throwing, in which case every
                // module is built from DXGI data only.
                List<WmiAdapterInformation> wmiAdapters = GetWmiAdapters();
                List<GraphicModule> result = new List<GraphicModule>();
                // WmiAdapterInformation does not override equality, so the set tracks object
                // identity; two WMI entries with identical data stay distinct and can pair with
                // two identical DXGI adapters.
                HashSet<WmiAdapterInformation> matchedWmiAdapters = new HashSet<WmiAdapterInformation>();

                foreach (DxgiAdapterInformation dxgiAdapter in dxgiAdapters)
                {
                    try
                    {
                        WmiAdapterInformation wmiAdapter = FindMatchingWmiAdapter(
                            dxgiAdapter,
                            wmiAdapters,
                            matchedWmiAdapters);

                        // Recording the pairing before the next iteration keeps one WMI entry from
                        // being claimed by two DXGI adapters.
                        if (wmiAdapter != null)
                            matchedWmiAdapters.Add(wmiAdapter);

                        // wmiAdapter may be null here; CreateGraphicModule then fills the
                        // WMI-derived fields with empty values.
                        GraphicModule graphicModule = CreateGraphicModule(dxgiAdapter, wmiAdapter);

                        ExpandVendorInformation(
                            graphicModule,
                            dxgiAdapter);

                        result.Add(graphicModule);
                    }
                    catch (Exception exception)
                    {
                        // A failing adapter is logged and left out, and the loop goes on with the
                        // rest; its paired WMI entry stays marked, so AddUnmatchedWmiAdapters does
                        // not add it either.
                        GlobalData.logger.LogError(
                            "GraphicModuleHelper.GetGraphic: Adapter '" +
                            dxgiAdapter.Description +
                            "' konnte nicht verarbeitet werden. " + exception);
                    }
                }

                // Must run after the loop, because only then does the set hold every paired entry;
                // the remaining WMI entries, for example adapters DXGI did not list, are added
                // with zero memory.
                AddUnmatchedWmiAdapters(
                    result,
                    wmiAdapters,
                    matchedWmiAdapters);

                return result;
            }
            catch (Exception exception)
            {
                GlobalData.logger.LogError(
                    "GraphicModuleHelper.GetGraphic: Unerwarteter Fehler. " + exception);

                // Anything built so far is discarded, and the result is rebuilt from WMI alone.
                return GetGraphicFromWmiOnly();
            }
        }

        #endregion

        #region DXGI

        /// <summary>
        /// Merges one DXGI adapter with its optional WMI partner: names prefer WMI Description,
        /// then WMI Name, then the DXGI description, while memory sizes come only from DXGI.
        /// Without a partner the strings are empty and DriverLastUpdateTime is default(DateTime).
        /// </summary>
        private static GraphicModule CreateGraphicModule(
            DxgiAdapterInformation dxgiAdapter,
            WmiAdapterInformation wmiAdapter)
        {
            GraphicModule result = new GraphicModule
            {
                Name = FirstNotEmpty(
                    wmiAdapter?.Description,
                    wmiAdapter?.Name,
                    dxgiAdapter.Description),

                DeviceId = wmiAdapter?.PnpDeviceId ?? string.Empty,
                DriverVersion = wmiAdapter?.DriverVersion ?? string.Empty,
                InstalledDrivers = wmiAdapter?.InstalledDisplayDrivers ?? string.Empty,
                DriverLastUpdateTime = wmiAdapter?.DriverDate ?? default,
                AdapterRam = ConvertBytesToGiB(dxgiAdapter.DedicatedVideoMemoryBytes),
                SharedRam = ConvertBytesToGiB(dxgiAdapter.SharedSystemMemoryBytes)
            };

            return result;
        }

        /// <summary>
        /// Rounds to two decimals, midpoint away from zero; e.g. 1000000000 bytes / 1073741824 =
        /// 0.9313..., giving 0.93. Zero returns 0 at once.
        /// </summary>
        private static double ConvertBytesToGiB(ulong bytes)
        {
            if (bytes == 0)
                return 0;

            return Math.Round(bytes / BytesPerGiB, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Creates the DXGI factory, then walks adapter indices from 0 upward until EnumAdapters1
        /// reports not-found, reading each adapter's description. Every COM pointer obtained is
        /// released in a finally block, including on continue, break and exceptions. Failing
        /// HRESULTs become COMException, which GetGraphic treats as a reason to use WMI only.
        /// </summary>
        private static List<DxgiAdapterInformation> GetDxgiAdapters()
        {
            List<DxgiAdapterInformation> result = new List<DxgiAdapterInformation>();
            IntPtr factoryPointer = IntPtr.Zero;

            try
            {
                // A static readonly field cannot be passed by ref, so the GUID is copied into a
                // local first.
                Guid iidFactory1 = IidIdxgiFactory1;

                int hr = CreateDXGIFactory1(
                    ref iidFactory1,
                    out factoryPointer);

                ThrowIfFailed(
                    hr,
                    nameof(CreateDXGIFactory1));

                // A success HRESULT with a null pointer would otherwise fail later in GetComMethod
                // with a less clear message.
                if (factoryPointer == IntPtr.Zero)
                {
                    throw new InvalidOperationException(
                        "CreateDXGIFactory1 hat keinen gültigen Factory-Pointer geliefert.");
                }

                EnumAdapters1Delegate enumAdapters = GetComMethod<EnumAdapters1Delegate>(
                    factoryPointer,
                    EnumAdapters1VTableIndex);

                // No upper bound; the loop ends only on DxgiErrorNotFound or when an exception
                // propagates.
                for (uint adapterIndex = 0; ; adapterIndex++)
                {
                    IntPtr adapterPointer = IntPtr.Zero;

                    try
                    {
                        hr = enumAdapters(
                            factoryPointer,
                            adapterIndex,
                            out adapterPointer);

                        // The not-found check must come before ThrowIfFailed, because that
                        // negative HRESULT would otherwise be thrown as an error.
                        if (hr == DxgiErrorNotFound)
                            break;

                        ThrowIfFailed(
                            hr,
                            "IDXGIFactory1.EnumAdapters1");

                        // A successful call without a pointer skips this index but keeps
                        // enumerating.
                        if (adapterPointer == IntPtr.Zero)
                            continue;

                        DxgiAdapterInformation adapterInformation = ReadDxgiAdapter(
                            adapterPointer,
                            adapterIndex);

                        // Software adapters, those with flag bit 0x2, are dropped; they are not
                        // physical GPUs and would otherwise claim a WMI entry by name.
                        if (adapterInformation.IsSoftwareAdapter)
                            continue;

                        result.Add(adapterInformation);
                    }
                    finally
                    {
                        // Runs on every path through the iteration, so each adapter reference from
                        // EnumAdapters1 is released exactly once; ReleaseComPointer ignores a null
                        // pointer.
                        ReleaseComPointer(ref adapterPointer);
                    }
                }
            }
            finally
            {
                // Released only after the loop, because every EnumAdapters1 call uses the factory
                // pointer.
                ReleaseComPointer(ref factoryPointer);
            }

            return result;
        }

        /// <summary>
        /// Calls GetDesc1 on the adapter and copies the marshalled description into a managed
        /// object, so nothing refers to native memory after the adapter pointer is released. The
        /// description text comes from a fixed 128-character buffer, so trailing NULs and spaces
        /// are removed.
        /// </summary>
        private static DxgiAdapterInformation ReadDxgiAdapter(IntPtr adapterPointer, uint adapterIndex)
        {
            GetDesc1Delegate getDescription = GetComMethod<GetDesc1Delegate>(
                adapterPointer,
                GetDesc1VTableIndex);

            int hr = getDescription(
                adapterPointer,
                out DxgiAdapterDescription1 description);

            ThrowIfFailed(
                hr,
                "IDXGIAdapter1.GetDesc1");

            DxgiAdapterInformation result = new DxgiAdapterInformation
            {
                AdapterIndex = adapterIndex,

                Description = description.Description != null
                    ? description.Description.TrimEnd('\0').Trim()
                    : string.Empty,

                VendorId = description.VendorId,
                DeviceId = description.DeviceId,
                SubSystemId = description.SubSysId,
                Revision = description.Revision,

                // SIZE_T ist nativ 64-Bit groß. Diese Werte dürfen nicht auf uint reduziert werden.
                DedicatedVideoMemoryBytes = description.DedicatedVideoMemory.ToUInt64(),
                DedicatedSystemMemoryBytes = description.DedicatedSystemMemory.ToUInt64(),
                SharedSystemMemoryBytes = description.SharedSystemMemory.ToUInt64(),

                AdapterLuidLowPart = description.AdapterLuid.LowPart,
                AdapterLuidHighPart = description.AdapterLuid.HighPart,

                Flags = description.Flags
            };

            return result;
        }

        #endregion

        #region COM-Hilfsmethoden

        /// <summary>
        /// Turns vtable slot vtableIndex of a COM object into a callable delegate. The object's
        /// first pointer-sized field points to its vtable, and slot n lies n * IntPtr.Size bytes
        /// in; e.g. index 12 in a 64-bit process is offset 96. The delegate signature must take the
        /// object pointer as an explicit first argument, since nothing passes it implicitly.
        /// </summary>
        private static TDelegate GetComMethod<TDelegate>(IntPtr comPointer, int vtableIndex)
            where TDelegate : Delegate
        {
            if (comPointer == IntPtr.Zero)
                throw new ArgumentNullException(nameof(comPointer));

            IntPtr vtablePointer = Marshal.ReadIntPtr(comPointer);

            if (vtablePointer == IntPtr.Zero)
            {
                throw new InvalidOperationException(
                    "Der COM-VTable-Pointer ist ungültig.");
            }

            IntPtr methodPointer = Marshal.ReadIntPtr(
                vtablePointer,
                vtableIndex * IntPtr.Size);

            if (methodPointer == IntPtr.Zero)
            {
                throw new InvalidOperationException(
                    "Die COM-Methode am VTable-Index " +
                    vtableIndex +
                    " ist ungültig.");
            }

            return Marshal.GetDelegateForFunctionPointer<TDelegate>(methodPointer);
        }

        /// <summary>
        /// Calls IUnknown Release once and zeroes the caller's variable through ref, so a second
        /// call on the same variable does nothing. Errors are logged, not thrown, so a failing
        /// release inside a finally block cannot replace an exception already in flight.
        /// </summary>
        private static void ReleaseComPointer(ref IntPtr comPointer)
        {
            if (comPointer == IntPtr.Zero)
                return;

            try
            {
                Marshal.Release(comPointer);
            }
            catch (Exception exception)
            {
                GlobalData.logger.LogError(
                    "GraphicModuleHelper.ReleaseComPointer: " + exception);
            }
            finally
            {
                comPointer = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Any non-negative HRESULT counts as success, including non-zero success codes. Negative
        /// values throw a COMException that carries the code and an 8-digit hex form; e.g.
        /// DxgiErrorNotFound (-2005270526) prints as 887A0002.
        /// </summary>
        private static void ThrowIfFailed(int hResult, string operation)
        {
            if (hResult >= 0)
                return;

            throw new COMException(
                operation +
                " ist fehlgeschlagen. HRESULT: 0x" +
                hResult.ToString("X8", CultureInfo.InvariantCulture),
                hResult);
        }

        #endregion

        #region WMI

        /// <summary>
        /// Runs the Win32_VideoController query and maps each row, parsing vendor, device and
        /// subsystem IDs out of PNPDeviceID. It never throws: a row that fails is logged and
        /// skipped, and a failing query or enumeration returns whatever rows were collected until
        /// then, possibly none.
        /// </summary>
        private static List<WmiAdapterInformation> GetWmiAdapters()
        {
            List<WmiAdapterInformation> result = new List<WmiAdapterInformation>();

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(WmiVideoControllerQuery))
                using (ManagementObjectCollection items = searcher.Get())
                {
                    foreach (ManagementObject item in items)
                    {
                        // Disposes each row object as soon as it has been read, since the
                        // collection hands out a new object for each one.
                        using (item)
                        {
                            try
                            {
                                string pnpDeviceId = GetWmiString(item, "PNPDeviceID");

                                WmiAdapterInformation adapter = new WmiAdapterInformation
                                {
                                    Name = GetWmiString(item, "Name"),
                                    Description = GetWmiString(item, "Description"),
                                    PnpDeviceId = pnpDeviceId,
                                    DriverVersion = GetWmiString(item, "DriverVersion"),
                                    DriverDate = GetWmiDateTime(item, "DriverDate"),
                                    InstalledDisplayDrivers = GetWmiString(item, "InstalledDisplayDrivers"),
                                    AdapterCompatibility = GetWmiString(item, "AdapterCompatibility"),
                                    Status = GetWmiString(item, "Status"),
                                    ConfigManagerErrorCode = GetWmiUInt32(item, "ConfigManagerErrorCode"),
                                    VendorId = ParsePciIdentifier(pnpDeviceId, "VEN_"),
                                    DeviceId = ParsePciIdentifier(pnpDeviceId, "DEV_"),
                                    SubSystemId = ParsePciIdentifier(pnpDeviceId, "SUBSYS_")
                                };

                                result.Add(adapter);
                            }
                            catch (Exception exception)
                            {
                                GlobalData.logger.LogError(
                                    "GraphicModuleHelper.GetWmiAdapters: WMI-Adapter konnte nicht verarbeitet werden. " + exception);
                            }
                        }
                    }
                }
            }
            catch (ManagementException exception)
            {
                // The specific catches only pick the log message; all three paths fall through to
                // return the partial list.
                GlobalData.logger.LogError(
                    "GraphicModuleHelper.GetWmiAdapters: WMI-Fehler. " + exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                GlobalData.logger.LogError(
                    "GraphicModuleHelper.GetWmiAdapters: Kein Zugriff auf WMI. " + exception);
            }
            catch (Exception exception)
            {
                GlobalData.logger.LogError(
                    "GraphicModuleHelper.GetWmiAdapters: " + exception);
            }

            return result;
        }

        /// <summary>
        /// Fallback result: one module per WMI row, with memory sizes fixed at 0 because WMI is not
        /// used as a memory source. Per-row failures are skipped, and any other failure yields the
        /// rows built so far.
        /// </summary>
        private static List<GraphicModule> GetGraphicFromWmiOnly()
        {
            List<GraphicModule> result = new List<GraphicModule>();

            try
            {
                List<WmiAdapterInformation> wmiAdapters = GetWmiAdapters();

                foreach (WmiAdapterInformation wmiAdapter in wmiAdapters)
                {
                    try
                    {
                        GraphicModule graphicModule = new GraphicModule
                        {
                            Name = FirstNotEmpty(
                                wmiAdapter.Description,
                                wmiAdapter.Name),

                            DeviceId = wmiAdapter.PnpDeviceId,
                            DriverVersion = wmiAdapter.DriverVersion,
                            InstalledDrivers = wmiAdapter.InstalledDisplayDrivers,
                            DriverLastUpdateTime = wmiAdapter.DriverDate,
                            AdapterRam = 0,
                            SharedRam = 0
                        };

                        ExpandVendorInformationFromWmi(graphicModule, wmiAdapter);

                        result.Add(graphicModule);
                    }
                    catch (Exception exception)
                    {
                        GlobalData.logger.LogError(
                            "GraphicModuleHelper.GetGraphicFromWmiOnly: Adapter konnte nicht verarbeitet werden. " + exception);
                    }
                }
            }
            catch (Exception exception)
            {
                GlobalData.logger.LogError(
                    "GraphicModuleHelper.GetGraphicFromWmiOnly: " + exception);
            }

            return result;
        }

        /// <summary>
        /// Picks the WMI partner for one DXGI adapter, considering only entries not yet in
        /// alreadyMatched. A single vendor+device match wins outright. With several matches, a
        /// matching subsystem ID comes first, then a similar name, then the first candidate. With
        /// no ID match at all, it falls back to name similarity over every unclaimed entry,
        /// including ones whose IDs could not be parsed, and returns null if nothing fits.
        /// </summary>
        private static WmiAdapterInformation FindMatchingWmiAdapter(
            DxgiAdapterInformation dxgiAdapter,
            IReadOnlyCollection<WmiAdapterInformation> wmiAdapters,
            ISet<WmiAdapterInformation> alreadyMatched)
        {
            // Entries missing a vendor or device ID cannot match here; they can only be reached by
            // the name fallback at the end.
            List<WmiAdapterInformation> matchesByVendorAndDevice = wmiAdapters
                .Where(item => !alreadyMatched.Contains(item))
                .Where(item => item.VendorId.HasValue && item.DeviceId.HasValue)
                .Where(item =>
                    item.VendorId.Value == dxgiAdapter.VendorId &&
                    item.DeviceId.Value == dxgiAdapter.DeviceId)
                .ToList();

            if (matchesByVendorAndDevice.Count == 1)
                return matchesByVendorAndDevice[0];

            // Example: two identical cards give two WMI rows with equal IDs. The first DXGI
            // adapter takes the first row, which is then excluded, so the second adapter gets the
            // second row.
            if (matchesByVendorAndDevice.Count > 1)
            {
                WmiAdapterInformation subSystemMatch = matchesByVendorAndDevice.FirstOrDefault(item =>
                    item.SubSystemId.HasValue &&
                    item.SubSystemId.Value == dxgiAdapter.SubSystemId);

                if (subSystemMatch != null)
                    return subSystemMatch;

                WmiAdapterInformation nameMatch = matchesByVendorAndDevice.FirstOrDefault(item =>
                    NamesAreSimilar(
                        dxgiAdapter.Description,
                        item.Description,
                        item.Name));

                if (nameMatch != null)
                    return nameMatch;

                // If neither subsystem nor name tells the candidates apart, list order decides,
                // which still pairs identical cards one-to-one.
                return matchesByVendorAndDevice[0];
            }

            return wmiAdapters.FirstOrDefault(item =>
                !alreadyMatched.Contains(item) &&
                NamesAreSimilar(
                    dxgiAdapter.Description,
                    item.Description,
                    item.Name));
        }

        /// <summary>
        /// Adds a WMI-only module for every entry nobody claimed, built the same way as in
        /// GetGraphicFromWmiOnly; a failure on one entry is logged and the rest still go through.
        /// </summary>
        private static void AddUnmatchedWmiAdapters(
            ICollection<GraphicModule> result,
            IEnumerable<WmiAdapterInformation> wmiAdapters,
            ISet<WmiAdapterInformation> matchedWmiAdapters)
        {
            foreach (WmiAdapterInformation wmiAdapter in wmiAdapters)
            {
                if (matchedWmiAdapters.Contains(wmiAdapter))
                    continue;

                try
                {
                    GraphicModule graphicModule = new GraphicModule
                    {
                        Name = FirstNotEmpty(
                            wmiAdapter.Description,
                            wmiAdapter.Name),

                        DeviceId = wmiAdapter.PnpDeviceId,
                        DriverVersion = wmiAdapter.DriverVersion,
                        InstalledDrivers = wmiAdapter.InstalledDisplayDrivers,
                        DriverLastUpdateTime = wmiAdapter.DriverDate,
                        AdapterRam = 0,
                        SharedRam = 0
                    };

                    ExpandVendorInformationFromWmi(
                        graphicModule,
                        wmiAdapter);

                    result.Add(graphicModule);
                }
                catch (Exception exception)
                {
                    GlobalData.logger.LogError(
                        "GraphicModuleHelper.AddUnmatchedWmiAdapters: " + exception);
                }
            }
        }

        /// <summary>
        /// Reads a property as trimmed text; a missing property, a null value or a
        /// ManagementException all give an empty string, never null.
        /// </summary>
        private static string GetWmiString(ManagementBaseObject item, string propertyName)
        {
            try
            {
                PropertyData property = item.Properties[propertyName];

                if (property == null || property.Value == null)
                    return string.Empty;

                return property.Value.ToString().Trim();
            }
            catch (ManagementException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null, never a wrong number, when the property is absent or null or cannot be
        /// converted to a 32-bit unsigned value.
        /// </summary>
        private static uint? GetWmiUInt32(ManagementBaseObject item, string propertyName)
        {
            try
            {
                PropertyData property = item.Properties[propertyName];

                if (property == null || property.Value == null)
                    return null;

                return Convert.ToUInt32(property.Value, CultureInfo.InvariantCulture);
            }
            catch (ManagementException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (InvalidCastException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// WMI gives dates as DMTF datetime strings; empty or unparseable values give
        /// default(DateTime), which callers get unchanged as DriverLastUpdateTime.
        /// </summary>
        private static DateTime GetWmiDateTime(ManagementBaseObject item, string propertyName)
        {
            string dateValue = GetWmiString(item, propertyName);

            if (string.IsNullOrWhiteSpace(dateValue))
                return default;

            try
            {
                return ManagementDateTimeConverter.ToDateTime(dateValue);
            }
            catch (ArgumentException)
            {
                return default;
            }
            catch (FormatException)
            {
                return default;
            }
        }

        /// <summary>
        /// Finds identifier in the PnP ID and reads the 4 to 8 hex digits after it. E.g. in
        /// PCI\VEN_10DE&amp;DEV_2504 the prefix VEN_ yields 0x10DE and DEV_ yields 0x2504, because
        /// the '&amp;' ends each hex run. Returns null if the prefix or digits are missing.
        /// </summary>
        private static uint? ParsePciIdentifier(string pnpDeviceId, string identifier)
        {
            if (string.IsNullOrWhiteSpace(pnpDeviceId))
                return null;

            // The prefix is escaped so it is matched literally, and the match is case-sensitive,
            // so lowercase prefixes are not found.
            Match match = Regex.Match(
                pnpDeviceId,
                Regex.Escape(identifier) + @"([0-9A-Fa-f]{4,8})",
                RegexOptions.CultureInvariant);

            if (!match.Success)
                return null;

            if (!uint.TryParse(
                    match.Groups[1].Value,
                    NumberStyles.HexNumber,
                    CultureInfo.InvariantCulture,
                    out uint parsedValue))
            {
                return null;
            }

            return parsedValue;
        }

        #endregion

        #region Herstellerabhängige Erweiterungen

        /// <summary>
        /// Dispatch on the numeric DXGI vendor ID; an unknown vendor leaves the module as built.
        /// </summary>
        private static void ExpandVendorInformation(GraphicModule module, DxgiAdapterInformation adapter)
        {
            switch (adapter.VendorId)
            {
                case VendorIdNvidia:
                    ExpandAsNvidia(module);
                    break;

                case VendorIdAmd:
                    ExpandAsAmd(module);
                    break;

                case VendorIdIntel:
                    ExpandAsIntel(module);
                    break;
            }
        }

        /// <summary>
        /// WMI entries may lack a parsed vendor ID, so name text is checked as well. Tests run in
        /// order and the first hit returns, so an entry that matches NVIDIA is never also handled
        /// as AMD or Intel.
        /// </summary>
        private static void ExpandVendorInformationFromWmi(GraphicModule module, WmiAdapterInformation adapter)
        {
            if (adapter.VendorId == VendorIdNvidia ||
                ContainsIgnoreCase(adapter.Name, "NVIDIA") ||
                ContainsIgnoreCase(adapter.AdapterCompatibility, "NVIDIA"))
            {
                ExpandAsNvidia(module);
                return;
            }

            // Only Name is searched for the AMD terms; AdapterCompatibility is checked for NVIDIA
            // alone.
            if (adapter.VendorId == VendorIdAmd ||
                ContainsIgnoreCase(adapter.Name, "AMD") ||
                ContainsIgnoreCase(adapter.Name, "ATI") ||
                ContainsIgnoreCase(adapter.Name, "Radeon"))
            {
                ExpandAsAmd(module);
                return;
            }

            if (adapter.VendorId == VendorIdIntel ||
                ContainsIgnoreCase(adapter.Name, "Intel"))
            {
                ExpandAsIntel(module);
            }
        }

        private static void ExpandAsNvidia(GraphicModule graphicModule)
        {
        }

        private static void ExpandAsAmd(GraphicModule graphicModule)
        {
        }

        private static void ExpandAsIntel(GraphicModule graphicModule)
        {
        }

        #endregion

        #region Hilfsmethoden

        /// <summary>
        /// True if the normalized DXGI name equals any normalized other name, or either one
        /// contains the other, ignoring case. E.g. AMD Radeon RX 6800 normalizes to RadeonRX6800,
        /// which is contained in RadeonRX6800XT, so the two count as similar. Blank other names are
        /// skipped.
        /// </summary>
        private static bool NamesAreSimilar(string dxgiName, params string[] otherNames)
        {
            string normalizedDxgiName = NormalizeAdapterName(dxgiName);

            // An empty normalized DXGI name would be a substring of every name, so it is rejected
            // outright.
            if (string.IsNullOrWhiteSpace(normalizedDxgiName))
                return false;

            foreach (string otherName in otherNames)
            {
                string normalizedOtherName = NormalizeAdapterName(otherName);

                if (string.IsNullOrWhiteSpace(normalizedOtherName))
                    continue;

                if (string.Equals(
                        normalizedDxgiName,
                        normalizedOtherName,
                        StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                if (normalizedDxgiName.IndexOf(
                        normalizedOtherName,
                        StringComparison.OrdinalIgnoreCase) >= 0 ||
                    normalizedOtherName.IndexOf(
                        normalizedDxgiName,
                        StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Strips vendor words and fixed phrases, then every character that is not a letter or a
        /// digit. E.g. Intel(R) UHD Graphics 630 becomes UHDGraphics630. Each removal matches
        /// anywhere, also inside longer words, and the order of the calls changes the result.
        /// </summary>
        private static string NormalizeAdapterName(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            string result = value;

            result = ReplaceIgnoreCase(result, "NVIDIA", string.Empty);
            result = ReplaceIgnoreCase(result, "AMD", string.Empty);
            result = ReplaceIgnoreCase(result, "ATI", string.Empty);
            result = ReplaceIgnoreCase(result, "Intel(R)", string.Empty);
            result = ReplaceIgnoreCase(result, "Graphics Adapter", string.Empty);
            result = ReplaceIgnoreCase(result, "Microsoft Corporation", string.Empty);

            result = Regex.Replace(
                result,
                @"[^\p{L}\p{N}]+",
                string.Empty,
                RegexOptions.CultureInvariant);

            return result.Trim();
        }

        /// <summary>
        /// Escaping makes oldValue literal, so the parentheses in Intel(R) are not treated as a
        /// regex group. A null or empty source is returned unchanged.
        /// </summary>
        private static string ReplaceIgnoreCase(string source, string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(oldValue))
                return source;

            return Regex.Replace(
                source,
                Regex.Escape(oldValue),
                newValue,
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Blank source or search text is treated as no match rather than as a match.
        /// </summary>
        private static bool ContainsIgnoreCase(string source, string value)
        {
            if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(value))
                return false;

            return source.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Returns the first argument that is not null or whitespace, trimmed, or an empty string
        /// if there is none; argument order sets the name preference in CreateGraphicModule.
        /// </summary>
        private static string FirstNotEmpty(params string[] values)
        {
            foreach (string value in values)
            {
                if (!string.IsNullOrWhiteSpace(value))
                    return value.Trim();
            }

            return string.Empty;
        }

        #endregion

        #region Hilfsklassen

        /// <summary>
        /// Managed copy of one DXGI adapter description with memory sizes widened to ulong;
        /// Description starts empty so name matching never sees null.
        /// </summary>
        private sealed class DxgiAdapterInformation
        {
            #region Public Properties

            public uint AdapterIndex { get; set; }

            public string Description { get; set; }

            public uint VendorId { get; set; }

            public uint DeviceId { get; set; }

            public uint SubSystemId { get; set; }

            public uint Revision { get; set; }

            public ulong DedicatedVideoMemoryBytes { get; set; }

            public ulong DedicatedSystemMemoryBytes { get; set; }

            public ulong SharedSystemMemoryBytes { get; set; }

            public uint AdapterLuidLowPart { get; set; }

            public int AdapterLuidHighPart { get; set; }

            public uint Flags { get; set; }

            /// <summary>
            /// Bit 0x2 of Flags; GetDxgiAdapters drops adapters where it is set.
            /// </summary>
            public bool IsSoftwareAdapter =>
                (Flags & DxgiAdapterFlagSoftware) != 0;

            public bool IsRemoteAdapter =>
                (Flags & DxgiAdapterFlagRemote) != 0;

            #endregion

            #region Public Constructors

            public DxgiAdapterInformation()
            {
                Description = string.Empty;
            }

            #endregion
        }

        /// <summary>
        /// One Win32_VideoController row. Strings start empty so matching and FirstNotEmpty never
        /// meet null, and the IDs are null when PNPDeviceID lacked them or could not be parsed.
        /// Instances are compared by reference in the matching set.
        /// </summary>
        private sealed class WmiAdapterInformation
        {
            #region Public Properties

            public string Name { get; set; }

            public string Description { get; set; }

            public string PnpDeviceId { get; set; }

            public string DriverVersion { get; set; }

            public DateTime DriverDate { get; set; }

            public string InstalledDisplayDrivers { get; set; }

            public string AdapterCompatibility { get; set; }

            public string Status { get; set; }

            public uint? ConfigManagerErrorCode { get; set; }

            public uint? VendorId { get; set; }

            public uint? DeviceId { get; set; }

            public uint? SubSystemId { get; set; }

            #endregion

            #region Public Constructors

            public WmiAdapterInformation()
            {
                Name = string.Empty;
                Description = string.Empty;
                PnpDeviceId = string.Empty;
                DriverVersion = string.Empty;
                InstalledDisplayDrivers = string.Empty;
                AdapterCompatibility = string.Empty;
                Status = string.Empty;
            }

            #endregion
        }

        /// <summary>
        /// Must match the native DXGI_ADAPTER_DESC1 layout field for field, sequential with UTF-16
        /// text; reordering or resizing any field shifts everything after it in the marshalled
        /// data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DxgiAdapterDescription1
        {
            #region Fields

            /// <summary>
            /// Inline buffer of 128 UTF-16 characters, marshalled into a managed string.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string Description;

            public uint VendorId;
            public uint DeviceId;
            public uint SubSysId;
            public uint Revision;

            // SIZE_T nativ: auf x64 64-Bit, auf x86 32-Bit.
            public UIntPtr DedicatedVideoMemory;
            public UIntPtr DedicatedSystemMemory;
            public UIntPtr SharedSystemMemory;

            /// <summary>
            /// Nested by value, so its 8 bytes sit inline between SharedSystemMemory and Flags.
            /// </summary>
            public Luid AdapterLuid;
            public uint Flags;

            #endregion
        }

        /// <summary>
        /// Signature of vtable slot EnumAdapters1VTableIndex: the factory pointer comes first, and
        /// the return value is an HRESULT, checked by the caller.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int EnumAdapters1Delegate(
            IntPtr factory,
            uint adapterIndex,
            out IntPtr adapter);

        /// <summary>
        /// Signature of vtable slot GetDesc1VTableIndex; the marshaller fills the struct from
        /// native memory, converting the inline description text.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetDesc1Delegate(
            IntPtr adapter,
            out DxgiAdapterDescription1 description);

        /// <summary>
        /// 64-bit locally unique adapter ID split into an unsigned low and a signed high half,
        /// matching the native LUID layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Luid
        {
            #region Fields

            public uint LowPart;
            public int HighPart;

            #endregion
        }

        #endregion
    }
}
