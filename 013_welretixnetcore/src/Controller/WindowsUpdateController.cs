/*
 * Drives the Windows Update Agent COM API (WUApiLib) to search, download, install and uninstall
 * updates, either for requested selectors (KB numbers, update GUIDs, title fragments) or in bulk,
 * and keeps a local inventory of installed and pending updates. Every public *Task method goes
 * through RunAndReportAsync, which resets per-run state, runs one operation at a time behind a
 * static gate, refreshes the cached inventory and reports the result through IProgress and
 * WindowsUpdateEvent. Installs pass through SelectAndInstall, then CreateInstallationBatches and
 * DownloadAndInstallBatch. Feature targets may first install security prerequisites over several
 * rounds, with a JSON checkpoint that lets a run after a restart resume or verify the target.
 */
using welreTix.netcore.Data;
using Microsoft.Extensions.Logging;
using Microsoft.VisualBasic.Devices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using WUApiLib;

namespace welreTix.netcore.Controller
{
    public partial class WindowsUpdateController
    {
        /// <summary>
        /// Search criteria for every pending-update search used for installing: not installed, not
        /// hidden, any deployment action. GetUpdatesJsonString builds its inventory with its own
        /// criteria without IsHidden=0, so hidden pending updates appear in the inventory JSON but
        /// are never offered for installation by this class.
        /// </summary>
        private const string PendingCriteria = "IsInstalled=0 And IsHidden=0 And DeploymentAction=*";
        /// <summary>
        /// IsFeatureUpdate compares each category ID of an update with this value,
        /// case-insensitively. That result drives the SelectedFeatureOnly matching, the bulk
        /// feature exclusion, solo batching in CreateInstallationBatches and the exclusion of
        /// feature updates from the prerequisites.
        /// </summary>
        private const string UpgradesCategoryId = "3689BDC8-B205-4AF4-8D4A-A63924C5E9D5";
        /// <summary>
        /// IsEligibleSecurityPrerequisite accepts an update when any of its categories equals this
        /// ID or CriticalUpdatesCategoryId. The comparison ignores case.
        /// </summary>
        private const string SecurityUpdatesCategoryId = "0FA1201D-4330-4FA8-8AE9-B877473B6441";
        private const string CriticalUpdatesCategoryId = "E6CF1350-C01B-414D-A61F-263D14D133B4";
        /// <summary>
        /// Static, so it is shared by every controller instance in the process. Only one deployment
        /// or uninstall runs at a time, and a second caller waits asynchronously instead of being
        /// rejected.
        /// </summary>
        private static readonly SemaphoreSlim OperationGate = new(1, 1);
        private readonly ILogger<object> _logger;
        /// <summary>
        /// Filled by SelectAndInstall only when a restart-required install counts as a success. The
        /// shared cache sees these items only once CommitRestartPendingTargets copies them there.
        /// Every run clears the list at its start, so uncommitted items from an earlier run are
        /// lost.
        /// </summary>
        private List<WindowsUpdateData> _completedTargetsAwaitingRestart = [];
        /// <summary>
        /// COM counterpart of the staged data list, with the same lifetime. Null means nothing is
        /// staged.
        /// </summary>
        private WUApiLib.UpdateCollection _completedTargetComUpdates = null;
        /// <summary>
        /// Filled per item in DownloadAndInstallBatch, for installs only. The comparer ignores
        /// case, so the same UpdateID reported twice with different casing is stored once.
        /// RunAndReportAsync clears it at the start of each run.
        /// </summary>
        private readonly HashSet<string> _successfullyInstalledUpdateIds = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The spread expression builds a new collection on every read. A caller holding the result
        /// therefore keeps a snapshot that later runs do not change and cannot alter the field
        /// through it.
        /// </summary>
        public IReadOnlyCollection<string> SuccessfullyInstalledUpdateIds =>
            [.. _successfullyInstalledUpdateIds];

        /// <summary>
        /// Moves the targets staged by the last successful restart-required run into the shared
        /// cache, then clears the staging. A second call does nothing because the data list is then
        /// empty. If no data items are staged, the method returns before touching the cache, even
        /// if COM updates are staged.
        /// </summary>
        public void CommitRestartPendingTargets()
        {
            if (_completedTargetsAwaitingRestart.Count == 0)
                return;

            // A copy is taken before the cache callback runs, because the field is cleared after
            // the callback at the end of this method.
            var staged = _completedTargetsAwaitingRestart.ToList();
            var comUpdates = _completedTargetComUpdates;

            // Every cache mutation happens inside the callback passed to UpdateActualCache. The
            // data list is created on demand, and existing entries are never replaced.
            GlobalData.CurrentLocalCache.UpdateActualCache(cache =>
            {
                cache.InstalledUpdateWaitingOnRestartData ??= [];
                foreach (var item in staged)
                {
                    // Duplicates are detected by UpdateKbId, ignoring case. BuildWindowsUpdateData
                    // fills UpdateKbId with the UpdateID when one exists, so re-committing the
                    // same update after a second run adds nothing.
                    if (!cache.InstalledUpdateWaitingOnRestartData.Any(existing =>
                        string.Equals(existing.UpdateKbId, item.UpdateKbId, StringComparison.OrdinalIgnoreCase)))
                    {
                        cache.InstalledUpdateWaitingOnRestartData.Add(item);
                    }
                }

                // Also store the COM IUpdate objects for [RestartPending] annotation in inventory JSON
                if (comUpdates != null)
                {
                    // The COM collection is created lazily. Updates already present, matched by
                    // Identity.UpdateID ignoring case, are not added again. GetUpdatesJsonString
                    // later prunes this collection back to the ids still in the data list.
                    cache.InstalledUpdateWaitingOnRestart ??= new UpdateCollectionClass();
                    foreach (IUpdate item in comUpdates)
                    {
                        if (!cache.InstalledUpdateWaitingOnRestart.Cast<IUpdate>().Any(existing =>
                            string.Equals(existing.Identity?.UpdateID, item.Identity?.UpdateID,
                                StringComparison.OrdinalIgnoreCase)))
                        {
                            cache.InstalledUpdateWaitingOnRestart.Add(item);
                        }
                    }
                }
            });
            _logger.LogInformation("WUAPI restart-pending targets cached: Count={Count}",
                staged.Count);
            // Clearing both staging fields after the commit makes the method idempotent until the
            // next successful restart-required run stages new targets.
            _completedTargetsAwaitingRestart.Clear();
            _completedTargetComUpdates = null;
        }
        public event EventHandler? WindowsUpdateEvent;
        /// <summary>
        /// When false (the default), AllRegular and AllOptional runs skip matched feature updates.
        /// Each skipped one gets a reason line but is not counted as a rejection, and
        /// GetPendingFullUpdateTitlesAsync omits them too. Selector-based runs ignore this flag.
        /// </summary>
        public bool AllowFeatureUpdatesInBulkDeployments { get; set; } = false;
        /// <summary>
        /// When true, SelectAndInstall and the prerequisite selection call AcceptEula on approved
        /// updates that still need it. When false, such updates are rejected: in SelectAndInstall
        /// this counts as a rejection and makes the run unsuccessful; prerequisites are only logged
        /// and skipped.
        /// </summary>
        public bool AcceptEulaForApprovedDeployments { get; set; } = true;
        /// <summary>
        /// When false, InitializeWindowsUpdates never enters the prerequisite rounds and sends even
        /// feature targets straight to SelectAndInstall.
        /// </summary>
        public bool EnableAutomaticSecurityPrerequisites { get; set; } = true;
        /// <summary>
        /// Upper bound on prerequisite rounds in InstallFeatureUpgradeWithPrerequisites. Math.Max
        /// raises zero or negative values to one, so at least one round always runs.
        /// </summary>
        public int MaximumPrerequisiteRounds { get; set; } = 5;
        [Obsolete(
            "Verification no longer uses a time limit; terminal status is based on availability and installation evidence.")]
        public TimeSpan MaximumVerificationAge { get; set; } = TimeSpan.FromHours(48);

        /// <summary>
        /// Local record of already-synced history entries. LoadWindowsUpdateHistorySyncData
        /// replaces it from the XML file, and SyncWindowsUpdateHistoryChanges trims it to the
        /// newest 500 before saving.
        /// </summary>
        private List<WindowsUpdateHistorySyncData> WindowsUpdateHistorySyncList { get; set; } =
            new List<WindowsUpdateHistorySyncData>();

        /// <summary>
        /// A null logger throws here, so every other member can use _logger without a null check.
        /// </summary>
        public WindowsUpdateController(ILogger<object> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Installs updates that match the given selectors. featureOnly is false, yet
        /// InitializeWindowsUpdates can still take the feature-prerequisite path when a selector
        /// looks like a release name, a matching feature update is pending or a checkpoint exists.
        /// Failures arrive as a reported result, because RunAndReportAsync catches exceptions from
        /// the operation.
        /// </summary>
        public Task InitializeWindowsUpdatesTask(
            List<string> kbPatches,
            IProgress<WindowsUpdateProgressData> progress,
            WindowsUpdateDelayData delay)
        {
            return RunAndReportAsync(() => InitializeWindowsUpdates(kbPatches, delay, false), progress);
        }

        /// <summary>
        /// The uninstall itself is synchronous. It runs when RunAndReportAsync invokes the
        /// delegate, which happens after the gate has been acquired, and Task.FromResult only wraps
        /// the finished result.
        /// </summary>
        public Task InitializeWindowsUninstallUpdatesTask(
            List<string> kbPatches,
            IProgress<WindowsUpdateProgressData> progress)
        {
            return RunAndReportAsync(() => Task.FromResult(InitializeWindowsUnInstallUpdates(kbPatches)), progress);
        }

        /// <summary>
        /// Installs every pending software update with a regular installation action
        /// (DeploymentMode.AllRegular), subject to blacklist, delay and the bulk feature exclusion.
        /// </summary>
        public Task InitializeWindowsUpdatesFullTask(
            IProgress<WindowsUpdateProgressData> progress,
            WindowsUpdateDelayData delay)
        {
            return RunAndReportAsync(() => InitializeWindowsFullUpdate(delay), progress);
        }

        /// <summary>
        /// Installs every pending update whose deployment action is optional installation
        /// (DeploymentMode.AllOptional). The update type is not restricted.
        /// </summary>
        public Task InitializeWindowsAllOptionalUpdatesTask(
            IProgress<WindowsUpdateProgressData> progress,
            WindowsUpdateDelayData delay)
        {
            return RunAndReportAsync(() => InitializeWindowsAllOptionalUpdates(delay), progress);
        }

        /// <summary>
        /// featureOnly=true selects SelectedFeatureOnly mode, so a selector matches only updates in
        /// the Upgrades category.
        /// </summary>
        public Task InitializeWindowsFeatureUpdatesTask(
            List<string> updateIds,
            IProgress<WindowsUpdateProgressData> progress,
            WindowsUpdateDelayData delay)
        {
            return RunAndReportAsync(() => InitializeWindowsUpdates(updateIds, delay, true), progress);
        }

        /// <summary>
        /// Shared wrapper for every operation. It clears the per-run staging, opens a logging scope
        /// with a fresh OperationId, takes the gate, runs the operation and turns a null result or
        /// an exception into a Failure result. It then refreshes the inventory unless the result is
        /// still waiting, releases the gate and reports. The reset happens before the gate is
        /// awaited. Exceptions from the operation, the refresh and the callbacks are logged and not
        /// rethrown.
        /// </summary>
        private async Task RunAndReportAsync(
            Func<Task<WindowsUpdateProgressData>> operation,
            IProgress<WindowsUpdateProgressData> progress)
        {
            _completedTargetsAwaitingRestart.Clear();
            _completedTargetComUpdates = null;
            _successfullyInstalledUpdateIds.Clear();

            var operationId = Guid.NewGuid();
            var operationTimer = Stopwatch.StartNew();

            // Every log entry written during the run, including those from nested methods, carries
            // the same OperationId when the logging provider supports scopes.
            using var operationScope = _logger.BeginScope(
                new Dictionary<string, object> { ["OperationId"] = operationId });

            WindowsUpdateProgressData result;

            _logger.LogInformation(
                "WUAPI deployment started: OperationId={OperationId}.",
                operationId);

            // The gate is taken before the operation starts and released in the finally block. A
            // throwing refresh therefore cannot leave later runs blocked.
            await OperationGate.WaitAsync().ConfigureAwait(false);
            try
            {
                try
                {
                    result = await operation().ConfigureAwait(false);
                    // A null result becomes "NoResult", so the refresh decision, the summary log
                    // and the report below can read result fields without null checks.
                    if (result == null)
                        result = Failure("NoResult", "The update operation did not return a result.");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex,
                        "WUAPI operation failed (HRESULT=0x{HResult:X8}).",
                        ex.HResult);
                    // The X8 format pads the HRESULT to eight hex digits, so HResult -1 is shown
                    // as 0xFFFFFFFF.
                    result = Failure("Exception", $"HRESULT=0x{ex.HResult:X8}: {ex.Message}");
                }

                try
                {
                    // Only these two codes skip the inventory refresh, because the outcome is not
                    // final yet. InstalledRestartRequired, all failures and TargetNotAvailable
                    // still rebuild the cached inventory.
                    bool skipRefresh =
                        result.WuApiResult == "WaitingForReboot" ||
                        result.WuApiResult == "VerificationPending";

                    // The || short-circuits. When skipRefresh is true, UpdateDeviceInfoInDatabase
                    // is not called and refreshed stays true, so no warning is logged.
                    bool refreshed = skipRefresh ||
                                     await UpdateDeviceInfoInDatabase().ConfigureAwait(false);

                    if (!refreshed)
                        _logger.LogWarning("Windows Update cache refresh failed after operation.");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Windows Update cache refresh failed after operation.");
                }
            }
            finally
            {
                // The gate is released before the result is logged and reported. A progress
                // handler or event subscriber that starts the next run therefore does not wait on
                // the gate this run still holds.
                OperationGate.Release();
            }

            operationTimer.Stop();
            _logger.LogInformation(
                "WUAPI deployment finished: OperationId={OperationId}, Success={Success}, Result={Result}, ElapsedMs={ElapsedMs}, UpdatesToInstall={Updates}, UpdatesLeft={UpdatesLeft}",
                operationId,
                result.Success,
                result.WuApiResult,
                operationTimer.ElapsedMilliseconds,
                result.UpdatesToInstall,
                result.UpdatesLeft);

            try
            {
                // Report and the event share one try block, so a throwing progress handler
                // prevents the event from being raised. The error is only logged.
                progress?.Report(result);
                WindowsUpdateEvent?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Windows Update completion callback failed.");
            }
        }

        /// <summary>
        /// Chooses the matching rule in SelectAndInstall. Selected matches any update type by
        /// selector, SelectedFeatureOnly also requires the Upgrades category, AllRegular requires a
        /// regular installation of a software update, and AllOptional requires an optional
        /// installation. Both selector modes also require every selector to be covered for success.
        /// </summary>
        private enum DeploymentMode
        {
            Selected,
            SelectedFeatureOnly,
            AllRegular,
            AllOptional
        }

        /// <summary>
        /// Mutable result of one batch, written by DownloadAndInstallBatch and
        /// DownloadAvailableUpdates. Failed counts download and install failures alike. Left holds
        /// readable reason lines that callers append to UpdatesLeft.
        /// </summary>
        private sealed class BatchOutcome
        {
            public bool DownloadStarted;
            public bool InstallationStarted;
            public bool InstallationCompleted;
            public int HResult;
            public int Succeeded;
            public int Failed;
            public bool RebootRequired;
            /// <summary>
            /// Set only when the installer refuses to start because a restart is already pending.
            /// Callers stop before the remaining batches and treat this as a failure, while a plain
            /// RebootRequired after a successful install is not a failure.
            /// </summary>
            public bool RebootRequiredBeforeInstallation;
            /// <summary>
            /// Stays empty when nothing failed. Otherwise it names the last stage that failed:
            /// Download, DownloadResult, DownloadException, InstallerBusy,
            /// RebootBeforeInstallation, InstallResult, Installation, InstallationException or
            /// PreparationException.
            /// </summary>
            public string FailureStage = string.Empty;
            public List<string> Left = [];
            /// <summary>
            /// Overwritten only by hard failures and by a returned installer result. A batch that
            /// ends in the Download stage after per-item download failures keeps orcSucceeded here.
            /// </summary>
            public OperationResultCode LastResultCode = OperationResultCode.orcSucceeded;
        }

