// Stand-in for the Windows Update Agent COM API (WUApiLib interop): the interfaces of the update
// session, searcher, downloader, installer, their results and the update history, with the
// members the agent calls.
using System.Collections;

namespace WUApiLib
{
    public interface IUpdateIdentity
    {
        string UpdateID { get; }
        int RevisionNumber { get; }
    }

    public interface ICategory
    {
        string CategoryID { get; }
    }

    public interface ICategoryCollection : IEnumerable
    {
        int Count { get; }
        ICategory this[int index] { get; }
    }

    public interface StringCollection : IEnumerable
    {
        int Count { get; }
        string this[int index] { get; }
    }

    public interface IInstallationBehavior
    {
        InstallationImpact Impact { get; }
        bool CanRequestUserInput { get; }
        InstallationRebootBehavior RebootBehavior { get; }
    }

    public interface IUpdate
    {
        string Title { get; }
        string Description { get; }
        string SupportUrl { get; }
        IUpdateIdentity Identity { get; }
        StringCollection KBArticleIDs { get; }
        ICategoryCollection Categories { get; }
        DeploymentAction DeploymentAction { get; }
        UpdateType Type { get; }
        bool IsInstalled { get; }
        bool IsDownloaded { get; }
        bool IsHidden { get; set; }
        bool IsUninstallable { get; }
        bool EulaAccepted { get; }
        bool AutoSelectOnWebSites { get; }
        DateTime LastDeploymentChangeTime { get; }
        IInstallationBehavior InstallationBehavior { get; }
        IInstallationBehavior UninstallationBehavior { get; }
        void AcceptEula();
    }

    public interface IUpdate3 : IUpdate
    {
        bool BrowseOnly { get; }
    }

    public interface UpdateCollection : IEnumerable
    {
        int Count { get; }
        IUpdate this[int index] { get; }
        int Add(IUpdate value);
    }

    public interface ISearchResult
    {
        OperationResultCode ResultCode { get; }
        UpdateCollection Updates { get; }
    }

    public interface IUpdateHistoryEntry
    {
        tagUpdateOperation Operation { get; }
        OperationResultCode ResultCode { get; }
        int HResult { get; }
        DateTime Date { get; }
        IUpdateIdentity UpdateIdentity { get; }
        string Title { get; }
        string SupportUrl { get; }
    }

    public interface IUpdateHistoryEntryCollection : IEnumerable
    {
        int Count { get; }
        IUpdateHistoryEntry this[int index] { get; }
    }

    public interface IUpdateSearcher
    {
        string ClientApplicationID { get; set; }
        ServerSelection ServerSelection { get; set; }
        bool Online { get; set; }
        ISearchResult Search(string criteria);
        int GetTotalHistoryCount();
        IUpdateHistoryEntryCollection QueryHistory(int startIndex, int count);
    }

    public interface IUpdateDownloadResult
    {
        OperationResultCode ResultCode { get; }
        int HResult { get; }
    }

    public interface IDownloadResult
    {
        OperationResultCode ResultCode { get; }
        int HResult { get; }
        IUpdateDownloadResult GetUpdateResult(int updateIndex);
    }

    public interface IUpdateDownloader
    {
        string ClientApplicationID { get; set; }
        UpdateCollection Updates { get; set; }
        IDownloadResult Download();
    }

    public interface IUpdateInstallationResult
    {
        OperationResultCode ResultCode { get; }
        int HResult { get; }
        bool RebootRequired { get; }
    }

    public interface IInstallationResult
    {
        OperationResultCode ResultCode { get; }
        int HResult { get; }
        bool RebootRequired { get; }
        IUpdateInstallationResult GetUpdateResult(int updateIndex);
    }

    public interface IUpdateInstaller
    {
        string ClientApplicationID { get; set; }
        UpdateCollection Updates { get; set; }
        bool IsForced { get; set; }
        bool AllowSourcePrompts { get; set; }
        bool IsBusy { get; }
        bool RebootRequiredBeforeInstallation { get; }
        IInstallationResult Install();
        IInstallationResult Uninstall();
    }
}
