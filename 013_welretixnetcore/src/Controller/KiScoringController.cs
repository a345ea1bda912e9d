/*
 * Runs an embedded PowerShell hardware check that rates how well a Windows machine suits AI
 * models, then adds the runtime's AVX instruction-set flags. The script probes the GPU, RAM, CPU,
 * free SSD space and AI accelerators through Plug and Play and CIM queries. It turns each into a
 * partial score, sums them, and returns a hashtable of integer scores plus a JSON report.
 * RunAiKiScoring hosts the script in an in-process PowerShell instance, copies the hashtable
 * values into AiKiScoringResultData, serializes that object with Newtonsoft and logs it through
 * GlobalData.logger. Any exception, including errors written by cmdlets, yields an empty JSON
 * string and false.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics.X86; // Für AVX-Support-Prüfen
using welreTix.netcore;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Holds the scoring script as a static string and the static entry point that runs it; no
    /// instance state is involved.
    /// </summary>
    public class KiScoringController
    {

        #region "Variablen"
        /// <summary>
        /// RunAiKiScoring depends on the script's final hashtable having the keys GpuScore,
        /// RamScore, CpuScore, DiskScore, NpuScore, EndScore and ReturnString. A replacement
        /// assigned through this setter must keep those keys, or the matching fields stay 0. Scores
        /// are cast to [int] at the end because int.TryParse rejects fractional text such as
        /// "56.5". Get-GpuScore walks the table sorted highest first and adds 0.25 per GB of VRAM
        /// above 8, capped at 3: an RTX 4070 with 12 GB gives 55 + 1 = 56. Unmatched names
        /// interpolate by VRAM/24, so 12 GB gives 20 + 0.5*40 = 40.
        /// </summary>
        public static string _kiScoringScript { get; set; } = @"
# KI-Tauglichkeitsindex - PowerShell Checker: jetzt mit NPU/TPU/AI-CPU-Erkennung!
# 
#  M.Muster 22.04.2025
# 
# ===============================
# Hardware-Sofortcheck für KI-Modelle
# ===============================

# Schnelle Vorprüfung
#$hw1 = Get-ComputerInfo | Select-Object CsName, WindowsVersion, CsProcessors, CsTotalPhysicalMemory
#$hw2 = Get-CimInstance -ClassName Win32_VideoController | Select-Object Name, DriverVersion, AdapterRAM

# 1. GPU Score-Tabelle
$gpuScoreTable = @{
    ""NVIDIA GeForce RTX 4090"" = 60
    ""NVIDIA GeForce RTX 4080"" = 58
    ""NVIDIA GeForce RTX 4070"" = 55
    ""NVIDIA GeForce RTX 4060"" = 50
    ""NVIDIA GeForce RTX 3060"" = 42
    ""NVIDIA GeForce GTX 1660"" = 35
    ""NVIDIA GeForce GTX 1050"" = 20
    ""AMD Radeon RX 7900"" = 58
    ""AMD Radeon RX 6800"" = 45
    ""AMD Radeon RX 6600"" = 36
    ""Intel Arc A770"" = 40
    ""Intel Arc A750"" = 35
}
$gpuScoreTableList = $gpuScoreTable.GetEnumerator() | Sort-Object Value -Descending

# GPU Detection + Score
$gpuDevices = Get-PnpDevice | Where-Object {
    $_.Status -eq 'OK' -and
    ($_.DeviceName -match 'NVIDIA|AMD|Intel|GeForce|Radeon|Arc')
}
$gpuScore = 0
$foundGpuModel = ""Nicht erkannt""
foreach ($gpu in $gpuDevices) {
    foreach ($model in $gpuScoreTable.Keys) {
        if ($gpu.DeviceName -like ""*$model*"") {
            $currentScore = $gpuScoreTable[$model]
            if ($currentScore -gt $gpuScore) {
                $gpuScore = $currentScore
                $foundGpuModel = $gpu.DeviceName
            }
        }
    }
}
# VRAM
$wmiGpu = Get-CimInstance -ClassName Win32_VideoController | Where-Object { $_.Name -like ""*$foundGpuModel*"" }
$vramGB = if ($wmiGpu.AdapterRAM) { [math]::Round($wmiGpu.AdapterRAM / 1GB, 0) } else { 0 }
function Get-GpuScore {
    param($modelName, $vramGB)
    foreach ($item in $gpuScoreTableList) {
        if ($modelName -like ""*$($item.Key)*"") {
            $score = $item.Value
            $score += [math]::Min( [math]::Max($vramGB-8,0)*0.25, 3 )
            return $score
        }
    }
    $minScore = ($gpuScoreTableList | Select-Object -Last 1).Value
    $maxScore = ($gpuScoreTableList | Select-Object -First 1).Value
    $score = $minScore + (($vramGB/24) * ($maxScore-$minScore))
    return $score
}
$gpuScore = Get-GpuScore $foundGpuModel $vramGB

# 2. RAM Score
$ramGB = [math]::Round((Get-CimInstance -ClassName Win32_ComputerSystem).TotalPhysicalMemory / 1GB, 0)
function Get-RamScore {
    param($ramGB)
    if ($ramGB -ge 64) { return 15 }
    elseif ($ramGB -ge 32) { return 12 + (($ramGB-32)/32)*3 }
    elseif ($ramGB -ge 16) { return 8 + (($ramGB-16)/16)*4 }
    elseif ($ramGB -ge 8)  { return 4 + (($ramGB-8)/8)*4 }
    elseif ($ramGB -gt 0)  { return ($ramGB/8)*4 }
    else { return 0 }
}
$ramScore = Get-RamScore $ramGB

# 3. CPU Score
$cpu = Get-CimInstance -ClassName Win32_Processor
$cpuName = $cpu.Name
$cpuCores = $cpu.NumberOfCores
$cpuThreads = $cpu.NumberOfLogicalProcessors
function Get-CpuScore {
    param($cpuName, $cpuCores, $cpuThreads)
    $base = 0
    if ($cpuName -match ""Core i9|Ryzen 9|Threadripper"") { $base = 15 }
    elseif ($cpuName -match ""Core i7|Ryzen 7"") { $base = 12 }
    elseif ($cpuName -match ""Core i5|Ryzen 5"") { $base = 8 }
    elseif ($cpuName -match ""Core i3|Ryzen 3"") { $base = 4 }
    $coresFraction   = [math]::Min(($cpuCores/24), 1) * 2
    $threadsFraction = [math]::Min(($cpuThreads/48), 1)
    $raw = $base + $coresFraction + $threadsFraction
    return [math]::Min($raw,15)
}
$cpuScore = Get-CpuScore $cpuName $cpuCores $cpuThreads

# 4. Disk Score
$freeDiskGB = 0
try {
    $ssdDisks = Get-PhysicalDisk | Where-Object { $_.MediaType -eq 'SSD' }
    foreach ($disk in $ssdDisks) {
        $diskFree = (Get-Partition -DiskNumber $disk.DeviceId -ErrorAction SilentlyContinue | Get-Volume -ErrorAction SilentlyContinue | Measure-Object -Property SizeRemaining -Sum).Sum
        if ($null -ne $diskFree -and $diskFree -ge 0) {
            $currentFree = [math]::Round($diskFree / 1GB, 0)
            if ($currentFree -ge 100) {
                $freeDiskGB = $currentFree
                break
            }
        }
    }
} catch {
    $freeDiskGB = 0
}
function Get-DiskScore {
    param($freeDiskGB)
    if    ($freeDiskGB -ge 500) { return 10 }
    elseif($freeDiskGB -ge 100) { return 4 + (($freeDiskGB-100)/400)*6 }
    else                        { return 0 }
}
$diskScore = Get-DiskScore $freeDiskGB

# 5. KI-Beschleuniger (NPU/TPU/AI-Erweiterung) Scoring
$npuScore = 0
$foundNpuModel = """"
$npuCandidates = Get-PnpDevice | Where-Object {
    $_.Status -eq 'OK' -and $_.DeviceName -match 'NPU|Neural|AI |TPU|Edge|Accelerator|Inferenc|ML(Machine Learning)'
}
if ($npuCandidates -and $npuCandidates.Count -gt 0) {
    $device = $npuCandidates[0]
    $foundNpuModel = $device.DeviceName
    if     ($foundNpuModel -match 'AI Boost|XDNA|Apple Neural|Neural Engine|TPU|NPU') { $npuScore = 10 }
    elseif ($foundNpuModel -match 'Edge|Inferenc|Accelerator|ML') { $npuScore = 6 }
    else                                                          { $npuScore = 4 }
} else {
    $cpuAiScore = 0
    if      ($cpuName -match ""AI Boost|XDNA|Neural|NPX|TPU|Inference|AI Accel"") { $cpuAiScore = 8; $foundNpuModel = $cpuName }
    elseif  ($cpuName -match ""Meteor Lake|Core Ultra|Vision Processing|Accelerator"") { $cpuAiScore = 6; $foundNpuModel = $cpuName }
    if ($cpuAiScore -gt 0) {
        $npuScore = $cpuAiScore
    }
}

# 6. Gesamtscore
$totalScore = $gpuScore + $ramScore + $cpuScore + $diskScore + $npuScore
$totalScoreRounded = [math]::Round($totalScore,2)

# 7. Bewertungstexte
if    ($gpuScore -ge 50) { $gpuText = ""sehr gute Grafikhardware"" }
elseif($gpuScore -ge 35) { $gpuText = ""gute Grafikhardware"" }
elseif($gpuScore -ge 20) { $gpuText = ""angemessene Grafikhardware"" }
else                     { $gpuText = ""unzureichende Grafikhardware"" }
if    ($ramScore -ge 12) { $ramText = ""ausreichend Arbeitsspeicher"" }
elseif($ramScore -ge 8)  { $ramText = ""angemessenen Arbeitsspeicher"" }
elseif($ramScore -ge 4)  { $ramText = ""eingeschränkten Arbeitsspeicher"" }
else                     { $ramText = ""unzureichenden Arbeitsspeicher"" }
if    ($cpuScore -ge 12) { $cpuText = ""ein leistungsstarker Prozessor"" }
elseif($cpuScore -ge 8)  { $cpuText = ""einen soliden Prozessor"" }
elseif($cpuScore -ge 4)  { $cpuText = ""einen grundlegenden Prozessor"" }
else                     { $cpuText = ""einen schwachen Prozessor"" }
if ($diskScore -ge 10) {
    $diskText = ""ausreichend freiem Plattenspeicher""
} elseif ($diskScore -ge 4) {
    $diskText = ""ausreichend freiem Plattenspeicher (mindestens 100 GB verfügbar)""
} else {
    $diskText = ""unzureichendem freien Plattenspeicher (mindestens 100 GB erforderlich)""
}
if    ($totalScore    -ge 90) { $gesamtText = ""Der PC verfügt über eine ausgezeichnete Hardware zur Ausführung komplexer KI-Modelle."" }
elseif($totalScore    -ge 75) { $gesamtText = ""Der PC verfügt über sehr gute Hardware für die meisten KI-Anwendungen."" }
elseif($totalScore    -ge 60) { $gesamtText = ""Der PC ist gut für grundlegende bis mittelschwere KI-Aufgaben geeignet."" }
elseif($totalScore    -ge 40) { $gesamtText = ""Der PC ist nur eingeschränkt für KI-Anwendungen geeignet."" }
else                          { $gesamtText = ""Der PC ist für ernsthafte KI-Nutzung nicht tauglich."" }
if ($npuScore -ge 8) { $npuText += "" | Hardware-KI-/NPU-/TPU-Beschleuniger erkannt."" }
elseif ($npuScore -ge 4) { $gesamtText += "" | Eingeschränkte KI-Beschleunigung verfügbar."" }

# --- JSON + Hashtable Return ---
$KIReport = @{
    ""GPU"" = @{ ""Name"" = $foundGpuModel; ""VRAM_GB"" = $vramGB; ""Score"" = [math]::Round($gpuScore,2); ""Text"" = $gpuText }
    ""CPU"" = @{ ""Name"" = $cpuName; ""Cores"" = $cpuCores; ""Threads"" = $cpuThreads; ""Score"" = [math]::Round($cpuScore,2); ""Text"" = $cpuText }
    ""RAM"" = @{ ""Amount_GB"" = $ramGB; ""Score"" = [math]::Round($ramScore,2); ""Text"" = $ramText }
    ""Disk"" = @{ ""Free_GB"" = $freeDiskGB; ""Score"" = [math]::Round($diskScore,2); ""Text"" = $diskText }
    ""Accelerator"" = @{ ""Name"" = $foundNpuModel; ""Score"" = [math]::Round($npuScore,2); ""Text"" = $npuText }
    ""TotalScore"" = $totalScoreRounded
    ""Assessment"" = $gesamtText
}

[hashtable]$Return = @{}
$global:Trace = $KIReport | ConvertTo-Json -Depth 2

$Return.GpuScore = [int]$gpuScore
$Return.RamScore = [int]$ramScore
$Return.CpuScore = [int]$cpuScore
$Return.DiskScore = [int]$diskScore
$Return.NpuScore = [int]$npuScore
$Return.EndScore = [int]$totalScoreRounded
$Return.ReturnString = [string]$global:Trace
Return $Return
";
        #endregion

        #region "KI Scoring"
        /// <summary>
        /// P/Invoke declaration of the Win32 function that returns a pseudo-handle for the calling
        /// process.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// P/Invoke declaration of the Win32 function that reports whether the processor supports
        /// the feature identified by the given numeric id.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool IsProcessorFeaturePresent(uint ProcessorFeature);

        /// <summary>
        /// Flat result that RunAiKiScoring fills and serializes with Newtonsoft. The property names
        /// become the JSON keys, so renaming one changes the JSON that callers receive.
        /// </summary>
        public class AiKiScoringResultData
        {
            /// <summary>
            /// The three AVX flags come from the .NET hardware-intrinsics checks in this process,
            /// not from the PowerShell script.
            /// </summary>
            public bool AvxSupported { get; set; }
            public bool Avx2Supported { get; set; }
            public bool Avx512Supported { get; set; }
            /// <summary>
            /// Each score property stays 0 when the script's hashtable lacks its key or holds a
            /// value whose text is not an integer.
            /// </summary>
            public int GPUScore { get; set; }
            public int RAMScore { get; set; }
            public int CPUScore { get; set; }
            public int DISCScore { get; set; }
            public int NPUScore { get; set; }
            /// <summary>
            /// Taken from EndScore: the total of the five fractional partial scores rounded to two
            /// decimals and then cast to int. Because each sub-score is cast on its own, this need
            /// not equal the sum of the other five properties.
            /// </summary>
            public int KIScore { get; set; }
        }

        /// <summary>
        /// Returns the serialized result together with a flag that is true when the CPU supports
        /// AVX, AVX2 or AVX-512. The hardware scores never influence that flag. The call blocks
        /// until the script finishes its device and disk queries.
        /// </summary>
        public static (string KiScoringDataJson, bool IsKiCompatible) RunAiKiScoring()
        {
            // Stays empty unless every step up to serialization succeeds, which is how callers can
            // recognise a failed run.
            string kiScoringJsonData = string.Empty;
            bool isKIScoreCompatible = false;

            try
            {
                // All score fields start at 0 and are overwritten only by values the script
                // actually returns.
                AiKiScoringResultData aiKiScoringResultData = new AiKiScoringResultData();

                // PowerShell.Create gives a fresh instance that the using block disposes, so
                // script variables, including $global:Trace, do not outlive the call.
                using (PowerShell ps = PowerShell.Create())
                {
                    // Only the script text is added; no parameters are passed, because the script
                    // gathers all its input from the local machine.
                    ps.AddScript(_kiScoringScript);
                    // Invoke runs the script synchronously and returns all pipeline output. The
                    // hashtable is expected to be the only object written, but every output object
                    // is inspected.
                    foreach (PSObject result in ps.Invoke())
                    {
                        // Output that is not a Hashtable is skipped. If several hashtables were
                        // written, values from later ones overwrite earlier ones key by key.
                        if (result.ImmediateBaseObject is Hashtable psHashtable)
                        {
                            // ToString on the script's boxed integer yields text such as "56",
                            // which TryParse accepts. A null value gives null text, and TryParse
                            // then returns false without throwing.
                            if (psHashtable.ContainsKey("GpuScore")
                                && int.TryParse(psHashtable["GpuScore"]?.ToString(), out int gpuIntScore))
                            {
                                aiKiScoringResultData.GPUScore = gpuIntScore;
                            }
                            // RAM score from the script's piecewise scale: 24 GB maps to 8 +
                            // (8/16)*4 = 10, and 64 GB or more maps to the cap of 15.
                            if (psHashtable.ContainsKey("RamScore")
                                && int.TryParse(psHashtable["RamScore"]?.ToString(), out int ramIntScore))
                            {
                                aiKiScoringResultData.RAMScore = ramIntScore;
                            }
                            // CPU score: a Core i7 with 8 cores and 16 threads gives 12 + (8/24)*2
                            // + 16/48 = 13, capped at 15.
                            if (psHashtable.ContainsKey("CpuScore")
                                && int.TryParse(psHashtable["CpuScore"]?.ToString(), out int cpuIntScore))
                            {
                                aiKiScoringResultData.CPUScore = cpuIntScore;
                            }
                            // Disk score uses the first SSD with at least 100 GB free across its
                            // volumes. 300 GB gives 4 + (200/400)*6 = 7; below 100 GB, or on any
                            // error, it is 0.
                            if (psHashtable.ContainsKey("DiskScore")
                                && int.TryParse(psHashtable["DiskScore"]?.ToString(), out int discIntScore))
                            {
                                aiKiScoringResultData.DISCScore = discIntScore;
                            }
                            // The accelerator score comes from the first matching Plug and Play
                            // device, or from keywords in the CPU name when no device matches.
                            if (psHashtable.ContainsKey("NpuScore")
                                && int.TryParse(psHashtable["NpuScore"]?.ToString(), out int NpuIntScore))
                            {
                                aiKiScoringResultData.NPUScore = NpuIntScore;
                            }
                            if (psHashtable.ContainsKey("EndScore")
                                && int.TryParse(psHashtable["EndScore"]?.ToString(), out int endIntScore))
                            {

                                // EndScore is the only total read; the individual fields are not
                                // re-summed here.
                                aiKiScoringResultData.KIScore = endIntScore;
                                
                            }
                            // The ReturnString JSON report, with device names, VRAM, core counts
                            // and German assessment texts, is only logged and never copied into
                            // the returned result.
                            if (psHashtable.ContainsKey("ReturnString"))
                            {

                                welreTix.netcore.GlobalData.logger.LogInformation("RunAiKiScoring: " + psHashtable["ReturnString"]?.ToString());
                            }
                        }
                    }
                    // A cmdlet that failed without stopping the script left its scores at 0, so
                    // such a run is a failure, not a result.
                    if (ps.Streams.Error.Count > 0)
                        throw new InvalidOperationException(string.Join(Environment.NewLine, ps.Streams.Error));
                    // Zusätzliche Prüfung: Unterstützung der Befehlssätze Avx, Avx2, Avx512
                    aiKiScoringResultData.AvxSupported = Avx.IsSupported; // AVX-Instruktionen unterstützt?
                    // Reads the AVX2 capability that the runtime detected for this process.
                    aiKiScoringResultData.Avx2Supported = Avx2.IsSupported; // AVX2-Instruktionen unterstützt?
                    // Avx512F reports the AVX-512 Foundation subset only.
                    aiKiScoringResultData.Avx512Supported = Avx512F.IsSupported; // AVX512-Instruktionen unterstützt?
                    // Serialization comes after the AVX flags are set, so the JSON includes them
                    // alongside the script scores.
                    kiScoringJsonData = JsonConvert.SerializeObject(aiKiScoringResultData);

                    // Logs exactly the JSON string that the method returns.
                    welreTix.netcore.GlobalData.logger.LogInformation("RunAiKiScoring: " + kiScoringJsonData);

                    // A machine with all scores at 0 is still reported as compatible if any AVX
                    // level is available.
                    if (aiKiScoringResultData.AvxSupported || 
                        aiKiScoringResultData.Avx2Supported || 
                        aiKiScoringResultData.Avx512Supported)
                    {
                        // Set only on the success path, so an exception anywhere above leaves it
                        // false.
                        isKIScoreCompatible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, including the InvalidOperationException
                // raised for error-stream entries. Callers therefore never see a throw from this
                // method.
                welreTix.netcore.GlobalData.logger.LogError("RunAiKiScoring " + ex);
            }

            // On failure the tuple is (empty string, false); on success it is the JSON and the
            // AVX-based flag.
            return (kiScoringJsonData, isKIScoreCompatible);
        }
    }
    #endregion
}
