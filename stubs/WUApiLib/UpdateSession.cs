// Stand-in for the Windows Update Agent COM API (WUApiLib interop): the update session and the
// searcher, downloader and installer it creates. They work on the catalogue of the
// WindowsUpdateAgent stand-in: a search filters it by the criteria, a download marks updates
// downloaded, an install or uninstall changes their installed state and writes the history.
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace WUApiLib
{
    public class UpdateSessionClass
    {
        public string ClientApplicationID { get; set; }

        public IUpdateSearcher CreateUpdateSearcher()
        {
            return new UpdateSearcher();
        }

        public IUpdateDownloader CreateUpdateDownloader()
        {
            return new UpdateDownloader();
        }

        public IUpdateInstaller CreateUpdateInstaller()
        {
            return new UpdateInstaller();
        }
    }

    internal static class WuErrors
    {
        public const int WU_E_INVALID_CRITERIA = unchecked((int)0x80240032);
        public const int WU_E_NO_UPDATE = unchecked((int)0x80240024);
        public const int WU_E_UNEXPECTED = unchecked((int)0x80240FFF);
    }

    internal class UpdateSearcher : IUpdateSearcher
    {
        public string ClientApplicationID { get; set; }
        public ServerSelection ServerSelection { get; set; }
        public bool Online { get; set; } = true;

        public ISearchResult Search(string criteria)
        {
            var filter = ParseCriteria(criteria);
            var updates = new UpdateCollectionClass();
            foreach (var update in WindowsUpdateAgent.Search(filter))
                updates.Add(update);
            return new SearchResult(OperationResultCode.orcSucceeded, updates);
        }

        public int GetTotalHistoryCount()
        {
            return WindowsUpdateAgent.QueryHistory(0, int.MaxValue).Count;
        }

        public IUpdateHistoryEntryCollection QueryHistory(int startIndex, int count)
        {
            return new UpdateHistoryEntryCollection(WindowsUpdateAgent.QueryHistory(startIndex, count));
        }

        /// <summary>
        /// Criteria are "Name=Value" clauses joined by "And". Without a DeploymentAction clause only
        /// updates for installation are found; "DeploymentAction=*" finds all.
        /// </summary>
        private static Func<Update, bool> ParseCriteria(string criteria)
        {
            var clauses = new List<Func<Update, bool>>();
            bool actionGiven = false;
            foreach (var clause in Regex.Split(criteria ?? string.Empty, @"\s+and\s+", RegexOptions.IgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(clause))
                    continue;
                var match = Regex.Match(clause.Trim(), @"^(\w+)\s*=\s*'?([^']*)'?$");
                if (!match.Success)
                    throw new COMException("Invalid search criteria: " + clause, WuErrors.WU_E_INVALID_CRITERIA);
                string name = match.Groups[1].Value;
                string value = match.Groups[2].Value.Trim();
                switch (name.ToLowerInvariant())
                {
                    case "isinstalled":
                        bool installed = ParseFlag(value, clause);
                        clauses.Add(x => x.IsInstalled == installed);
                        break;
                    case "ishidden":
                        bool hidden = ParseFlag(value, clause);
                        clauses.Add(x => x.IsHidden == hidden);
                        break;
                    case "browseonly":
                        bool browseOnly = ParseFlag(value, clause);
                        clauses.Add(x => x.BrowseOnly == browseOnly);
                        break;
                    case "deploymentaction":
                        actionGiven = true;
                        if (value != "*")
                        {
                            if (!System.Enum.TryParse("da" + value, true, out DeploymentAction action))
                                throw new COMException("Invalid search criteria: " + clause, WuErrors.WU_E_INVALID_CRITERIA);
                            clauses.Add(x => x.DeploymentAction == action);
                        }
                        break;
                    case "type":
                        if (!System.Enum.TryParse("ut" + value, true, out UpdateType type))
                            throw new COMException("Invalid search criteria: " + clause, WuErrors.WU_E_INVALID_CRITERIA);
                        clauses.Add(x => x.Type == type);
                        break;
                    case "updateid":
                        clauses.Add(x => string.Equals(x.UpdateID, value, StringComparison.OrdinalIgnoreCase));
                        break;
                    default:
                        throw new COMException("Invalid search criteria: " + clause, WuErrors.WU_E_INVALID_CRITERIA);
                }
            }
            if (!actionGiven)
                clauses.Add(x => x.DeploymentAction == DeploymentAction.daInstallation);
            return update => clauses.All(clause => clause(update));
        }

        private static bool ParseFlag(string value, string clause)
        {
            if (value == "0") return false;
            if (value == "1") return true;
            throw new COMException("Invalid search criteria: " + clause, WuErrors.WU_E_INVALID_CRITERIA);
        }
    }

    internal class SearchResult : ISearchResult
    {
        public SearchResult(OperationResultCode resultCode, UpdateCollection updates)
        {
            ResultCode = resultCode;
            Updates = updates;
        }

        public OperationResultCode ResultCode { get; }
        public UpdateCollection Updates { get; }
    }

    internal class UpdateResult : IUpdateDownloadResult, IUpdateInstallationResult
    {
        public OperationResultCode ResultCode { get; set; }
        public int HResult { get; set; }
        public bool RebootRequired { get; set; }
    }

    internal class OperationResult : IDownloadResult, IInstallationResult
    {
        private readonly List<UpdateResult> _items;

        public OperationResult(List<UpdateResult> items)
        {
            _items = items;
            int succeeded = items.Count(x => x.ResultCode == OperationResultCode.orcSucceeded);
            ResultCode = succeeded == items.Count
                ? OperationResultCode.orcSucceeded
                : succeeded > 0 ? OperationResultCode.orcSucceededWithErrors : OperationResultCode.orcFailed;
            RebootRequired = items.Any(x => x.RebootRequired);
        }

        public OperationResultCode ResultCode { get; }
        public int HResult => 0;
        public bool RebootRequired { get; }

        IUpdateDownloadResult IDownloadResult.GetUpdateResult(int updateIndex) => _items[updateIndex];

        IUpdateInstallationResult IInstallationResult.GetUpdateResult(int updateIndex) => _items[updateIndex];
    }

    internal class UpdateDownloader : IUpdateDownloader
    {
        public string ClientApplicationID { get; set; }
        public UpdateCollection Updates { get; set; }

        public IDownloadResult Download()
        {
            if (Updates == null || Updates.Count == 0)
                throw new COMException("No updates to download.", WuErrors.WU_E_NO_UPDATE);
            var results = new List<UpdateResult>();
            WindowsUpdateAgent.Change(() =>
            {
                foreach (IUpdate item in Updates)
                {
                    if (item is Update update)
                    {
                        update.IsDownloaded = true;
                        results.Add(new UpdateResult { ResultCode = OperationResultCode.orcSucceeded });
                    }
                    else
                    {
                        results.Add(new UpdateResult { ResultCode = OperationResultCode.orcFailed, HResult = WuErrors.WU_E_UNEXPECTED });
                    }
                }
            });
            return new OperationResult(results);
        }
    }

    internal class UpdateInstaller : IUpdateInstaller
    {
        public string ClientApplicationID { get; set; }
        public UpdateCollection Updates { get; set; }
        public bool IsForced { get; set; }
        public bool AllowSourcePrompts { get; set; } = true;
        public bool IsBusy => WindowsUpdateAgent.IsBusy;
        public bool RebootRequiredBeforeInstallation => false;

        public IInstallationResult Install()
        {
            return Run(tagUpdateOperation.uoInstallation);
        }

        public IInstallationResult Uninstall()
        {
            return Run(tagUpdateOperation.uoUninstallation);
        }

        /// <summary>
        /// An install needs the update downloaded and its EULA accepted; an uninstall needs it
        /// installed and uninstallable. Each update gets a history entry with its result.
        /// </summary>
        private IInstallationResult Run(tagUpdateOperation operation)
        {
            if (Updates == null || Updates.Count == 0)
                throw new COMException("No updates to install.", WuErrors.WU_E_NO_UPDATE);
            var results = new List<UpdateResult>();
            using (WindowsUpdateAgent.BeginInstall())
            {
                WindowsUpdateAgent.Change(() =>
                {
                    foreach (IUpdate item in Updates)
                    {
                        var update = item as Update;
                        bool ready = update != null && (operation == tagUpdateOperation.uoInstallation
                            ? update.IsDownloaded && update.EulaAccepted
                            : update.IsInstalled && update.IsUninstallable);
                        var result = new UpdateResult
                        {
                            ResultCode = ready ? OperationResultCode.orcSucceeded : OperationResultCode.orcFailed,
                            HResult = ready ? 0 : WuErrors.WU_E_UNEXPECTED,
                            RebootRequired = ready && update.RebootBehavior == InstallationRebootBehavior.irbAlwaysRequiresReboot
                        };
                        results.Add(result);
                        if (update == null)
                            continue;
                        if (ready)
                            update.IsInstalled = operation == tagUpdateOperation.uoInstallation;
                        WindowsUpdateAgent.History.Add(new UpdateHistoryEntry
                        {
                            Operation = operation,
                            ResultCode = result.ResultCode,
                            HResult = result.HResult,
                            Date = DateTime.UtcNow,
                            UpdateID = update.UpdateID,
                            RevisionNumber = update.RevisionNumber,
                            Title = update.Title,
                            SupportUrl = update.SupportUrl
                        });
                    }
                });
            }
            return new OperationResult(results);
        }
    }
}