        /// <summary>
        /// Persisted as JSON at GetUpgradeCheckpointPath. TargetSubmitted marks that WUA reported
        /// the feature target as installed. LastRebootRequestedUtc is compared with the machine's
        /// boot time to decide whether the restart has happened. AttemptedUpdateKeys holds
        /// GetUpdateKey values of prerequisites already installed, so later rounds and runs skip
        /// them.
        /// </summary>
        private sealed class UpgradeCheckpoint
        {
            public DateTime CreatedUtc { get; init; }
            public int RoundsCompleted { get; set; }
            public DateTime? LastRebootRequestedUtc { get; set; }
            public bool TargetSubmitted { get; set; }
            public List<string> Requested { get; init; } = [];
            public List<string> AttemptedUpdateKeys { get; set; } = [];
            public List<RecordedUpdate> InstalledUpdates { get; set; } = [];
        }

        /// <summary>
        /// One installed update recorded in a checkpoint. IsTarget separates the feature target
        /// from prerequisites. KbArticleIds always carry the "KB" prefix, which allows searching
        /// update history titles for entries such as "KB123456".
        /// </summary>
        private sealed class RecordedUpdate
        {
            public string UpdateId { get; set; } = string.Empty;
            public int Revision { get; set; }
            public string Title { get; set; } = string.Empty;
            public List<string> KbArticleIds { get; set; } = [];
            public bool IsTarget { get; set; }
            public string Result { get; set; } = string.Empty;
            public bool RebootRequired { get; set; }
            public DateTime InstalledUtc { get; set; }
        }

        /// <summary>
        /// Returns null both when the file is missing and when it cannot be read or parsed. Callers
        /// therefore treat a corrupt checkpoint as no checkpoint and start a fresh one.
        /// </summary>
        private WindowsUpdateController.UpgradeCheckpoint ReadUpgradeCheckpoint(string path)
        {
            try
            {
                return File.Exists(path)
                    ? JsonConvert.DeserializeObject<UpgradeCheckpoint>(
                        File.ReadAllText(path))
                    : null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "WUAPI upgrade checkpoint could not be read: {Path}",
                    path);
                return null;
            }
        }

        /// <summary>
        /// Writes the JSON to a .tmp file first and then moves it over the real path. A failure
        /// during the write leaves any existing checkpoint unchanged. Errors are logged and
        /// rethrown up to RunAndReportAsync, which reports them as an "Exception" failure. Errors
        /// from Directory.CreateDirectory propagate without the log entry.
        /// </summary>
        private void WriteUpgradeCheckpoint(string path, UpgradeCheckpoint checkpoint)
        {
            string temporaryPath = path + ".tmp";

            Directory.CreateDirectory(Path.GetDirectoryName(path)!);

            try
            {
                File.WriteAllText(
                    temporaryPath,
                    JsonConvert.SerializeObject(checkpoint));

                // overwrite: true replaces the previous checkpoint in one move, so readers see
                // either the old file or the new one.
                File.Move(temporaryPath, path, overwrite: true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "WUAPI upgrade checkpoint could not be saved: {Path}",
                    path);
                throw;
            }
        }

        /// <summary>
        /// Failures are only logged. A checkpoint that stays on disk makes the next
        /// InitializeWindowsUpdates call with the same selectors treat the request as a feature
        /// deployment and consult that checkpoint again.
        /// </summary>
        private void DeleteUpgradeCheckpoint(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "WUAPI upgrade checkpoint cleanup failed: {Path}",
                    path);
            }
        }

        /// <summary>
        /// Result and RebootRequired come from the whole batch outcome, so every update of one
        /// batch records the same values. KB ids are normalized and then prefixed: KBArticleIDs
        /// ["123456", "KB123456"] both become "KB123456", and Distinct keeps a single entry.
        /// </summary>
        private static RecordedUpdate CaptureInstalledUpdate(
            IUpdate update,
            bool isTarget,
            BatchOutcome outcome)
        {
            return new RecordedUpdate
            {
                UpdateId = update.Identity?.UpdateID ?? string.Empty,
                Revision = update.Identity?.RevisionNumber ?? 0,
                Title = update.Title ?? string.Empty,
                KbArticleIds = update.KBArticleIDs == null
                    ? []
                    : update.KBArticleIDs
                        .Cast<string>()
                        .Select(kb => "KB" + NormalizeRequestedId(kb))
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList(),
                IsTarget = isTarget,
                Result = outcome.LastResultCode.ToString(),
                RebootRequired = outcome.RebootRequired,
                InstalledUtc = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Same shape as Failure, but used for states that are not final, such as
        /// VerificationPending and TargetNotAvailable. Success is false, and the message goes into
        /// UpdatesLeft.
        /// </summary>
        private static WindowsUpdateProgressData PendingTarget(
            string code,
            string message)
        {
            return new WindowsUpdateProgressData
            {
                Success = false,
                WuApiResult = code,
                UpdatesToInstall = string.Empty,
                UpdatesLeft = message
            };
        }

        /// <summary>
        /// Reports the generic orcSucceeded code, the same one a normal clean install returns. Only
        /// the UpdatesToInstall text shows that the result came from verification instead of an
        /// installer run.
        /// </summary>
        private static WindowsUpdateProgressData ConfirmedTarget()
        {
            return new WindowsUpdateProgressData
            {
                Success = true,
                WuApiResult = OperationResultCode.orcSucceeded.ToString(),
                UpdatesToInstall = "Requested target verified as installed.",
                UpdatesLeft = string.Empty
            };
        }

        /// <summary>
        /// Boot time is estimated as the current UTC time minus the system uptime (TickCount64).
        /// With a restart recorded at time T, a boot at T+5 min gives true, a boot at T-1 min also
        /// gives true because of the two-minute slack, and a boot at T-3 min gives false.
        /// </summary>
        private static bool HasBootedAfter(DateTime restartUtc)
        {
            var bootUtc = DateTime.UtcNow - TimeSpan.FromMilliseconds(
                Environment.TickCount64);

            return bootUtc > restartUtc.AddMinutes(-2);
        }

        /// <summary>
        /// The return value says whether verification could run at all. False, from a failed search
        /// or an exception, makes callers report VerificationPending. On true, installed says
        /// whether every selector passed. The history read and two inventory searches run on every
        /// call, which means several online WUA queries. An empty list would yield true through
        /// All.
        /// </summary>
        private bool TryVerifyRequestedUpdates(
            List<string> requested,
            out bool installed)
        {
            installed = false;

            try
            {
                var searcher = new UpdateSessionClass()
                    .CreateUpdateSearcher();

                // The whole history is read in one query. With zero entries, history stays null
                // and only the two inventory checks can confirm a selector.
                int total = searcher.GetTotalHistoryCount();
                var history = total > 0
                    ? searcher.QueryHistory(0, total)
                    : null;

                var installedUpdates = WindowsUpdateSearcher("IsInstalled=1");
                var notInstalledUpdates = WindowsUpdateSearcher(
                    PendingCriteria);

                if (installedUpdates == null || notInstalledUpdates == null)
                    return false;

                // The checks run in a fixed order. A selector still in the pending list counts as
                // not installed, even if history shows an earlier install. The installed inventory
                // is checked next, and history is consulted last.
                bool IsSelectorInstalled(string selector)
                {
                    // Still pending means not installed.
                    if (notInstalledUpdates.Cast<IUpdate>().Any(
                        update => MatchesRequestedUpdate(update, selector)))
                    {
                        return false;
                    }

                    // Current WUA inventory confirms a KB/title selector.
                    if (installedUpdates.Cast<IUpdate>().Any(
                        update => MatchesRequestedUpdate(update, selector)))
                    {
                        return true;
                    }

                    // A GUID selector is compared exactly with the history UpdateID. Any other
                    // selector, including a bare KB number, must appear as a substring of the
                    // history title, so "KB123456" matches a title ending in "(KB123456)".
                    // Guid.Empty is treated as a non-GUID.
                    bool selectorIsGuid =
                        Guid.TryParse(selector, out var selectorGuid) &&
                        selectorGuid != Guid.Empty;

                    if (history == null)
                        return false;

                    // History is scanned in the order QueryHistory returns it. The first
                    // successful entry that matches decides: an uninstallation gives false, an
                    // installation gives true. Failed entries and other operations are skipped.
                    foreach (IUpdateHistoryEntry entry in history)
                    {
                        if (entry == null)
                            continue;

                        bool identifierMatches = selectorIsGuid
                            ? string.Equals(
                                entry.UpdateIdentity?.UpdateID,
                                selector,
                                StringComparison.OrdinalIgnoreCase)
                            : entry.Title?.Contains(
                                selector,
                                StringComparison.OrdinalIgnoreCase) == true;

                        if (identifierMatches &&
                            entry.ResultCode == OperationResultCode.orcSucceeded)
                        {
                            if (entry.Operation ==
                                tagUpdateOperation.uoUninstallation)
                            {
                                return false;
                            }

                            if (entry.Operation ==
                                tagUpdateOperation.uoInstallation)
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }

                installed = requested.All(IsSelectorInstalled);

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "WUAPI target installation verification failed; deployment remains pending.");

                return false;
            }
        }

        private bool IsSubmittedTargetInstalled(UpgradeCheckpoint checkpoint)
        {
            var targets = checkpoint.InstalledUpdates
                .Where(item => item.IsTarget)
                .ToList();

            if (targets.Count == 0)
                return false;

            try
            {
                var searcher = new UpdateSessionClass()
                    .CreateUpdateSearcher();

                int total = searcher.GetTotalHistoryCount();
                if (total <= 0)
                    return false;

                var history = searcher.QueryHistory(0, total);

                foreach (IUpdateHistoryEntry entry in history)
                {
                    if (entry.Operation != tagUpdateOperation.uoInstallation ||
                        entry.ResultCode != OperationResultCode.orcSucceeded)
                    {
                        continue;
                    }

                    var historyId = entry.UpdateIdentity?.UpdateID ?? string.Empty;

                    if (entry.Date.ToUniversalTime() <
                        checkpoint.CreatedUtc.AddMinutes(-2))
                    {
                        continue;
                    }

                    if (targets.Any(target =>
                        !string.IsNullOrWhiteSpace(target.UpdateId) &&
                        string.Equals(target.UpdateId, historyId,
                            StringComparison.OrdinalIgnoreCase)))
                    {
                        return true;
                    }

                    var historyTitle = entry.Title ?? string.Empty;

                    if (targets.Any(target =>
                        target.KbArticleIds.Any(kb =>
                            historyTitle.Contains(
                                kb,
                                StringComparison.OrdinalIgnoreCase))))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "WUAPI target history verification unavailable.");
            }

            return false;
        }

        /// <summary>
        /// The blacklist is loaded before the search, so a failing server call propagates to
        /// RunAndReportAsync and no WUA search runs. requested is null, which the AllRegular mode
        /// never touches.
        /// </summary>
        private async Task<WindowsUpdateProgressData> InitializeWindowsFullUpdate(WindowsUpdateDelayData delay)
        {
            var blacklist = await LoadBlacklistAsync().ConfigureAwait(false);
            var available = WindowsUpdateSearcher(PendingCriteria);
            if (available == null) { return Failure("SearchFailed", "WUAPI-Suche fehlgeschlagen; Details im Agent-Log."); }
            return SelectAndInstall(available, blacklist, null, delay, DeploymentMode.AllRegular);
        }

        /// <summary>
        /// Same sequence as the full update, but in AllOptional mode, so only updates with an
        /// optional installation action match.
        /// </summary>
        private async Task<WindowsUpdateProgressData> InitializeWindowsAllOptionalUpdates(WindowsUpdateDelayData delay)
        {
            var blacklist = await LoadBlacklistAsync().ConfigureAwait(false);
            var available = WindowsUpdateSearcher(PendingCriteria);
            if (available == null) { return Failure("SearchFailed", "WUAPI-Suche fehlgeschlagen; Details im Agent-Log."); }
            return SelectAndInstall(available, blacklist, null, delay, DeploymentMode.AllOptional);
        }

        /// <summary>
        /// Entries are normalized like selectors, so "KB123456" and "123456" are both stored as
        /// "123456", while UpdateID GUIDs stay as given. Lookups ignore case. A null list gives an
        /// empty set, which makes IsBlacklisted return false at once.
        /// </summary>
        private async Task<HashSet<string>> LoadBlacklistAsync()
        {
            var list = await GlobalData.Connection.GetDeviceUpdateInfoBlacklist().ConfigureAwait(false);
            var blacklist = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (list != null)
            {
                foreach (var item in list)
                {
                    var normalized = NormalizeRequestedId(item.UpdateKbId);
                    if (!string.IsNullOrWhiteSpace(normalized)) blacklist.Add(normalized);
                }
            }
            return blacklist;
        }

        /// <summary>
        /// Works in phases. It first matches candidates by mode and removes duplicates by
        /// GetUpdateKey. It then filters them by blacklist, delay, installed state and EULA. The
        /// remaining updates are installed batch by batch, and the counters are finally folded into
        /// one result code. requested must be non-null in both selector modes, because it is
        /// dereferenced there.
        /// </summary>
        private WindowsUpdateProgressData SelectAndInstall(
            WUApiLib.UpdateCollection available,
            HashSet<string> blacklist,
            List<string>? requested,
            WindowsUpdateDelayData delay,
            DeploymentMode mode)
        {
            // featureOnly is true in both selector modes, not just SelectedFeatureOnly. It turns
            // off the bulk feature exclusion and turns on the checks that every selector is
            // covered.
            var featureOnly = mode == DeploymentMode.Selected ||
                          mode == DeploymentMode.SelectedFeatureOnly;

            var selected = new List<IUpdate>();
            var rejected = new List<string>();
            // rejectedCount counts pre-install rejections: selection errors, missing selectors,
            // blacklist, delay, EULA and preparation errors. Already-installed updates and
            // bulk-excluded feature updates are only listed in rejected, so they do not spoil
            // success.
            int rejectedCount = 0;
            int excludedFeatureUpdates = 0;

            var selectedKeys =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Ordered candidate list without duplicates. The first occurrence of each update key
            // is kept, and later policy checks see updates in search order.
            var httpMatches = new List<IUpdate>();

            _logger.LogInformation(
                "WUAPI selection started: Mode={Mode}, AvailableCount={Count}, Requested={Requested}",
                mode,
                available.Count,
                requested == null
                    ? string.Empty
                    : string.Join(" | ", requested));

            foreach (IUpdate? update in available)
            {
                if (update == null)
                    continue;

                try
                {
                    bool isFeatureUpdate = IsFeatureUpdate(update);

                    // Only the mode decides a match here. Policy checks come after duplicates are
                    // removed, so a blacklisted update still counts as matched and can turn a
                    // selector-mode result into NoEligibleUpdates instead of TargetNotAvailable.
                    bool matches = mode switch
                    {
                        DeploymentMode.AllRegular =>
                            update.DeploymentAction == DeploymentAction.daInstallation &&
                            update.Type == UpdateType.utSoftware,

                        DeploymentMode.AllOptional =>
                            update.DeploymentAction == DeploymentAction.daOptionalInstallation,

                        DeploymentMode.SelectedFeatureOnly =>
                            isFeatureUpdate &&
                            requested.Any(x => MatchesRequestedUpdate(update, x)),

                        _ =>
                            requested.Any(x => MatchesRequestedUpdate(update, x))
                    };

                    if (!matches)
                    {
                        _logger.LogDebug(
                            "WUAPI candidate not matched: Title={Title}, ID={UpdateId}, Revision={Revision}, Mode={Mode}",
                            update.Title,
                            update.Identity?.UpdateID,
                            update.Identity?.RevisionNumber,
                            mode);

                        continue;
                    }

                    _logger.LogInformation(
                        "WUAPI candidate matched: Title={Title}, ID={UpdateId}, Revision={Revision}, Feature={Feature}, Mode={Mode}",
                        update.Title,
                        update.Identity?.UpdateID,
                        update.Identity?.RevisionNumber,
                        isFeatureUpdate,
                        mode);

                    // In bulk modes, matched feature updates are excluded unless
                    // AllowFeatureUpdatesInBulkDeployments is set. Selector modes always keep
                    // them.
                    if (!featureOnly &&
                        isFeatureUpdate &&
                        !AllowFeatureUpdatesInBulkDeployments)
                    {
                        excludedFeatureUpdates++;
                        rejected.Add(
                            update.Title +
                            ": Feature Update bewusst von Bulk-Installation ausgenommen.");

                        _logger.LogInformation(
                            "WUAPI Feature Update excluded from bulk deployment: {Title}",
                            update.Title);

                        continue;
                    }

                    // The key is "UpdateID:Revision", so two revisions of one update are both
                    // kept, while the same revision found twice is added once.
                    string key = GetUpdateKey(update);
                    if (selectedKeys.Add(key))
                        httpMatches.Add(update);
                }
                catch (Exception ex)
                {
                    // A COM property read that throws while matching counts as a rejection. This
                    // makes any bulk run unsuccessful even if everything else installs.
                    rejectedCount++;
                    rejected.Add($"Update-Auswahl fehlgeschlagen: HRESULT=0x{ex.HResult:X8}: {ex.Message}");
                    _logger.LogError(ex, "WUAPI update selection failed.");
                }
            }

            // Every selector without any matched candidate becomes one rejection. For example,
            // requesting ["KB111", "KB222"] when only KB111 is offered gives rejectedCount 1, so
            // success is impossible even if KB111 installs cleanly.
            if (featureOnly)
            {
                foreach (var id in requested)
                {
                    if (!httpMatches.Any(x => MatchesRequestedUpdate(x, id)))
                    {
                        rejectedCount++;
                        rejected.Add(id + ": nicht gefunden oder kein passendes Feature Update.");
                    }
                }
            }

            foreach (var update in httpMatches)
            {
                try
                {
                    LogUpdateMetadata(update);

                    // The checks run in order: blacklist, delay, already installed, EULA.
                    // AcceptEula is therefore called only on updates that passed all earlier
                    // checks.
                    if (IsBlacklisted(update, blacklist))
                    {
                        rejectedCount++;
                        _logger.LogWarning(
                            "WUAPI candidate rejected: Reason=Blacklist, Title={Title}, ID={UpdateId}",
                            update.Title,
                            update.Identity?.UpdateID);

                        rejected.Add(update.Title + ": Blacklist.");
                        continue;
                    }

                    if (IsDelayed(update, delay))
                    {
                        rejectedCount++;
                        _logger.LogWarning(
                            "WUAPI candidate rejected: Reason=Delay, Title={Title}, LastDeploymentChangeTime={LastChange}, DelayDays={DelayDays}, CompareDate={CompareDate}",
                            update.Title,
                            update.LastDeploymentChangeTime,
                            delay?.UpdateDelayDays,
                            delay?.UpdateDelayCompareDate);

                        rejected.Add(update.Title + ": Update-Delay noch nicht abgelaufen.");
                        continue;
                    }

                    // An already-installed update is listed in rejected but not counted, so
                    // requesting something present does not by itself make a bulk run fail.
                    if (update.IsInstalled)
                    {
                        _logger.LogInformation(
                            "WUAPI candidate skipped: Reason=AlreadyInstalled, Title={Title}",
                            update.Title);

                        rejected.Add(update.Title + ": bereits installiert.");
                        continue;
                    }

                    // Accepting the EULA changes the update object itself before installation.
                    // When acceptance is disabled, the update is rejected and counted.
                    if (!update.EulaAccepted)
                    {
                        if (!AcceptEulaForApprovedDeployments)
                        {
                            rejectedCount++;
                            _logger.LogWarning(
                                "WUAPI candidate rejected: Reason=EulaNotApproved, Title={Title}",
                                update.Title);
                            rejected.Add(update.Title +
                                         ": EULA nicht akzeptiert (AcceptEulaForApprovedDeployments=false).");
                            continue;
                        }

                        update.AcceptEula();
                        _logger.LogInformation(
                            "WUAPI EULA accepted for approved deployment: {Title}", update.Title);
                    }

                    selected.Add(update);
                    _logger.LogInformation(
                        "WUAPI candidate selected: Title={Title}, ID={UpdateId}, Revision={Revision}, Downloaded={Downloaded}",
                        update.Title,
                        update.Identity?.UpdateID,
                        update.Identity?.RevisionNumber,
                        update.IsDownloaded);
                }
                catch (Exception ex)
                {
                    rejectedCount++;
                    rejected.Add($"{update.Title}: Vorbereitung fehlgeschlagen, HRESULT=0x{ex.HResult:X8}.");
                    _logger.LogError(ex, "WUAPI preparation failed: {Title}", update.Title);
                }
            }

            // "NotStarted" is only a placeholder. Every return path below replaces WuApiResult.
            var result = new WindowsUpdateProgressData
            {
                UpdatesToInstall = string.Join(Environment.NewLine, selected.Select(x => x.Title)),
                UpdatesLeft = string.Empty,
                Success = false,
                WuApiResult = "NotStarted"
            };

            _logger.LogInformation(
                "WUAPI selection finished: Mode={Mode}, Matched={Matched}, Selected={Selected}, Rejected={Rejected}, ExcludedFeatureUpdates={Excluded}",
                mode,
                httpMatches.Count,
                selected.Count,
                rejectedCount,
                excludedFeatureUpdates);

            // With nothing selected, bulk mode gives Success true with "NoUpdates" when nothing
            // was counted as rejected, and "NoEligibleUpdates" otherwise. Selector mode is never
            // successful: "TargetNotAvailable" when nothing matched at all, "NoEligibleUpdates"
            // when matches were all filtered out.
            if (selected.Count == 0)
            {
                result.Success = !featureOnly && rejectedCount == 0;
                result.WuApiResult =
                featureOnly
                        ? httpMatches.Count == 0
                            ? "TargetNotAvailable"
                            : "NoEligibleUpdates"
                        : rejectedCount == 0
                            ? "NoUpdates"
                            : "NoEligibleUpdates";
                result.UpdatesLeft = string.Join(Environment.NewLine, rejected);

                _logger.LogInformation(
                    "WUAPI nothing to install: Mode={Mode}, FeatureUpdatesExcluded={Excluded}",
                    mode,
                    excludedFeatureUpdates);

                return result;
            }

            // Batches run in order. The loop continues past batches with failures and stops only
            // after a batch that needs a restart before or after installing. Updates in later
            // batches are then listed as deferred.
            var batches = CreateInstallationBatches(selected);
            int successCount = 0;
            int batchCount = 0;
            // completedRejected starts from the pre-install rejections and adds batch failures and
            // deferrals, while rejectedCount keeps the pre-install value. Comparing the two later
            // tells pre-install rejections apart from problems during installation.
            int completedRejected = rejectedCount;
            bool rebootRequired = false;
            bool startedInstaller = false;
            bool stoppedAfterFailure = false;
            OperationResultCode lastResultCode = OperationResultCode.orcSucceeded;
            for (int i = 0; i < batches.Count; i++)
            {
                var group = batches[i];
                var batch = DownloadAndInstallBatch(group);
                batchCount++;
                successCount += batch.Succeeded;
                completedRejected += batch.Failed;
                // Becomes true after any failed item or a restart required before installation.
                // The loop itself does not stop here; the flag only rules out the restart-success
                // branch and the TargetNotAvailable override.
                stoppedAfterFailure |= batch.Failed > 0 || batch.RebootRequiredBeforeInstallation;
                startedInstaller |= batch.InstallationStarted;
                _logger.LogInformation(
                    "WUAPI batch completed: Batch={Batch}, DownloadStarted={DownloadStarted}, InstallStarted={InstallStarted}, InstallCompleted={InstallCompleted}, FailureStage={FailureStage}, HRESULT=0x{HResult:X8}, Succeeded={Succeeded}, Failed={Failed}, RebootRequired={RebootRequired}",
                    i + 1,
                    batch.DownloadStarted,
                    batch.InstallationStarted,
                    batch.InstallationCompleted,
                    batch.FailureStage,
                    batch.HResult,
                    batch.Succeeded,
                    batch.Failed,
                    batch.RebootRequired);
                rebootRequired |= batch.RebootRequired;
                // Only the last executed batch's code is kept. It becomes the reported code when
                // nothing succeeded and that code is not orcSucceeded.
                lastResultCode = batch.LastResultCode;
                rejected.AddRange(batch.Left);

                // Stops after this batch whenever a restart is needed. Updates in every later
                // batch are counted in completedRejected with a deferred-until-restart line.
                if (batch.RebootRequired || batch.RebootRequiredBeforeInstallation)
                {
                    for (int remaining = i + 1; remaining < batches.Count; remaining++)
                        foreach (var item in batches[remaining])
                        {
                            completedRejected++;
                            rejected.Add(item.Title + ": zurueckgestellt bis nach Neustart.");
                        }

                    break;
                }
            }

            if (rebootRequired)
                rejected.Add("WUAPI: Neustart erforderlich. Eine neue Windows-Version ist erst nach abgeschlossenem Setup/Reboot bestaetigt.");

            bool allBatchesCompleted = batchCount == batches.Count;

            // Taken only when a restart is needed, no batch failed or was blocked, nothing was
            // rejected before install and at least one item succeeded. Success also needs every
            // batch to have run, and in selector modes every selector to be covered. For example,
            // a regular batch needing a restart followed by two exclusive batches gives
            // "WaitingForReboot" with Success false. A single batch gives
            // "InstalledRestartRequired".
            if (rebootRequired && !stoppedAfterFailure && rejectedCount == 0 && successCount > 0)
            {
                result.Success = allBatchesCompleted && (!featureOnly || requested.All(selector =>
                    selected.Any(update => MatchesRequestedUpdate(update, selector))));
                result.WuApiResult = result.Success
                    ? "InstalledRestartRequired"
                    : "WaitingForReboot";
                if (result.Success)
                {
                    // Builds the staging from every selected update, and nulls from
                    // BuildWindowsUpdateData are dropped. These items reach the cache only through
                    // CommitRestartPendingTargets.
                    _completedTargetsAwaitingRestart = selected
                        .Select(BuildWindowsUpdateData)
                        .Where(item => item != null)
                        .Select(item => item!)
                        .ToList();
                    _completedTargetComUpdates = new UpdateCollectionClass();
                    foreach (var target in selected)
                    {
                        _completedTargetComUpdates.Add(target);
                    }
                }
                result.UpdatesLeft = string.Join(Environment.NewLine, rejected);
                return result;
            }

            // Success needs zero rejections, failures and deferrals, at least one success, and in
            // selector modes full selector coverage. Otherwise the code is orcSucceededWithErrors
            // when anything succeeded, else the last batch code, else orcFailed. For example, two
            // selected updates with one failing gives completedRejected 1 and successCount 1, so
            // the result is orcSucceededWithErrors.
            result.Success = completedRejected == 0 && successCount > 0 &&
                             (!featureOnly || requested.All(selector =>
                                 selected.Any(update => MatchesRequestedUpdate(update, selector))));
            result.WuApiResult = result.Success
                ? OperationResultCode.orcSucceeded.ToString()
                : successCount > 0
                    ? OperationResultCode.orcSucceededWithErrors.ToString()
                    : lastResultCode != OperationResultCode.orcSucceeded
                        ? lastResultCode.ToString()
                        : OperationResultCode.orcFailed.ToString();

            // In selector modes, a missing selector overrides the code when installation added no
            // failures or deferrals. For example, requesting KB111 and KB222 when only KB111
            // exists and installs cleanly: the code above gives orcSucceededWithErrors, and this
            // block changes it to "TargetNotAvailable" with Success false.
            if (featureOnly && !stoppedAfterFailure && successCount >= 0 &&
                requested.Any(selector => !selected.Any(update => MatchesRequestedUpdate(update, selector))) &&
                completedRejected == rejectedCount)
            {
                result.Success = false;
                result.WuApiResult = "TargetNotAvailable";
            }

            result.UpdatesLeft = string.Join(Environment.NewLine, rejected);

            _logger.LogInformation(
                "WUAPI operation summary: Mode={Mode}, Success={Success}, Completed={Completed}, FailedOrDeferred={Failed}, RebootRequired={RebootRequired}, InstallerStarted={Started}",
                mode,
                result.Success,
                successCount,
                completedRejected,
                rebootRequired,
                startedInstaller);

            return result;
        }

        /// <summary>
        /// Ordinary updates share one batch, which comes first. Each feature update, and each
        /// update whose impact requires exclusive handling, gets its own batch after it, in input
        /// order. For uninstalls, the uninstall behavior decides. Example: [A, F(feature), B,
        /// X(exclusive)] gives [[A, B], [F], [X]]. Empty input gives no batches.
        /// </summary>
        private static List<List<IUpdate>> CreateInstallationBatches(List<IUpdate> selected, bool uninstall = false)
        {
            var regular = new List<IUpdate>();
            var reboot = new List<IUpdate>();
            foreach (var update in selected)
            {
                var behavior = uninstall ? update.UninstallationBehavior : update.InstallationBehavior;
                if (IsFeatureUpdate(update) || behavior?.Impact == InstallationImpact.iiRequiresExclusiveHandling)
                    reboot.Add(update);
                else regular.Add(update);
            }
            var batches = new List<List<IUpdate>>();
            if (regular.Count > 0) batches.Add(regular);
            batches.AddRange(reboot.Select(x => new List<IUpdate> { x }));
            return batches;
        }

        /// <summary>
        /// Copies the group into a new COM collection. For installs it downloads first and keeps
        /// only ready updates. It aborts without installing when the installer is busy or a restart
        /// is needed first. It then calls the synchronous Install or Uninstall and tallies per-item
        /// results into a BatchOutcome. An exception adds updates.Count to Failed, where updates is
        /// already the download-filtered collection if the download ran.
        /// </summary>
        private BatchOutcome DownloadAndInstallBatch(List<IUpdate> group, bool uninstall = false)
        {
            var outcome = new BatchOutcome();
            var overallTimer = Stopwatch.StartNew();
            _logger.LogInformation(
                "WUAPI batch started: Action={Action}, Count={Count}, Titles={Titles}",
                uninstall ? "Uninstall" : "Install",
                group.Count,
                string.Join(" | ", group.Select(x => x.Title)));
            UpdateCollection updates = new UpdateCollectionClass();
            foreach (var update in group) updates.Add(update);
            try
            {
                if (!uninstall)
                    updates = DownloadAvailableUpdates(updates, outcome);
                // Nothing ready means no installer is created. For uninstalls this happens only
                // when the group is empty.
                if (updates.Count == 0)
                {
                    outcome.FailureStage = "Download";
                    _logger.LogWarning(
                        "WUAPI installation skipped: no updates ready after download.");
                    return outcome;
                }
                var installer = new UpdateSessionClass().CreateUpdateInstaller();
                // Identifies this client to the Windows Update Agent for both installs and
                // uninstalls.
                installer.ClientApplicationID = "welreTix.Agent";
                installer.Updates = updates;
                // With IsForced false the installer is not forced, and with AllowSourcePrompts
                // false it cannot stop to ask for source media.
                installer.IsForced = false;
                installer.AllowSourcePrompts = false;
                _logger.LogInformation(
                    "WUAPI installer preflight: IsBusy={IsBusy}, RebootRequiredBeforeInstallation={RebootBefore}, IsForced={IsForced}, AllowSourcePrompts={AllowSourcePrompts}, Count={Count}",
                    installer.IsBusy,
                    installer.RebootRequiredBeforeInstallation,
                    installer.IsForced,
                    installer.AllowSourcePrompts,
                    updates.Count);
                // When another installation holds the installer, every update counts as failed and
                // nothing runs. RebootRequired stays false, so SelectAndInstall continues with its
                // next batch.
                if (installer.IsBusy)
                {
                    outcome.FailureStage = "InstallerBusy";
                    foreach (var update in updates.Cast<IUpdate>())
                    {
                        outcome.Failed++;
                        outcome.Left.Add(update.Title + ": anderer Windows-Installer ist beschaeftigt (IsBusy=true).");
                    }
                    outcome.LastResultCode = OperationResultCode.orcFailed;
                    return outcome;
                }
                // Setting both restart flags makes callers stop and defer the remaining batches,
                // and marks the batch as failed rather than as a successful install that needs a
                // restart.
                if (installer.RebootRequiredBeforeInstallation)
                {
                    outcome.FailureStage = "RebootBeforeInstallation";
                    outcome.RebootRequired = true;
                    outcome.RebootRequiredBeforeInstallation = true;
                    foreach (var update in updates.Cast<IUpdate>())
                    {
                        outcome.Failed++;
                        outcome.Left.Add(update.Title + ": Neustart VOR Installation erforderlich.");
                    }
                    outcome.LastResultCode = OperationResultCode.orcFailed;
                    return outcome;
                }
                foreach (var update in updates.Cast<IUpdate>())
                    _logger.LogInformation(
                        "WUAPI {Action}: Title={Title}, ID={UpdateID}",
                        uninstall ? "Uninstall" : "Install",
                        update.Title,
                        update.Identity?.UpdateID);
                // Set before the call, so an exception thrown by Install or Uninstall is reported
                // as "InstallationException" instead of "PreparationException".
                outcome.InstallationStarted = true;
                var installTimer = Stopwatch.StartNew();
                _logger.LogInformation(
                    "WUAPI installer invocation started: Action={Action}, Count={Count}",
                    uninstall ? "Uninstall" : "Install",
                    updates.Count);
                // Install and Uninstall are synchronous COM calls that block this thread until WUA
                // finishes the whole batch.
                var installResult = uninstall
                    ? installer.Uninstall()
                    : installer.Install();
                installTimer.Stop();
                outcome.InstallationCompleted = true;
                _logger.LogInformation(
                    "WUAPI installer invocation returned: Action={Action}, ElapsedMs={ElapsedMs}, ResultIsNull={IsNull}",
                    uninstall ? "Uninstall" : "Install",
                    installTimer.ElapsedMilliseconds,
                    installResult == null);
                if (installResult == null)
                {
                    outcome.FailureStage = "InstallResult";
                    outcome.LastResultCode = OperationResultCode.orcFailed;
                    foreach (var update in updates.Cast<IUpdate>())
                    {
                        outcome.Failed++;
                        outcome.Left.Add(update.Title + ": IInstallationResult ist NULL.");
                    }
                    return outcome;
                }
                // The overall code is recorded first. A non-success code or a negative HRESULT
                // marks the Installation stage even when every single item reports success.
                outcome.LastResultCode = installResult.ResultCode;
                outcome.HResult = installResult.HResult;
                if (installResult.ResultCode != OperationResultCode.orcSucceeded || installResult.HResult < 0)
                    outcome.FailureStage = "Installation";
                outcome.RebootRequired |= installResult.RebootRequired;
                _logger.LogInformation(
                    "WUAPI {Action} result: Code={Result}, HRESULT=0x{HResult:X8}, RebootRequired={Reboot}",
                    uninstall ? "Uninstall" : "Install",
                    installResult.ResultCode,
                    installResult.HResult,
                    installResult.RebootRequired);
                // GetUpdateResult(i) is indexed in the same order as the collection passed to the
                // installer. An item counts as succeeded only with orcSucceeded and a non-negative
                // HRESULT, so orcSucceededWithErrors counts as a failure. A success that needs a
                // restart still counts as succeeded but adds a finish-after-restart line to Left.
                for (int i = 0; i < updates.Count; i++)
                {
                    var update = updates[i];
                    try
                    {
                        var itemResult = installResult.GetUpdateResult(i);
                        _logger.LogInformation(
                            "WUAPI {Action} item: Title={Title}, Result={Code}, HRESULT=0x{HResult:X8}, RebootRequired={Reboot}",
                            uninstall ? "Uninstall" : "Install",
                            update.Title,
                            itemResult.ResultCode,
                            itemResult.HResult,
                            itemResult.RebootRequired);
                        outcome.RebootRequired |= itemResult.RebootRequired;
                        if (itemResult.ResultCode == OperationResultCode.orcSucceeded && itemResult.HResult >= 0)
                        {
                            outcome.Succeeded++;
                            if (!uninstall && !string.IsNullOrWhiteSpace(update.Identity?.UpdateID))
                                _successfullyInstalledUpdateIds.Add(update.Identity.UpdateID);
                            if (itemResult.RebootRequired) outcome.Left.Add(update.Title + ": nach Neustart abschliessen.");
                        }
                        else
                        {
                            outcome.Failed++;
                            outcome.FailureStage = "Installation";
                            outcome.HResult = itemResult.HResult;
                            outcome.Left.Add($"{update.Title}: {itemResult.ResultCode}, HRESULT=0x{itemResult.HResult:X8}.");
                        }
                    }
                    catch (Exception ex)
                    {
                        outcome.Failed++;
                        outcome.Left.Add($"{update.Title}: Update-Ergebnis nicht lesbar, HRESULT=0x{ex.HResult:X8}.");
                        _logger.LogError(ex, "WUAPI individual installation result unreadable: {Title}", update.Title);
                    }
                }
                // A failing overall result with no failed item still adds one failure. For
                // example, three items succeed individually but the overall code is
                // orcSucceededWithErrors: the result is Succeeded 3 and Failed 1, so callers do
                // not treat the batch as clean.
                if (installResult.ResultCode != OperationResultCode.orcSucceeded || installResult.HResult < 0)
                {
                    if (outcome.Failed == 0) outcome.Failed++;
                    outcome.Left.Add($"WUAPI Gesamtstatus: {installResult.ResultCode}, HRESULT=0x{installResult.HResult:X8}.");
                }
            }
            catch (Exception ex)
            {
                // The stage name tells whether the exception came before or after the installer
                // call started.
                outcome.FailureStage = outcome.InstallationStarted
                    ? "InstallationException"
                    : "PreparationException";
                outcome.HResult = ex.HResult;
                outcome.LastResultCode = OperationResultCode.orcFailed;
                outcome.Failed += updates.Count;
                foreach (var update in updates.Cast<IUpdate>())
                    outcome.Left.Add($"{update.Title}: {(uninstall ? "Uninstall" : "Install")} Exception 0x{ex.HResult:X8}.");
                _logger.LogError(ex,
                    "WUAPI batch {Action} failed, HRESULT=0x{HResult:X8}.",
                    uninstall ? "Uninstall" : "Install",
                    ex.HResult);
            }
            overallTimer.Stop();
            _logger.LogInformation(
                "WUAPI batch finished: ElapsedMs={ElapsedMs}, InstallationStarted={InstallationStarted}, InstallationCompleted={InstallationCompleted}, FailureStage={FailureStage}, HRESULT=0x{HResult:X8}",
                overallTimer.ElapsedMilliseconds,
                outcome.InstallationStarted,
                outcome.InstallationCompleted,
                outcome.FailureStage,
                outcome.HResult);
            return outcome;
        }

        /// <summary>
        /// Splits the requested updates into already-downloaded ones (ready) and the rest
        /// (pending), and hands only pending ones to the downloader. It returns ready updates
        /// followed by successfully downloaded ones, so the order can differ from the input.
        /// Exceptions are caught here; after one, only the already-downloaded updates come back.
        /// </summary>
        private UpdateCollection DownloadAvailableUpdates(UpdateCollection requested, BatchOutcome outcome)
        {
            var ready = new UpdateCollectionClass();
            var pending = new UpdateCollectionClass();
            var downloadTimer = Stopwatch.StartNew();
            foreach (var update in requested.Cast<IUpdate>())
            {
                if (update.IsDownloaded) ready.Add(update);
                else pending.Add(update);
            }
            _logger.LogInformation(
                "WUAPI download preparation: Requested={Requested}, AlreadyDownloaded={Ready}, Pending={Pending}",
                requested.Count,
                ready.Count,
                pending.Count);
            if (pending.Count == 0)
            {
                _logger.LogInformation(
                    "WUAPI download skipped: all updates already downloaded.");
                return ready;
            }

            // DownloadStarted is set only when something actually has to be downloaded.
            outcome.DownloadStarted = true;
            try
            {
                var downloader = new UpdateSessionClass().CreateUpdateDownloader();
                downloader.ClientApplicationID = "welreTix.Agent";
                downloader.Updates = pending;
                _logger.LogInformation(
                    "WUAPI downloader invocation started: Count={Count}",
                    pending.Count);
                var downloadResult = downloader.Download();
                downloadTimer.Stop();
                _logger.LogInformation(
                    "WUAPI downloader invocation returned: ElapsedMs={ElapsedMs}, ResultIsNull={IsNull}",
                    downloadTimer.ElapsedMilliseconds,
                    downloadResult == null);

                // A null download result counts every pending update as failed. Updates that were
                // already downloaded are still returned and installed.
                if (downloadResult == null)
                {
                    outcome.FailureStage = "Download";
                    outcome.LastResultCode = OperationResultCode.orcFailed;

                    foreach (var update in pending.Cast<IUpdate>())
                    {
                        outcome.Failed++;
                        outcome.Left.Add(update.Title + ": IDownloadResult ist NULL.");
                    }

                    return ready;
                }

                _logger.LogInformation(
                    "WUAPI download result: Code={Code}, HRESULT=0x{HResult:X8}",
                    downloadResult.ResultCode,
                    downloadResult.HResult);

                // GetUpdateResult(i) is indexed in the pending collection's order, the same
                // collection handed to the downloader.
                for (int i = 0; i < pending.Count; i++)
                {
                    var update = pending[i];

                    try
                    {
                        var itemResult = downloadResult.GetUpdateResult(i);

                        _logger.LogInformation(
                            "WUAPI download item: Title={Title}, Result={Code}, HRESULT=0x{HResult:X8}, IsDownloaded={Downloaded}",
                            update.Title,
                            itemResult.ResultCode,
                            itemResult.HResult,
                            update.IsDownloaded);

                        // Uses the same success rule as installation: orcSucceeded and a
                        // non-negative HRESULT. Only those updates are added to ready.
                        if (itemResult.ResultCode ==
                                OperationResultCode.orcSucceeded &&
                            itemResult.HResult >= 0)
                        {
                            ready.Add(update);
                        }
                        else
                        {
                            outcome.Failed++;
                            outcome.FailureStage = "Download";
                            outcome.HResult = itemResult.HResult;
                            outcome.Left.Add(
                                $"{update.Title}: Download {itemResult.ResultCode}, HRESULT=0x{itemResult.HResult:X8}.");
                        }
                    }
                    catch (Exception ex)
                    {
                        outcome.Failed++;
                        outcome.FailureStage = "DownloadResult";
                        outcome.HResult = ex.HResult;
                        outcome.Left.Add(
                            $"{update.Title}: Download-Ergebnis nicht lesbar, HRESULT=0x{ex.HResult:X8}.");

                        _logger.LogError(ex,
                            "WUAPI download item result unreadable: {Title}",
                            update.Title);
                    }
                }
            }
            catch (Exception ex)
            {
                // A downloader exception counts every pending update as failed, and the caller
                // continues with the already-downloaded set.
                outcome.FailureStage = "DownloadException";
                outcome.HResult = ex.HResult;
                outcome.LastResultCode = OperationResultCode.orcFailed;

                foreach (var update in pending.Cast<IUpdate>())
                {
                    outcome.Failed++;
                    outcome.Left.Add(
                        $"{update.Title}: Download-Exception, HRESULT=0x{ex.HResult:X8}.");
                }

                _logger.LogError(ex,
                    "WUAPI download failed (HRESULT=0x{HResult:X8}).",
                    ex.HResult);
            }
            downloadTimer.Stop();
            _logger.LogInformation(
                "WUAPI download finished: Ready={Ready}, Pending={Pending}, ElapsedMs={ElapsedMs}, FailureStage={FailureStage}, HRESULT=0x{HResult:X8}",
                ready.Count,
                pending.Count,
                downloadTimer.ElapsedMilliseconds,
                outcome.FailureStage,
                outcome.HResult);
            return ready;
        }

        /// <summary>
        /// Trims selectors and removes duplicates ignoring case, then searches the installed
        /// inventory. One selector may match several installed updates, and all of them are
        /// uninstalled. Blacklist and delay do not apply here. Updates WUA marks as not
        /// uninstallable are counted as rejections, and any rejection makes the result
        /// unsuccessful.
        /// </summary>
        private WindowsUpdateProgressData InitializeWindowsUnInstallUpdates(List<string> kbPatches)
        {
            var requested = kbPatches?.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList() ?? [];
            if (requested.Count == 0) return Failure("NoMatchingUpdates", "Keine KB-/Update-IDs zur Deinstallation angegeben.");
            var available = WindowsUpdateSearcher("IsInstalled=1");
            if (available == null) return Failure("SearchFailed", "WUAPI-Suche nach installierten Updates fehlgeschlagen.");

            var selected = new List<IUpdate>();
            var rejected = new List<string>();
            var selectedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int rejectedCount = 0;
            foreach (var id in requested)
            {
                var matches = available.Cast<IUpdate>().Where(x => MatchesRequestedUpdate(x, id)).ToList();
                if (matches.Count == 0) { rejectedCount++; rejected.Add(id + ": installiertes WUAPI-Update nicht gefunden."); continue; }
                foreach (var update in matches)
                {
                    // An update matched by two selectors is seen once. The duplicate is skipped
                    // before the uninstallable check, so it is not rejected twice.
                    if (!selectedKeys.Add(GetUpdateKey(update))) continue;
                    if (!update.IsUninstallable || !update.IsInstalled)
                    { rejectedCount++; rejected.Add(update.Title + ": WUAPI-Deinstallation nicht unterstuetzt."); continue; }
                    selected.Add(update);
                }
            }
            if (selected.Count == 0) return Failure("NoEligibleUpdates", string.Join(Environment.NewLine, rejected));

            // A single BatchOutcome serves as the running total across all uninstall batches.
            var batch = new BatchOutcome();
            var batches = CreateInstallationBatches(selected, true);
            for (int index = 0; index < batches.Count; index++)
            {
                var result = DownloadAndInstallBatch(batches[index], true);
                batch.Succeeded += result.Succeeded;
                batch.Failed += result.Failed;
                batch.RebootRequired |= result.RebootRequired;
                batch.LastResultCode = result.LastResultCode;
                rejected.AddRange(result.Left);
                // A restart stops further batches. Their updates are listed but not added to
                // Failed; they still keep Succeeded below selected.Count. For example, three
                // exclusive updates where the first needs a restart give Succeeded 1 and
                // orcSucceededWithErrors.
                if (result.RebootRequired || result.RebootRequiredBeforeInstallation)
                {
                    for (int remaining = index + 1; remaining < batches.Count; remaining++)
                        foreach (var update in batches[remaining]) rejected.Add(update.Title + ": Deinstallation nach Neustart ausstehend.");
                    break;
                }
            }
            if (batch.RebootRequired) rejected.Add("WUAPI: Neustart zum Abschluss der Deinstallation erforderlich.");
            // Success needs no rejected selector, no failed item and every selected update
            // uninstalled.
            bool ok = rejectedCount == 0 && batch.Failed == 0 && batch.Succeeded == selected.Count;
            return new WindowsUpdateProgressData
            {
                Success = ok,
                WuApiResult = ok ? OperationResultCode.orcSucceeded.ToString() : batch.Succeeded > 0 ? OperationResultCode.orcSucceededWithErrors.ToString() : OperationResultCode.orcFailed.ToString(),
                UpdatesToInstall = string.Join(Environment.NewLine, selected.Select(x => x.Title)),
                UpdatesLeft = string.Join(Environment.NewLine, rejected)
            };
        }

        /// <summary>
        /// A null message becomes an empty string, so UpdatesLeft is never null in failure results.
        /// </summary>
        private static WindowsUpdateProgressData Failure(string code, string left)
        {
            return new WindowsUpdateProgressData { Success = false, WuApiResult = code, UpdatesToInstall = string.Empty, UpdatesLeft = left ?? string.Empty };
        }

        /// <summary>
        /// Builds "UpdateID:Revision", for example "abc:201", so different revisions of one update
        /// get different keys. Without an identity it falls back to the trimmed title.
        /// </summary>
        private static string GetUpdateKey(IUpdate update)
        {
            if (update.Identity != null && !string.IsNullOrWhiteSpace(update.Identity.UpdateID))
                return $"{update.Identity.UpdateID}:{update.Identity.RevisionNumber}";

            return (update.Title ?? string.Empty).Trim();
        }

        /// <summary>
        /// Strips a leading "KB" only when a digit follows, ignoring case. " kb123 " becomes "123",
        /// while "KB" alone, "KBx1" and GUIDs stay unchanged apart from trimming. Null or
        /// whitespace gives an empty string.
        /// </summary>
        private static string NormalizeRequestedId(string? value)
        {
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;
            var normalized = value.Trim();
            if (normalized.StartsWith("KB", StringComparison.OrdinalIgnoreCase) &&
                normalized.Length > 2 && char.IsDigit(normalized[2])) return normalized.Substring(2);
            return normalized;
        }

        /// <summary>
        /// Tries three rules in order: the trimmed selector equals the UpdateID, then the
        /// normalized selector equals a normalized KB article id, then the selector appears in the
        /// title. All three ignore case.
        /// </summary>
        private static bool MatchesRequestedUpdate(IUpdate update, string requested)
        {
            if (update == null || string.IsNullOrWhiteSpace(requested)) return false;
            var normalizedRequested = NormalizeRequestedId(requested);
            if (update.Identity != null && string.Equals(update.Identity.UpdateID, requested.Trim(), StringComparison.OrdinalIgnoreCase))
                return true;
            if (update.KBArticleIDs != null)
                foreach (string? kb in update.KBArticleIDs)
                    if (string.Equals(NormalizeRequestedId(kb), normalizedRequested, StringComparison.OrdinalIgnoreCase)) return true;
            // Bare KB numbers never fall through to title matching. So "KB123" does not match an
            // update titled "...(KB1234)"; its normalized "123" differs from "1234" and the
            // substring test is skipped. Text such as "Defender" matches any title containing it.
            if (Regex.IsMatch(requested.Trim(), @"^(KB)?\d+$", RegexOptions.IgnoreCase)) return false;
            return update.Title != null && update.Title.IndexOf(requested.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Only the normalized UpdateID and each normalized KB id are looked up. Titles are
        /// ignored, so a blacklist entry holding title text never matches.
        /// </summary>
        private static bool IsBlacklisted(IUpdate update, HashSet<string> blacklist)
        {
            if (blacklist == null || blacklist.Count == 0) return false;

            if (update.Identity != null &&
                blacklist.Contains(NormalizeRequestedId(update.Identity.UpdateID)))
                return true;
            if (update.KBArticleIDs != null)
                foreach (string? kb in update.KBArticleIDs)
                    if (blacklist.Contains(NormalizeRequestedId(kb))) return true;

            return false;
        }

        /// <summary>
        /// An update counts as delayed while the days from its LastDeploymentChangeTime to the
        /// compare date are at most UpdateDelayDays. With 7 delay days, 10 days elapsed means not
        /// delayed, and exactly 7 days means still delayed. A change time after the compare date
        /// gives a negative span, which is delayed. A null delay or zero or fewer days never
        /// delays.
        /// </summary>
        private static bool IsDelayed(IUpdate update, WindowsUpdateDelayData delay)
        {
            if (delay == null || delay.UpdateDelayDays <= 0) return false;

            return (delay.UpdateDelayCompareDate - update.LastDeploymentChangeTime).TotalDays <= delay.UpdateDelayDays;
        }

        /// <summary>
        /// Logs one line of metadata per candidate. BrowseOnly is read through the IUpdate3
        /// interface and logged as null when the object does not implement it.
        /// </summary>
        private void LogUpdateMetadata(IUpdate update)
        {
            var behavior = update.InstallationBehavior;
            _logger.LogInformation(
                "WUAPI candidate: Title={Title}, UpdateID={UpdateID}, Revision={Revision}, KBs={KBs}, FeatureUpgrade={Feature}, Action={Action}, AutoSelect={AutoSelect}, BrowseOnly={BrowseOnly}, Downloaded={Downloaded}, EulaAccepted={EulaAccepted}, Impact={Impact}, CanRequireInput={Input}, Reboot={Reboot}",
                update.Title,
                update.Identity?.UpdateID,
                update.Identity?.RevisionNumber,
                update.KBArticleIDs == null ? string.Empty : string.Join(",", update.KBArticleIDs.Cast<string>()),
                IsFeatureUpdate(update),
                update.DeploymentAction,
                update.AutoSelectOnWebSites,
                (update as IUpdate3)?.BrowseOnly,
                update.IsDownloaded,
                update.EulaAccepted,
                behavior?.Impact,
                behavior?.CanRequestUserInput,
                behavior?.RebootBehavior);
            // Only a warning. SelectAndInstall still installs such updates, while
            // IsEligibleSecurityPrerequisite excludes them from prerequisites.
            if (behavior != null && behavior.CanRequestUserInput)
                _logger.LogWarning("WUAPI '{Title}' can request user input. In SYSTEM context, interactive installation may fail (e.g., 0x80240020).", update.Title);
        }

        /// <summary>
        /// True when any category equals UpgradesCategoryId. A null update or missing categories
        /// gives false.
        /// </summary>
        private static bool IsFeatureUpdate(IUpdate update)
        {
            if (update?.Categories == null)
                return false;
            foreach (ICategory? category in update.Categories)
                if (string.Equals(category.CategoryID, UpgradesCategoryId, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Applies the same filters as AllRegular (software type, regular installation action, bulk
        /// feature exclusion, blacklist, delay) but skips the installed and EULA checks. Null means
        /// the search failed, and an empty list means nothing is pending. The operation gate is not
        /// taken here.
        /// </summary>
        public async Task<List<string>> GetPendingFullUpdateTitlesAsync(WindowsUpdateDelayData delay)
        {
            var blacklist = await LoadBlacklistAsync().ConfigureAwait(false);
            var available = WindowsUpdateSearcher(PendingCriteria);
            if (available == null) return null;

            var titles = new List<string>();
            foreach (IUpdate update in available)
            {
                if (update == null || update.Type != UpdateType.utSoftware || update.DeploymentAction != DeploymentAction.daInstallation) continue;
                if (IsFeatureUpdate(update) && !AllowFeatureUpdatesInBulkDeployments) continue;
                if (IsBlacklisted(update, blacklist) || IsDelayed(update, delay)) continue;
                titles.Add(update.Title);
            }
            return titles;
        }

        /// <summary>
        /// These public searches return null when the search failed and a new filtered collection
        /// otherwise. None of them applies blacklist or delay.
        /// </summary>
        public UpdateCollection SearchNotInstalledUpdates()
        {
            return FilterUpdates(WindowsUpdateSearcher(PendingCriteria), x => x.DeploymentAction == DeploymentAction.daInstallation);
        }

        public UpdateCollection SearchNotInstalledUpdatesWithoutOptional()
        {
            return FilterUpdates(WindowsUpdateSearcher(PendingCriteria), x => x.DeploymentAction == DeploymentAction.daInstallation && x.Type == UpdateType.utSoftware);
        }

        public UpdateCollection SearchNotInstalledOptionalUpdates()
        {
            return FilterUpdates(WindowsUpdateSearcher(PendingCriteria), x => x.DeploymentAction == DeploymentAction.daOptionalInstallation);
        }

        public UpdateCollection SearchNotInstalledFeatureUpdates()
        {
            return FilterUpdates(WindowsUpdateSearcher(PendingCriteria), x => IsFeatureUpdate(x));
        }

        private UpdateCollection SearchInstalledUpdates()
        {
            return WindowsUpdateSearcher("IsInstalled=1");
        }

        /// <summary>
        /// A null source is passed through as null, so callers can still tell a failed search from
        /// an empty result.
        /// </summary>
        private static UpdateCollection FilterUpdates (UpdateCollection source, Func<IUpdate, bool> filter)
        {
            if (source == null) return null;

            var collection = new UpdateCollectionClass();
            foreach (IUpdate update in source)
            {
                if (filter(update))
                    collection.Add(update);
            }
            return collection;
        }

        /// <summary>
        /// Makes up to three online searches against the default update server, each in a new
        /// session. Only a non-success result code or the two secure-channel HRESULTs below trigger
        /// a retry. Any other exception or a null result returns null at once. Null always means
        /// failure; an empty collection means the search succeeded with no updates.
        /// </summary>
        private UpdateCollection WindowsUpdateSearcher (string searchString)
        {
            const int maximumAttempts = 3;

            for (int attempt = 1; attempt <= maximumAttempts; attempt++)
            {
                // Checked before every attempt. Returning null during process shutdown makes
                // callers treat the search as failed.
                if (Environment.HasShutdownStarted)
                {
                    _logger.LogWarning(
                        "WUAPI search skipped: process shutdown in progress.");

                    return null;
                }

                try
                {
                    var searcher = new UpdateSessionClass()
                        .CreateUpdateSearcher();

                    searcher.ClientApplicationID = "welreTix.Agent";

                    searcher.ServerSelection =
                        ServerSelection.ssDefault;

                    searcher.Online = true;

                    var timer = Stopwatch.StartNew();

                    _logger.LogInformation(
                        "WUAPI search started: Criteria={Criteria}, ServerSelection={ServerSelection}, Online={Online}",
                        searchString,
                        searcher.ServerSelection,
                        searcher.Online);

                    var result = searcher.Search(searchString);

                    timer.Stop();

                    // A null result is not retried; it is treated as a final failure.
                    if (result == null)
                    {
                        _logger.LogError(
                            "WUAPI search returned NULL: {Criteria}",
                            searchString);

                        return null;
                    }

                    _logger.LogInformation(
                        "WUAPI search completed: Criteria={Criteria}, Code={Result}, Count={Count}, ElapsedMs={ElapsedMs}",
                        searchString,
                        result.ResultCode,
                        result.Updates.Count,
                        timer.ElapsedMilliseconds);

                    if (result.ResultCode !=
                        OperationResultCode.orcSucceeded)
                    {
                        _logger.LogWarning(
                            "WUAPI search result rejected: Criteria={Criteria}, Attempt={Attempt}, ResultCode={ResultCode}, Count={Count}, ElapsedMs={ElapsedMs}",
                            searchString,
                            attempt,
                            result.ResultCode,
                            result.Updates?.Count ?? 0,
                            timer.ElapsedMilliseconds);

                        // The wait grows with the attempt: 2 s after the first, 4 s after the
                        // second. The third failed attempt returns null.
                        if (attempt < maximumAttempts &&
                            !Environment.HasShutdownStarted)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(attempt * 2));
                            continue;
                        }

                        return null;
                    }

                    // Each update is logged inside its own try block. A COM property that throws
                    // on one update costs only that log line, and the search result is still
                    // returned.
                    for (int i = 0; i < result.Updates.Count; i++)
                    {
                        try
                        {
                            IUpdate update = result.Updates[i];

                            _logger.LogInformation(
                                "WUAPI update: Index={Index}, Title={Title}, KBs={KBs}, UpdateId={UpdateId}, Revision={Revision}, Installed={Installed}, Downloaded={Downloaded}, Hidden={Hidden}, DeploymentAction={DeploymentAction}, Type={Type}",
                                i + 1,
                                update.Title,
                                update.KBArticleIDs == null
                                    ? string.Empty
                                    : string.Join(", ",
                                        update.KBArticleIDs.Cast<string>()),
                                update.Identity?.UpdateID,
                                update.Identity?.RevisionNumber,
                                update.IsInstalled,
                                update.IsDownloaded,
                                update.IsHidden,
                                update.DeploymentAction,
                                update.Type);
                        }
                        catch (Exception updateLogEx)
                        {
                            _logger.LogWarning(
                                updateLogEx,
                                "WUAPI update logging failed: Index={Index}",
                                i + 1);
                        }
                    }

                    return result.Updates;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex,
                        "WUAPI search failed: Criteria={Criteria}, HRESULT=0x{HResult:X8}",
                        searchString, ex.HResult);

                    // The second HRESULT is treated exactly like the secure-failure code: both
                    // trigger a retry.
                    bool isSecureChannelError =
                                    ex.HResult == unchecked((int)0x80072F8F) ||  // WINHTTP_E_SECURE_FAILURE
                                    ex.HResult == unchecked((int)0x800704C6);

                    // Errors other than these two codes, and the last attempt, end the search with
                    // null.
                    if (attempt < maximumAttempts && !Environment.HasShutdownStarted)
                    {
                        if (isSecureChannelError)
                        {
                            _logger.LogWarning(
                                "WUAPI secure connection error; retrying search. Attempt={Attempt}, HRESULT=0x{HResult:X8}",
                                attempt,
                                ex.HResult);

                            Thread.Sleep(TimeSpan.FromSeconds(attempt * 2));
                            continue;
                        }
                    }

                    return null;
                }
            }

            return null;
        }
        /// <summary>
        /// Pruefe die wichtigsten dokumentierten Windows-11-Voraussetzungen.
        /// Rueckgabe: true, wenn die lokal pruefbaren Kriterien erfuellt sind.
        /// </summary>
        public static bool CheckWindows11UpgradeRequirements()
        {
            // The checks run in a fixed order and stop at the first failure, printing the reason
            // to the console instead of the logger. Any exception gives false. True means only
            // that these basic checks passed.
            try
            {
                // 1. Betriebssystemversion pruefen
                OperatingSystem os = Environment.OSVersion;
                if (os.Version.Major < 10)
                {
                    Console.WriteLine("Betriebssystem: Windows 10 oder höher ist erforderlich.");
                    return false;
                }

                // 2. RAM pruefen
                double totalMemoryInGB = GetTotalMemoryInGB();
                // Memory is compared in GiB, rounded to two decimals. For example, 8589934592
                // bytes gives 8.00 and passes, while 3.99 fails.
                if (totalMemoryInGB < 4)
                {
                    Console.WriteLine("RAM: Mindestens 4 GB sind erforderlich.");
                    return false;
                }

                // 3. Speicherplatz pruefen (auf dem Laufwerk, auf dem das Betriebssystem installiert ist)
                DriveInfo systemDrive = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory));
                // Compares the total size of the system drive in GiB, not its free space. A
                // 64,000,000,000-byte drive is about 59.6 GiB and fails.
                double totalDiskSpaceInGB = systemDrive.TotalSize / (1024.0 * 1024.0 * 1024.0);
                if (totalDiskSpaceInGB < 64)
                {
                    Console.WriteLine("Speicherplatz: Systemlaufwerk mit mindestens 64 GB Kapazitaet erforderlich.");
                    return false;
                }

                // 4. TPM pruefen (TPM-Version 2.0)
                bool tpmVersionOk = CheckTpmVersion();
                if (!tpmVersionOk)
                {
                    Console.WriteLine("TPM: TPM 2.0 ist erforderlich.");
                    return false;
                }


                // 5. Prozessor: 64-bit OS ist eine notwendige (aber nicht hinreichende) Voraussetzung.
                if (!Environment.Is64BitOperatingSystem)
                {
                    Console.WriteLine("Prozessor: 64-Bit-Architektur ist erforderlich.");
                    return false;
                }

                // This line is printed only after all five checks passed.
                Console.WriteLine("Basispruefung bestanden. CPU-Support, Secure Boot und Setup-Kompatibilitaet muessen separat geprueft werden.");
                
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler bei der Überprüfung der Voraussetzungen: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// TotalPhysicalMemory from the Visual Basic ComputerInfo class is divided by 1024³ as a
        /// double, which gives GiB.
        /// </summary>
        private static double GetTotalMemoryInGB()
        {
            ComputerInfo computerInfo = new ComputerInfo();
            double totalMemoryInBytes = computerInfo.TotalPhysicalMemory;
            return Math.Round(totalMemoryInBytes / (1024 * 1024 * 1024), 2);
        }

        private static double GetFreeDiskSpaceInGB()
        {
            DriveInfo systemDrive = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory));
            double freeDiskSpaceInBytes = systemDrive.AvailableFreeSpace;
            return Math.Round(freeDiskSpaceInBytes / (1024 * 1024 * 1024), 2);
        }

        /// <summary>
        /// Prueft die TPM-Version (WMI: Win32_Tpm.SpecVersion)
        /// </summary>
        private static bool CheckTpmVersion()
        {
            // Queries the TPM WMI class. It returns true as soon as any instance reports a
            // SpecVersion starting with "2.0". Any exception gives false, so a failed query cannot
            // be told apart from a missing TPM 2.0.
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"root\CIMV2\Security\MicrosoftTpm", "SELECT * FROM Win32_Tpm"))
                using (var results = searcher.Get())
                {
                    foreach (ManagementBaseObject tpm in results)
                    {
                        string specVersion = tpm["SpecVersion"]?.ToString();
                        if (!string.IsNullOrEmpty(specVersion) && specVersion.StartsWith("2.0"))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        private async Task<WindowsUpdateProgressData> InitializeWindowsUpdates(
            List<string> kbPatches,
            WindowsUpdateDelayData delay,
            bool featureOnly)
        {
            // Selectors are trimmed, empty entries dropped and duplicates removed ignoring case.
            // For example, [" KB1 ", "kb1", ""] becomes ["KB1"]. The same normalized list decides
            // the checkpoint path.
            var requested = kbPatches
                ?.Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList()
                ?? [];

            _logger.LogInformation(
                "WUAPI selection request: FeatureOnly={FeatureOnly}, RequestedCount={Count}, Requested={Requested}",
                featureOnly,
                requested.Count,
                string.Join(" | ", requested));

            if (requested.Count == 0)
                return Failure("NoMatchingUpdates",
                    "Keine KB-/Update-IDs angegeben.");

            // The checkpoint is read before anything else. Its mere existence sends this request
            // down the feature path.
            string checkpointPath =
                GetUpgradeCheckpointPath(requested);
            var checkpoint =
                ReadUpgradeCheckpoint(checkpointPath);

            var blacklist =
                await LoadBlacklistAsync().ConfigureAwait(false);

            bool treatAsFeatureDeployment =
                featureOnly ||
                requested.Any(IsFeatureUpgradeSelector) ||
                checkpoint != null;
            // The target was already reported installed. Before the restart, the success result is
            // returned again. After it, verification decides: confirmed means the checkpoint is
            // deleted and success reported; verification unavailable means "VerificationPending";
            // not installed means "TargetNotInstalled". The checkpoint stays in that last case, so
            // later calls with the same selectors return the same failure.
            if (checkpoint?.TargetSubmitted == true)
            {
                if (checkpoint.LastRebootRequestedUtc is DateTime checkpointRestartUtc &&
                    !HasBootedAfter(checkpointRestartUtc))
                {
                    return new WindowsUpdateProgressData
                    {
                        Success = true,
                        WuApiResult = "InstalledRestartRequired",
                        UpdatesToInstall = "Requested target installation completed by WUA.",
                        UpdatesLeft = "Neustart zum Abschluss der Zielinstallation erforderlich."
                    };
                }
                // A checkpoint with no recorded restart time skips the wait and is verified at
                // once.
                if (!TryVerifyRequestedUpdates(requested,
                    out var postReboot))
                {
                    return PendingTarget(
                        "VerificationPending",
                        "Windows Update installation verification is temporarily unavailable.");
                }

                if (postReboot)
                {
                    DeleteUpgradeCheckpoint(checkpointPath);
                    return ConfirmedTarget();
                }

                // This failure keeps TargetSubmitted set in the checkpoint, so the same selectors
                // are not installed again by later calls.
                return Failure(
                    "TargetNotInstalled",
                    "Target installation was reported successful by WUA, but is not installed after reboot.");
            }

            // A checkpoint whose target is not yet submitted but which has a restart time comes
            // from a prerequisite round. Until the machine has booted after that time,
            // "WaitingForReboot" is returned and RunAndReportAsync skips the inventory refresh.
            if (checkpoint?.LastRebootRequestedUtc is DateTime rebootUtc &&
                !HasBootedAfter(rebootUtc))
            {
                return new WindowsUpdateProgressData
                {
                    Success = false,
                    WuApiResult = "WaitingForReboot",
                    UpdatesToInstall = string.Empty,
                    UpdatesLeft = "Neustart ausstehend; Zielupdate wird danach erneut geprüft."
                };
            }

            var available =
                WindowsUpdateSearcher(PendingCriteria);

            if (available == null)
            {
                return Failure("SearchFailed",
                    "WUAPI-Suche fehlgeschlagen; Details im Agent-Log.");
            }

            // Verification runs on every call, even without a checkpoint. A requested update that
            // is already installed and no longer pending therefore returns ConfirmedTarget without
            // running the installer and removes any checkpoint.
            if (!TryVerifyRequestedUpdates(requested,
                out var installedAfterReboot))
            {
                return PendingTarget(
                    "VerificationPending",
                    "Installed update verification is unavailable.");
            }

            if (installedAfterReboot)
            {
                DeleteUpgradeCheckpoint(checkpointPath);
                return ConfirmedTarget();
            }

            // A pending update in the Upgrades category that matches a selector also routes the
            // request to the feature path.
            treatAsFeatureDeployment |=
                available.Cast<IUpdate>().Any(update =>
                    IsFeatureUpdate(update) &&
                    requested.Any(id =>
                        MatchesRequestedUpdate(update, id)));

            // A single GUID selector that is missing from the pending list is also routed to the
            // feature path. Installing prerequisites may make it appear; if it never does, the
            // rounds end with "TargetNotAvailable".
            bool directTargetIsAvailableFromMicrosoft =
                requested.Count == 1 &&
                Guid.TryParse(requested[0], out var requestedGuid) &&
                requestedGuid != Guid.Empty &&
                !available.Cast<IUpdate>().Any(update =>
                    MatchesRequestedUpdate(update, requested[0]));

            treatAsFeatureDeployment |=
                directTargetIsAvailableFromMicrosoft;

            // Without the feature path, or with automatic prerequisites disabled, this is a plain
            // selector install with no checkpoint handling.
            if (!treatAsFeatureDeployment ||
                !EnableAutomaticSecurityPrerequisites)
            {
                return SelectAndInstall(
                    available,
                    blacklist,
                    requested,
                    delay,
                    featureOnly ? DeploymentMode.SelectedFeatureOnly : DeploymentMode.Selected);
            }

            return InstallFeatureUpgradeWithPrerequisites(
                available,
                blacklist,
                requested,
                delay,
                featureOnly);
        }

        /// <summary>
        /// Each round finds the matching feature targets among the pending updates. When targets
        /// exist and no eligible prerequisite remains, it installs the target through
        /// SelectAndInstall. Otherwise it installs eligible security or critical prerequisites
        /// batch by batch, recording each in the checkpoint and stopping on failure or restart,
        /// then searches again. After MaximumPrerequisiteRounds rounds it gives up with
        /// "PrerequisiteRoundLimit".
        /// </summary>
        private WindowsUpdateProgressData InstallFeatureUpgradeWithPrerequisites(
            UpdateCollection available,
            HashSet<string> blacklist,
            List<string> requested,
            WindowsUpdateDelayData delay,
            bool featureOnly)
        {
            string checkpointPath =
                GetUpgradeCheckpointPath(requested);

            // A new checkpoint lives only in memory until something is installed. It is written
            // only at the points that call WriteUpgradeCheckpoint, and CreatedUtc marks its
            // creation time.
            var checkpoint =
                ReadUpgradeCheckpoint(checkpointPath) ??
                new UpgradeCheckpoint
                {
                    Requested = requested,
                    CreatedUtc = DateTime.UtcNow
                };

            // Seeded from the checkpoint, so prerequisites installed in earlier runs are not
            // retried even if WUA still lists them as pending.
            var attempted =
                new HashSet<string>(
                    checkpoint.AttemptedUpdateKeys ?? [],
                    StringComparer.OrdinalIgnoreCase);

            var installed = new List<string>();
            // Math.Max keeps at least one round. For example, MaximumPrerequisiteRounds = 0 still
            // searches and tries once.
            int completedRounds = Math.Max(1, MaximumPrerequisiteRounds);
            for (int round = 0; round < completedRounds; round++)
            {
                var featureTargets =
                    available.Cast<IUpdate>()
                        .Where(update =>
                            update != null &&
                            IsFeatureUpdate(update) &&
                            requested.Any(id =>
                                MatchesRequestedUpdate(update, id)))
                        .ToList();

                _logger.LogInformation(
                    "WUAPI upgrade discovery: Round={Round}, Available={Available}, TargetCount={Targets}, Attempted={Attempted}",
                    round + 1,
                    available.Count,
                    featureTargets.Count,
                    attempted.Count);

                if (featureTargets.Count > 0)
                {
                    // This check applies blacklist and delay but not EULA acceptance. A
                    // prerequisite that is skipped below only for its EULA still sends control
                    // into the prerequisite code, where the branch at 1931 then installs the
                    // target.
                    bool hasEligiblePrerequisites =
                        available.Cast<IUpdate>().Any(update =>
                            update != null &&
                            IsEligibleSecurityPrerequisite(update) &&
                            !attempted.Contains(GetUpdateKey(update)) &&
                            !IsBlacklisted(update, blacklist) &&
                            !IsDelayed(update, delay));

                    if (!hasEligiblePrerequisites)
                    {
                        var targetResult = SelectAndInstall(
                            available,
                            blacklist,
                            requested,
                            delay,
                            featureOnly ? DeploymentMode.SelectedFeatureOnly : DeploymentMode.Selected);

                        if (targetResult.Success)
                        {
                            // On success the target entries are recorded, avoiding duplicates by
                            // UpdateID, and the checkpoint is written. When no restart is needed
                            // it is deleted right after being written. A failed target result
                            // returns without touching the checkpoint.
                            checkpoint.TargetSubmitted = true;
                            if (targetResult.WuApiResult == "InstalledRestartRequired")
                                checkpoint.LastRebootRequestedUtc = DateTime.UtcNow;
                            foreach (var target in featureTargets)
                            {
                                if (!checkpoint.InstalledUpdates.Any(item =>
                                    string.Equals(item.UpdateId,
                                        target.Identity?.UpdateID,
                                        StringComparison.OrdinalIgnoreCase)))
                                {
                                    checkpoint.InstalledUpdates.Add(new()
                                    {
                                        UpdateId = target.Identity?.UpdateID ?? string.Empty,
                                        Revision = target.Identity?.RevisionNumber ?? 0,
                                        Title = target.Title ?? string.Empty,
                                        KbArticleIds = target.KBArticleIDs == null
                                            ? []
                                            : target.KBArticleIDs.Cast<string>()
                                                .Select(kb => "KB" + NormalizeRequestedId(kb))
                                                .Distinct(StringComparer.OrdinalIgnoreCase)
                                                .ToList(),
                                        IsTarget = true,
                                        Result = targetResult.WuApiResult ?? string.Empty,
                                        RebootRequired = targetResult.WuApiResult == "InstalledRestartRequired",
                                        InstalledUtc = DateTime.UtcNow
                                    });
                                }
                            }
                            checkpoint.AttemptedUpdateKeys =
                                attempted.ToList();
                            WriteUpgradeCheckpoint(checkpointPath, checkpoint);
                            // Only a restart-required target keeps its checkpoint. The next call
                            // then takes the TargetSubmitted path in InitializeWindowsUpdates.
                            if (targetResult.WuApiResult != "InstalledRestartRequired")
                                DeleteUpgradeCheckpoint(checkpointPath);
                        }
                        return targetResult;
                    }
                }

                var candidates =
                    available.Cast<IUpdate>()
                        .Where(update =>
                            update != null &&
                            IsEligibleSecurityPrerequisite(update) &&
                            !attempted.Contains(GetUpdateKey(update)))
                        .ToList();

                var prerequisites = new List<IUpdate>();

                foreach (var update in candidates)
                {
                    try
                    {
                        if (IsBlacklisted(update, blacklist) || IsDelayed(update, delay))
                        {
                            _logger.LogWarning(
                                "WUAPI prerequisite rejected by policy: Title={Title}, UpdateId={UpdateId}",
                                update.Title,
                                update.Identity?.UpdateID);

                            continue;
                        }

                        if (!update.EulaAccepted)
                        {
                            if (!AcceptEulaForApprovedDeployments)
                            {
                                _logger.LogWarning(
                                    "WUAPI prerequisite requires EULA approval: {Title}",
                                    update.Title);

                                continue;
                            }

                            update.AcceptEula();
                        }

                        prerequisites.Add(update);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex,
                            "WUAPI prerequisite eligibility failed: {Title}",
                            update.Title);
                    }
                }

                // Reached when every eligible prerequisite was dropped for policy or EULA reasons.
                // Unlike the branch above, no target entries are recorded and the checkpoint is
                // written only when a restart is required; otherwise any existing checkpoint is
                // left as it is.
                if (prerequisites.Count == 0 && featureTargets.Count > 0)
                {
                    var targetResult = SelectAndInstall(
                        available,
                        blacklist,
                        requested,
                        delay,
                        featureOnly ? DeploymentMode.SelectedFeatureOnly : DeploymentMode.Selected);
                    if (targetResult.Success && targetResult.WuApiResult == "InstalledRestartRequired")
                    {
                        checkpoint.TargetSubmitted = true;
                        checkpoint.LastRebootRequestedUtc = DateTime.UtcNow;
                        WriteUpgradeCheckpoint(checkpointPath, checkpoint);
                    }
                    return targetResult;
                }

                // No target and no installable prerequisite gives a result that is not final,
                // "TargetNotAvailable". Nothing is written to the checkpoint on this path.
                if (prerequisites.Count == 0)
                {
                    _logger.LogWarning(
                        "WUAPI upgrade blocked: no additional eligible security prerequisites. Requested={Requested}",
                        string.Join(" | ", requested));

                    return PendingTarget(
                        "TargetNotAvailable",
                        "Zielupdate ist noch nicht verfügbar; keine zulässigen Vorupdates mehr vorhanden.");
                }

                var batches = CreateInstallationBatches(prerequisites);

                foreach (var batchUpdates in batches)
                {
                    var outcome =
                        DownloadAndInstallBatch(batchUpdates);

                    _logger.LogInformation(
                        "WUAPI prerequisite batch: Round={Round}, Succeeded={Succeeded}, Failed={Failed}, RebootRequired={Reboot}, HRESULT=0x{HResult:X8}",
                        round + 1,
                        outcome.Succeeded,
                        outcome.Failed,
                        outcome.RebootRequired,
                        outcome.HResult);

                    // A failed or blocked prerequisite batch ends the whole deployment. This batch
                    // is not recorded, but batches installed earlier in this round are already
                    // saved in the checkpoint.
                    if (outcome.Failed > 0 ||
                        outcome.RebootRequiredBeforeInstallation)
                    {
                        return Failure(
                            "PrerequisiteFailed",
                            string.Join(Environment.NewLine, outcome.Left));
                    }

                    // Even a successful prerequisite is recorded, so a later
                    // periodic run cannot reinstall identical vendor payloads.
                    foreach (var pendingUpdate in batchUpdates)
                    {
                        attempted.Add(GetUpdateKey(pendingUpdate));
                        installed.Add(pendingUpdate.Title);
                        // Every update in the batch is recorded with the batch-wide result and
                        // restart flag from CaptureInstalledUpdate.
                        checkpoint.InstalledUpdates.Add(CaptureInstalledUpdate(pendingUpdate, isTarget: false, outcome));
                    }
                    checkpoint.AttemptedUpdateKeys = attempted.ToList();
                    // Saving after each batch means a crash or stop before later batches still
                    // leaves the finished ones marked as attempted.
                    WriteUpgradeCheckpoint(checkpointPath, checkpoint);

                    // Reboot is an installation step, not a downloader exception.
                    // Persist the successfully installed prerequisite and return
                    // control to the Agent's normal restart scheduling.
                    if (outcome.RebootRequired)
                    {
                        checkpoint.AttemptedUpdateKeys = attempted.ToList();
                        checkpoint.RoundsCompleted += round + 1;
                        // This time drives the "WaitingForReboot" early return in
                        // InitializeWindowsUpdates until HasBootedAfter reports a boot after it.
                        checkpoint.LastRebootRequestedUtc = DateTime.UtcNow;
                        WriteUpgradeCheckpoint(checkpointPath, checkpoint);
                        _logger.LogInformation(
                                "WUAPI upgrade paused for reboot: Checkpoint={Checkpoint}, Requested={Requested}",
                                checkpointPath, string.Join(" | ", requested));

                        return new WindowsUpdateProgressData
                        {
                            Success = false,
                            WuApiResult = "WaitingForReboot",
                            UpdatesToInstall = string.Join(
                                Environment.NewLine,
                                installed),
                            UpdatesLeft =
                                "Vorbereitende Sicherheitsupdates installiert. Neustart erforderlich; danach Deployment erneut ausführen."
                        };
                    }
                }

                // Searching again after each round lets newly offered updates, including the
                // target that the prerequisites unlocked, appear in the next round.
                available = WindowsUpdateSearcher(PendingCriteria);

                if (available == null)
                {
                    return Failure(
                        "SearchFailed",
                        "WUAPI-Suche nach Vorupdates fehlgeschlagen.");
                }
            }

            // The attempted keys are saved before giving up, so the next run continues without
            // repeating installed prerequisites.
            checkpoint.AttemptedUpdateKeys = attempted.ToList();
            WriteUpgradeCheckpoint(checkpointPath, checkpoint);

            return Failure(
                "PrerequisiteRoundLimit",
                "Maximale Anzahl der vorbereitenden Update-Runden erreicht; Deployment später erneut ausführen.");
        }

        /// <summary>
        /// Substring checks that ignore case. "Windows 11, version 24H2" and "Feature Update to
        /// Windows 11" give true, "KB123456" gives false. Only these fixed strings count, so any
        /// other release name needs another route to the feature path.
        /// </summary>
        private static bool IsFeatureUpgradeSelector(string selector)
        {
            return !string.IsNullOrWhiteSpace(selector) &&
                (selector.Contains("26H2", StringComparison.OrdinalIgnoreCase) ||
                 selector.Contains("25H2", StringComparison.OrdinalIgnoreCase) ||
                 selector.Contains("24H2", StringComparison.OrdinalIgnoreCase) ||
                 selector.Contains("Feature Update", StringComparison.OrdinalIgnoreCase) ||
                 selector.Contains("Funktionsupdate", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A prerequisite must be a software update that is not installed, not a feature update,
        /// have a regular installation action and be unable to request user input. It must also
        /// belong to the security or the critical category.
        /// </summary>
        private static bool IsEligibleSecurityPrerequisite(IUpdate update)
        {
            if (update == null ||
                update.Type != UpdateType.utSoftware ||
                update.IsInstalled ||
                IsFeatureUpdate(update) ||
                update.DeploymentAction != DeploymentAction.daInstallation ||
                (update.InstallationBehavior?.CanRequestUserInput ?? false))
                return false;

            if (update.Categories == null)
                return false;

            return update.Categories.Cast<ICategory>().Any(category =>
                string.Equals(category.CategoryID, SecurityUpdatesCategoryId,
                    StringComparison.OrdinalIgnoreCase) ||
                string.Equals(category.CategoryID, CriticalUpdatesCategoryId,
                    StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Sorts the selectors ignoring case and joins them with "|", so ["KB2", "kb1"] and ["kb1",
        /// "KB2"] give the same file. The hash is case-sensitive, however, so "KB1" and "kb1" in
        /// separate calls lead to different checkpoints.
        /// </summary>
        private static string GetUpgradeCheckpointPath(
            List<string> requested)
        {
            string directory = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonApplicationData),
                "welreTix",
                "WindowsUpdateState");

            string targetIdentity = string.Join(
                "|",
                requested.OrderBy(value => value, StringComparer.OrdinalIgnoreCase));

            // The SHA-256 hash turns any selector list into a fixed 64-character uppercase hex
            // file name without path-unsafe characters.
            byte[] hash = SHA256.HashData(
                Encoding.UTF8.GetBytes(targetIdentity));

            return Path.Combine(
                directory,
                Convert.ToHexString(hash) + ".json");
        }

        /// <summary>
        /// Syncs update history first, which may send new history items to the server. It then
        /// builds the inventory and stores it in the local cache through UpdateActualCache; no
        /// server call sends the inventory itself. Returns false when the inventory could not be
        /// built.
        /// </summary>
        public async Task<bool> UpdateDeviceInfoInDatabase()
        {
            var updateInfo = new DeviceWindowsUpdateInfo();
            updateInfo.DeviceId = GlobalData.DeviceId;

            SyncWindowsUpdateHistoryChanges();

            var updates = GetUpdatesJsonString();
            if (updates == null)
            {
                _logger.LogWarning("Windows Update cache refresh skipped: update search/history failed.");
                return false;
            }
            if (updates != null)
            {
                updateInfo.InstalledUpdatesJson = updates.InstalledUpdatesJson;
                updateInfo.NotInstalledUpdatesJson = updates.NotInstalledUpdatesJson;
                updateInfo.RecurringUpdatesJson = updates.NotInstalledRecurringUpdatesJson;
                updateInfo.OptionalUpdatesJson = updates.OptionalNotInstalledUpdatesJson;
            }
            updateInfo.Windows11UpdateCheck = GlobalData.Windows11UpgradeCheck;
            if (GlobalData.Windows11UpgradeCheckData != null)
            {
                string windows11Json = JsonConvert.SerializeObject(GlobalData.Windows11UpgradeCheckData);
                updateInfo.Windows11UpdateCheckJson = windows11Json;
            }

            GlobalData.CurrentLocalCache.UpdateActualCache(cache =>
            {
                // The new info object has no pending deployment of its own, so the value from the
                // previous cache entry is copied over before the entry is replaced.
                updateInfo.PendingWindowsUpdateDeployment = cache.LocalWindowsUpdateInfo?.PendingWindowsUpdateDeployment;
                cache.LocalWindowsUpdateInfo = updateInfo;
            });

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Builds the same inventory as UpdateDeviceInfoInDatabase but sends it to the server and
        /// returns the server's acknowledgement. Unlike the cache path, a missing Windows 11 check
        /// gives an empty string instead of leaving the field unset. Exceptions give false.
        /// </summary>
        public async Task<bool> SynchronizeInventoryAsync()
        {
            try
            {
                SyncWindowsUpdateHistoryChanges();
                var updates = GetUpdatesJsonString();
                if (updates == null)
                {
                    _logger.LogWarning("Windows Update inventory synchronization deferred: WUA inventory unavailable.");
                    return false;
                }
                var info = new DeviceWindowsUpdateInfo
                {
                    DeviceId = GlobalData.DeviceId,
                    InstalledUpdatesJson = updates.InstalledUpdatesJson,
                    NotInstalledUpdatesJson = updates.NotInstalledUpdatesJson,
                    OptionalUpdatesJson = updates.OptionalNotInstalledUpdatesJson,
                    RecurringUpdatesJson = updates.NotInstalledRecurringUpdatesJson,
                    Windows11UpdateCheck = GlobalData.Windows11UpgradeCheck,
                    Windows11UpdateCheckJson = GlobalData.Windows11UpgradeCheckData == null
                        ? string.Empty
                        : JsonConvert.SerializeObject(GlobalData.Windows11UpgradeCheckData)
                };
                bool acknowledged = await GlobalData.Connection.UpdateDeviceWindowsUpdateInfo(info)
                    .ConfigureAwait(false);
                if (!acknowledged)
                    _logger.LogWarning("Windows Update inventory synchronization was not acknowledged.");
                return acknowledged;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Windows Update inventory synchronization failed.");
                return false;
            }
        }
        /// <summary>
        /// Starts the system Windows Update client with its interactive-scan argument and returns
        /// at once without waiting. It throws when the executable is missing or fails to start.
        /// </summary>
        public void StartInteractiveScan()
        {
            string path = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.Windows),
                "System32",
                "UsoClient.exe");

            if (!File.Exists(path))
            {
                throw new FileNotFoundException(
                    "The Windows Update client executable was not found.",
                    path);
            }

            var startInfo = new ProcessStartInfo
            {
                FileName = path,
                Arguments = "StartInteractiveScan",
                UseShellExecute = false,
                CreateNoWindow = true
            };

            // Disposing the Process object only releases its handle. The started scan keeps
            // running.
            using var process = new Process { StartInfo = startInfo };

            if (!process.Start())
            {
                throw new InvalidOperationException(
                    "Failed to start the Windows Update scan process.");
            }
        }

        /// <summary>
        /// Builds four JSON lists: installed updates from history, and pending updates split into
        /// recurring, optional and regular ones. It then reconciles restart-pending cache entries,
        /// removes duplicates and serializes. Returns null when either the pending search or the
        /// history read fails, so callers keep the previous inventory.
        /// </summary>
        private WindowsUpdateJsonStrings GetUpdatesJsonString()
        {
            var notInstalledUpdates = new List<WindowsUpdateData>();
            var installedUpdates = GetInstalledUpdatesFromHistory();
            var recurringUpdates = new List<WindowsUpdateData>();
            var optionalUpdates = new List<WindowsUpdateData>();
            List<string> notInstalledKbIds = new List<string>();
            var searchString = "IsInstalled = 0 And DeploymentAction=*";

            var uns = WindowsUpdateSearcher(searchString);
            if (uns == null || installedUpdates == null)
            {
                return null;
            }
            if (uns != null)
                foreach (IUpdate update in uns)
                {
                    var windowsUpdate = BuildWindowsUpdateData(update);
                    if (windowsUpdate == null)
                        continue;
                    if (notInstalledKbIds.Contains(windowsUpdate.UpdateKbId, StringComparer.OrdinalIgnoreCase))
                        windowsUpdate.UpdateIsRunning = true;
                    // Only the first KB article id is tested, and the recurring check comes before
                    // the optional one. A recurring update with an optional action therefore lands
                    // in the recurring list.
                    if (IsRecurringUpdate(update.KBArticleIDs?.Count > 0 ? "KB" + update.KBArticleIDs[0] : null))
                        recurringUpdates.Add(windowsUpdate);
                    else if (windowsUpdate.DeploymentAction == DeploymentAction.daOptionalInstallation)
                        optionalUpdates.Add(windowsUpdate);
                    else
                        notInstalledUpdates.Add(windowsUpdate);
                }
            // The extra installed search runs only when the cache holds restart-pending entries.
            // Otherwise confirmedInstalledIds stays empty.
            var cachedRestartPending =
                GlobalData.CurrentLocalCache.ActualDeviceCache?
                    .InstalledUpdateWaitingOnRestartData is { Count: > 0 };

            var confirmedInstalledInventory =
                cachedRestartPending
                    ? WindowsUpdateSearcher("IsInstalled=1")
                    : null;

            var confirmedInstalledIds = confirmedInstalledInventory == null
                ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                : new HashSet<string>(
                    confirmedInstalledInventory
                        .Cast<IUpdate>()
                        .Where(update => update?.Identity?.UpdateID != null)
                        .Select(update => update.Identity.UpdateID),
                    StringComparer.OrdinalIgnoreCase);

            GlobalData.CurrentLocalCache.UpdateActualCache(cache =>
            {
                var pendingRestart = cache.InstalledUpdateWaitingOnRestartData;

                if (pendingRestart == null || pendingRestart.Count == 0)
                    return;

                // A restart-pending entry is cleared once its UpdateKbId (an UpdateID for entries
                // built by BuildWindowsUpdateData) appears in the installed search. This is how
                // the cache drops entries after the restart has finished the install.
                var verifiedInstalled = pendingRestart
                    .Where(item => confirmedInstalledIds.Contains(item.UpdateKbId))
                    .ToList();

                foreach (var item in verifiedInstalled)
                {
                    _logger.LogInformation(
                        "WUAPI restart-pending cache cleared: UpdateId={UpdateId}",
                        item.UpdateKbId);
                }

                // Except uses default equality. The verified items are the same object references
                // taken from pendingRestart, so exactly those are removed.
                cache.InstalledUpdateWaitingOnRestartData = pendingRestart
                    .Except(verifiedInstalled)
                    .ToList();

                // The COM collection is rebuilt to keep only updates whose UpdateID is still in
                // the data list, so both restart-pending lists stay aligned.
                if (cache.InstalledUpdateWaitingOnRestart != null)
                {
                    var waitingCollection = new UpdateCollectionClass();
                    foreach (IUpdate update in cache.InstalledUpdateWaitingOnRestart)
                    {
                        if (cache.InstalledUpdateWaitingOnRestartData.Any(p =>
                            string.Equals(p.UpdateKbId, update.Identity?.UpdateID, StringComparison.OrdinalIgnoreCase)))
                        {
                            waitingCollection.Add(update);
                        }
                    }
                    cache.InstalledUpdateWaitingOnRestart = waitingCollection;
                }

                // Remove restart-pending from installed list
                foreach (var item in cache.InstalledUpdateWaitingOnRestartData)
                {
                    // Items still waiting for a restart are removed from the installed list by id
                    // and added to the not-installed list unless one of the three pending lists
                    // already holds them. UpdateInstalled is set to false on the cached object
                    // itself.
                    installedUpdates.RemoveAll(q =>
                        string.Equals(q.UpdateKbId, item.UpdateKbId, StringComparison.OrdinalIgnoreCase));
                    // Also ensure it's in not-installed
                    if (!notInstalledUpdates.Any(r => string.Equals(r.UpdateKbId, item.UpdateKbId, StringComparison.OrdinalIgnoreCase))
                        && !optionalUpdates.Any(s => string.Equals(s.UpdateKbId, item.UpdateKbId, StringComparison.OrdinalIgnoreCase))
                        && !recurringUpdates.Any(t => string.Equals(t.UpdateKbId, item.UpdateKbId, StringComparison.OrdinalIgnoreCase)))
                    {
                        item.UpdateInstalled = false;
                        notInstalledUpdates.Add(item);
                    }
                }
            });

            // Re-read restart-pending IDs after cache update for JSON annotation
            var restartPendingIds = new HashSet<string>(
                GlobalData.CurrentLocalCache.ActualDeviceCache?.InstalledUpdateWaitingOnRestartData?
                    .Where(item => !string.IsNullOrWhiteSpace(item.UpdateKbId))
                    .Select(item => item.UpdateKbId)
                ?? Enumerable.Empty<string>(),
                StringComparer.OrdinalIgnoreCase);

            // Each list is reduced to one entry per UpdateKbId and title and sorted, so repeated
            // runs produce stable JSON for the same inventory.
            installedUpdates = NormalizeUpdateList(installedUpdates);
            notInstalledUpdates = NormalizeUpdateList(notInstalledUpdates);
            recurringUpdates = NormalizeUpdateList(recurringUpdates);
            optionalUpdates = NormalizeUpdateList(optionalUpdates);

            return new WindowsUpdateJsonStrings
            {
                InstalledUpdatesJson = SerializeUpdateList(installedUpdates),
                NotInstalledUpdatesJson = SerializeUpdateListWithPendingRestart(notInstalledUpdates, restartPendingIds),
                NotInstalledRecurringUpdatesJson = SerializeUpdateListWithPendingRestart(recurringUpdates, restartPendingIds),
                OptionalNotInstalledUpdatesJson = SerializeUpdateListWithPendingRestart(optionalUpdates, restartPendingIds)
            };
        }

        /// <summary>
        /// UpdateKbId prefers the UpdateID and falls back to "KB" plus the first KB article id.
        /// UpdateRestart is true when the update always requires or may request a restart.
        /// </summary>
        private WindowsUpdateData BuildWindowsUpdateData(IUpdate update)
        {
            if (update == null)
                return null;

            var data = new WindowsUpdateData
            {
                UpdateTitle = update.Title,
                UpdateDownloaded = update.IsDownloaded,
                UpdateInstalled = update.IsInstalled,
                UpdateURL = update.SupportUrl,
                UpdateDescription = update.Description,
                UpdateUninstallable = update.IsUninstallable,
                LastDeploymentChangeTime = update.LastDeploymentChangeTime,
                DeploymentAction = update.DeploymentAction
            };
            // The else branch runs only without an identity or with a null UpdateID. An empty
            // UpdateID is kept as it is.
            if (update.Identity != null && update.Identity.UpdateID != null)
            {
                data.UpdateKbId = update.Identity.UpdateID;
            }
            else if (update.KBArticleIDs != null && update.KBArticleIDs.Count > 0)
            {
                data.UpdateKbId = "KB" + update.KBArticleIDs[0];
            }

            if (string.IsNullOrWhiteSpace(data.UpdateKbId) && update.Identity != null)
            {
                data.UpdateKbId = update.Identity.UpdateID;
            }

            if (update.InstallationBehavior != null)
            {
                data.UpdateRestart = update.InstallationBehavior.RebootBehavior == InstallationRebootBehavior.irbAlwaysRequiresReboot
                                     || update.InstallationBehavior.RebootBehavior == InstallationRebootBehavior.irbCanRequestReboot;
            }

            if (data.UpdateURL == "https://support.microsoft.com/?LN=de-de" ||
                data.UpdateURL == "http://support.microsoft.com")
            {
                if (!string.IsNullOrWhiteSpace(data.UpdateKbId) &&
                    data.UpdateKbId.StartsWith("KB", StringComparison.OrdinalIgnoreCase))
                {
                    data.UpdateURL = "https://support.microsoft.com/help/" + data.UpdateKbId.Substring(2);
                }
            }

            return data;
        }

        /// <summary>
        /// Replays the history from oldest to newest, keyed by KB and title. A successful install
        /// (with or without errors) sets the entry, and a successful uninstall removes it, so the
        /// map keeps updates whose last successful operation was an install. Failed entries are
        /// ignored. Install, uninstall, install again leaves one entry dated at the reinstall.
        /// Returns null on any exception and an empty list when the history is empty.
        /// </summary>
        private List<WindowsUpdateData> GetInstalledUpdatesFromHistory()
        {
            var installedUpdates = new List<WindowsUpdateData>();

            try
            {
                var updateSession = new UpdateSessionClass();
                var updateSearcher = updateSession.CreateUpdateSearcher();
                int entryCount = updateSearcher.GetTotalHistoryCount();
                if (entryCount <= 0)
                    return installedUpdates;
                IUpdateHistoryEntryCollection entryCollection = updateSearcher.QueryHistory(0, entryCount);

                var historyEntries = new List<IUpdateHistoryEntry>();
                for (int index = 0; index < entryCollection.Count; index++)
                    historyEntries.Add(entryCollection[index]);

                // Sorting by date makes the latest operation win, whatever order QueryHistory
                // returned.
                historyEntries = historyEntries
                    .OrderBy(x => x.Date)
                    .ToList();

                var latestByUpdate =
                    new Dictionary<string, WindowsUpdateData>(StringComparer.OrdinalIgnoreCase);

                foreach (IUpdateHistoryEntry update in historyEntries)
                {
                    if (update is null) continue;

                    string title = update.Title?.Trim();
                    if (string.IsNullOrWhiteSpace(title)) continue;

                    string kb = ExtractKbFromTitle(title);

                    string key =
                        BuildInstalledUpdateKey(kb, title);

                    // orcSucceededWithErrors counts as installed here, although SelectAndInstall
                    // treats that code as a failure for an item.
                    if ((update.ResultCode == OperationResultCode.orcSucceeded ||
                          update.ResultCode == OperationResultCode.orcSucceededWithErrors) &&
                        update.Operation == tagUpdateOperation.uoInstallation)
                    {
                        latestByUpdate[key] = new WindowsUpdateData
                        {
                            UpdateTitle = title,
                            UpdateInstalled = true,
                            UpdateDownloaded = true,
                            UpdateURL = update.SupportUrl,
                            UpdateKbId =
                                !string.IsNullOrWhiteSpace(
                                    update.UpdateIdentity?.UpdateID)
                                ? update.UpdateIdentity.UpdateID
                                : string.IsNullOrWhiteSpace(kb)
                                    ? key
                                    : kb,
                            UpdateRestart = false,
                            UpdateUninstallable = false,
                            UpdateIsRunning = false,
                            LastDeploymentChangeTime = update.Date,
                            DeploymentAction = DeploymentAction.daInstallation
                        };
                    }
                    else if ((update.ResultCode == OperationResultCode.orcSucceeded ||
                              update.ResultCode == OperationResultCode.orcSucceededWithErrors) &&
                             update.Operation == tagUpdateOperation.uoUninstallation)
                    {
                        // Removal uses the same KB-and-title key, so an uninstall removes only an
                        // install recorded under the same title.
                        latestByUpdate.Remove(key);
                    }
                }

                installedUpdates = latestByUpdate.Values.ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "GetInstalledUpdatesFromHistory failed (HRESULT=0x{HResult:X8}).",
                    ex.HResult);
                return null;
            }

            return installedUpdates;
        }

        /// <summary>
        /// KB part upper-cased, title lower-cased. For example, ("kb5", " Foo Update ") gives
        /// "KB5|foo update".
        /// </summary>
        private static string BuildInstalledUpdateKey(string kb, string title)
        {
            return ((kb ?? string.Empty).Trim().ToUpperInvariant()) + "|" +
                   ((title ?? string.Empty).Trim().ToLowerInvariant());
        }

        /// <summary>
        /// Keeps the first item for each UpdateKbId and title pair, ignoring case. It sorts by id,
        /// then title, then change time. Null input gives an empty list.
        /// </summary>
        private static List<WindowsUpdateData> NormalizeUpdateList(IEnumerable<WindowsUpdateData> updates)
        {
            if (updates == null)
                return [];

            return updates
                .Where(x => x != null)
                .GroupBy(x => x.UpdateKbId + "|" + x.UpdateTitle, StringComparer.OrdinalIgnoreCase)
                .Select(x => x.First())
                .OrderBy(x => x.UpdateKbId, StringComparer.OrdinalIgnoreCase)
                .ThenBy(x => x.UpdateTitle, StringComparer.OrdinalIgnoreCase)
                .ThenBy(x => x.LastDeploymentChangeTime)
                .ToList();
        }

        /// <summary>
        /// An empty or null list gives an empty string rather than "[]", so consumers see no JSON
        /// at all when there is nothing to report.
        /// </summary>
        private static string SerializeUpdateList(List<WindowsUpdateData> updates)
        {
            if (updates == null || updates.Count == 0)
                return string.Empty;

            return JsonConvert.SerializeObject(updates);
        }

        /// <summary>
        /// Only items whose UpdateKbId is in the set get a "PendingRestart": true property. All
        /// others lack the property entirely.
        /// </summary>
        private static string SerializeUpdateListWithPendingRestart(
            List<WindowsUpdateData> updates, HashSet<string> restartPendingIds)
        {
            if (updates == null || updates.Count == 0)
                return string.Empty;

            var jArray = new JArray();
            foreach (var u in updates)
            {
                var obj = JObject.FromObject(u);
                if (restartPendingIds.Contains(u.UpdateKbId))
                    obj["PendingRestart"] = true;
                jArray.Add(obj);
            }
            return jArray.ToString(Formatting.None);
        }

        /// <summary>
        /// Exact, case-insensitive match against three fixed KB identifiers. The caller adds the
        /// "KB" prefix to the first article id before calling.
        /// </summary>
        private static bool IsRecurringUpdate(string kbId)
        {
            if (string.IsNullOrWhiteSpace(kbId))
                return false;

            return kbId.Equals("KB2267602", StringComparison.OrdinalIgnoreCase)
                || kbId.Equals("KB2461484", StringComparison.OrdinalIgnoreCase)
                || kbId.Equals("KB4052623", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A missing file, any read or parse error, or null content all leave an empty list. Errors
        /// are only logged.
        /// </summary>
        public void LoadWindowsUpdateHistorySyncData()
        {
            try
            {
                if (!File.Exists(GlobalData.PATH_AGENT_WINDOWS_UPDATE_HISTORY))
                {
                    WindowsUpdateHistorySyncList = new List<WindowsUpdateHistorySyncData>();
                    return;
                }

                var serializer =
                    new XmlSerializer(typeof(List<WindowsUpdateHistorySyncData>));

                using (var reader = new StreamReader(GlobalData.PATH_AGENT_WINDOWS_UPDATE_HISTORY))
                {
                    WindowsUpdateHistorySyncList =
                        (List<WindowsUpdateHistorySyncData>)serializer.Deserialize(reader);
                }

                if (WindowsUpdateHistorySyncList == null)
                    WindowsUpdateHistorySyncList = new List<WindowsUpdateHistorySyncData>();
            }
            catch (Exception ex)
            {
                _logger.LogError("LoadWindowsUpdateHistorySyncData: " + ex.ToString());
                WindowsUpdateHistorySyncList = new List<WindowsUpdateHistorySyncData>();
            }
        }

        /// <summary>
        /// Writes the XML straight over the existing file, with no temporary copy. Returns false on
        /// error after logging it.
        /// </summary>
        public bool SaveWindowsUpdateHistorySyncData()
        {
            try
            {
                var directory =
                    Path.GetDirectoryName(GlobalData.PATH_AGENT_WINDOWS_UPDATE_HISTORY);

                if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                var serializer =
                    new XmlSerializer(typeof(List<WindowsUpdateHistorySyncData>));

                using (var writer = new StreamWriter(GlobalData.PATH_AGENT_WINDOWS_UPDATE_HISTORY))
                    serializer.Serialize(writer, WindowsUpdateHistorySyncList);

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("SaveWindowsUpdateHistorySyncData: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// On the first run it stores the current history as a baseline and sends nothing. Later
        /// runs send only entries whose SyncKey is unknown, as device change history items, then
        /// merge them into the local list and keep the newest 500. Exceptions are logged and
        /// swallowed, so inventory callers continue either way.
        /// </summary>
        public void SyncWindowsUpdateHistoryChanges()
        {
            try
            {
                const int MaxLocalHistoryEntries = 500;

                // "First run" means only that the file is missing. A file that exists but cannot
                // be read loads as an empty list, so every current entry then counts as new and is
                // sent.
                bool firstRun = !File.Exists(GlobalData.PATH_AGENT_WINDOWS_UPDATE_HISTORY);

                LoadWindowsUpdateHistorySyncData();

                List<WindowsUpdateHistorySyncData> currentEntries =
                    GetCurrentWindowsUpdateHistorySyncData();

                if (currentEntries == null || currentEntries.Count == 0)
                    return;

                // The baseline is taken from currentEntries, which is already sorted newest first,
                // so Take keeps the newest 500.
                if (firstRun)
                {
                    WindowsUpdateHistorySyncList =
                        currentEntries
                            .Take(MaxLocalHistoryEntries)
                            .ToList();

                    SaveWindowsUpdateHistorySyncData();

                    _logger.LogInformation(
                        "Windows Update history: first-run baseline created ({Count} entries).",
                        currentEntries.Count);

                    return;
                }

                var knownKeys = new HashSet<string>(
                    WindowsUpdateHistorySyncList
                        .Where(x => !string.IsNullOrWhiteSpace(x.SyncKey))
                        .Select(x => x.SyncKey),
                    StringComparer.OrdinalIgnoreCase);

                // Entries without a SyncKey can never be matched and are never sent.
                var newEntries = currentEntries
                    .Where(x =>
                        !string.IsNullOrWhiteSpace(x.SyncKey) &&
                        !knownKeys.Contains(x.SyncKey))
                    .ToList();

                if (newEntries.Count == 0)
                    return;

                var historyItems = new List<DeviceChangeHistoryItem>();

                foreach (var entry in newEntries)
                {
                    historyItems.Add(new DeviceChangeHistoryItem
                    {
                        HistoryItemChangeType = GetWindowsUpdateHistoryItemChangeType(entry.Operation),
                        HistoryItemType = HistoryItemType.Software,
                        InsertDate = ConvertWindowsUpdateDateToUtc(entry.Date),
                        Annotation = "Windows Update: " + entry.Title,
                        VersionInfo = BuildWindowsUpdateVersionInfo(entry)
                    });
                }

                // Items with the same type, change, annotation and version text collapse into one.
                // For example, two failed installs of the same title at different times are sent
                // once, yet both sync keys become known below.
                historyItems = historyItems
                    .GroupBy(x => $"{x.HistoryItemType}|{x.HistoryItemChangeType}|{x.Annotation?.Trim()}|{x.VersionInfo?.Trim()}")
                    .Select(g => g.First())
                    .ToList();

                if (historyItems.Count == 0)
                    return;

                GlobalData.Connection.InsertDeviceChangeHistory(historyItems);

                // The new entries become known once the insert call has been made, so they are not
                // offered again on the next run.
                WindowsUpdateHistorySyncList.AddRange(newEntries);

                // Removes duplicates by key, keeps the newest 500 by date and saves the file.
                WindowsUpdateHistorySyncList =
                    WindowsUpdateHistorySyncList
                        .Where(x => !string.IsNullOrWhiteSpace(x.SyncKey))
                        .GroupBy(x => x.SyncKey, StringComparer.OrdinalIgnoreCase)
                        .Select(g => g.First())
                        .OrderByDescending(x => x.Date)
                        .Take(MaxLocalHistoryEntries)
                        .ToList();

                SaveWindowsUpdateHistorySyncData();

                _logger.LogInformation($"SyncWindowsUpdateHistoryChanges: Synced {historyItems.Count} Windows Update history changes.");
            }
            catch (Exception ex)
            {
                _logger.LogError("SyncWindowsUpdateHistoryChanges: " + ex.ToString());
            }
        }
        /// <summary>
        /// Converts up to 500 history entries into sync records, skipping entries without a title.
        /// On an exception the entries read so far are still returned. Duplicates by SyncKey are
        /// removed and the result is sorted newest first.
        /// </summary>
        private List<WindowsUpdateHistorySyncData> GetCurrentWindowsUpdateHistorySyncData()
        {
            var entries = new List<WindowsUpdateHistorySyncData>();

            try
            {
                var updateSession = new UpdateSessionClass();
                var updateSearcher = updateSession.CreateUpdateSearcher();

                int count = updateSearcher.GetTotalHistoryCount();

                if (count <= 0)
                    return entries;

                // Only the first 500 entries, starting at index 0, are read.
                int readCount = Math.Min(count, 500);

                IUpdateHistoryEntryCollection historyCollection =
                    updateSearcher.QueryHistory(0, readCount);

                for (int i = 0; i < historyCollection.Count; i++)
                {
                    IUpdateHistoryEntry item = historyCollection[i];

                    string title = item.Title?.Trim() ?? string.Empty;

                    if (string.IsNullOrWhiteSpace(title))
                        continue;

                    string kb = ExtractKbFromTitle(title);

                    string syncKey =
                        BuildWindowsUpdateHistorySyncKey(item, title);

                    entries.Add(new WindowsUpdateHistorySyncData
                    {
                        SyncKey = syncKey,
                        Title = title,
                        Kb = kb,
                        Date = item.Date,
                        Operation = (int)item.Operation,
                        ResultCode = (int)item.ResultCode,
                        HResult = item.HResult,
                        SupportUrl = item.SupportUrl
                    });
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the partial list falls through to the return below.
                _logger.LogError("GetCurrentWindowsUpdateHistorySyncData: " + ex.ToString());
            }

            // GroupBy keeps the first record per key in read order before the final newest-first
            // sort.
            return entries
                .Where(x => !string.IsNullOrWhiteSpace(x.SyncKey))
                .GroupBy(x => x.SyncKey, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .OrderByDescending(x => x.Date)
                .ToList();
        }

        /// <summary>
        /// Joins the round-trip date, the operation and result enum names, the HRESULT and the
        /// title, then lower-cases everything. The result has the shape
        /// "&lt;date&gt;|uoinstallation|orcsucceeded|0|&lt;title&gt;". Any change in date, result
        /// or title makes a new key.
        /// </summary>
        private static string BuildWindowsUpdateHistorySyncKey(IUpdateHistoryEntry entry, string title)
        {
            return $"{entry.Date:O}|{entry.Operation}|{entry.ResultCode}|{entry.HResult}|{title}".Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Takes the first "KB" followed by digits, ignoring case, and upper-cases it. For example,
        /// "Update (kb123456)" gives "KB123456". No match gives an empty string.
        /// </summary>
        private static string ExtractKbFromTitle(string title)
        {
            Match kbMatch = Regex.Match(title, @"KB\d+", RegexOptions.IgnoreCase);

            if (!kbMatch.Success)
                return string.Empty;

            return kbMatch.Value.ToUpperInvariant();
        }

        /// <summary>
        /// Operation holds the integer value of tagUpdateOperation: 1 is installation, 2 is
        /// uninstallation. For example, Kb "KB123", operation 1 and result 2 give "KB123 /
        /// Installed / Succeeded". Without a KB the prefix is left out.
        /// </summary>
        private static string BuildWindowsUpdateVersionInfo(WindowsUpdateHistorySyncData entry)
        {
            string operationText = entry.Operation switch
            {
                1 => "Installed",
                2 => "Uninstalled",
                _ => "Changed"
            };

            string resultText = GetWindowsUpdateResultText(entry.ResultCode);

            if (!string.IsNullOrWhiteSpace(entry.Kb))
            {
                return $"{entry.Kb} / {operationText} / {resultText}";
            }

            return $"{operationText} / {resultText}";
        }

        private static string GetWindowsUpdateOperationText(int operation)
        {
            return operation switch
            {
                1 => "Installation",
                2 => "Uninstallation",
                3 => "Other",
                _ => "Operation " + operation.ToString()
            };
        }

        /// <summary>
        /// The numbers follow OperationResultCode order from orcNotStarted (0) to orcAborted (5).
        /// Unknown values show as "Result n".
        /// </summary>
        private static string GetWindowsUpdateResultText(int resultCode)
        {
            return resultCode switch
            {
                0 => "NotStarted",
                1 => "InProgress",
                2 => "Succeeded",
                3 => "SucceededWithErrors",
                4 => "Failed",
                5 => "Aborted",
                _ => "Result " + resultCode.ToString()
            };
        }

        /// <summary>
        /// Uses the same operation numbers: 1 (installation) maps to Added, 2 (uninstallation) to
        /// Deleted, anything else to Changed.
        /// </summary>
        private static HistoryItemChangeType GetWindowsUpdateHistoryItemChangeType(int operation)
        {
            return operation switch
            {
                1 => HistoryItemChangeType.Added,
                2 => HistoryItemChangeType.Deleted,
                _ => HistoryItemChangeType.Changed
            };
        }

        private static DateTimeOffset ConvertWindowsUpdateDateToUtc(DateTime date)
        {
            // Windows Update History Daten koennen je nach Provider Local, Utc
            // oder Unspecified liefern. Fuer Timeline/API immer echtes UTC.
            if (date.Kind == DateTimeKind.Utc)
                return new DateTimeOffset(date);

            if (date.Kind == DateTimeKind.Local)
                return new DateTimeOffset(date).ToUniversalTime();

            // An Unspecified time is labelled UTC without shifting it. For example, an Unspecified
            // 12:00 becomes 12:00 +00:00.
            return new DateTimeOffset(DateTime.SpecifyKind(date, DateTimeKind.Utc));
        }
    }
}
