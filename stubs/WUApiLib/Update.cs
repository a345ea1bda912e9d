// Stand-in for the Windows Update Agent COM API (WUApiLib interop): one update of the host's
// catalogue and one entry of its update history, as the agent reads them through IUpdate3 and
// IUpdateHistoryEntry. The plain properties are what the catalogue file holds.
using System.Collections;

namespace WUApiLib
{
    public class Update : IUpdate3
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string SupportUrl { get; set; }
        public string UpdateID { get; set; } = Guid.NewGuid().ToString();
        public int RevisionNumber { get; set; } = 1;
        public List<string> KbArticles { get; set; } = new List<string>();
        public List<string> CategoryIds { get; set; } = new List<string>();
        public DeploymentAction DeploymentAction { get; set; } = DeploymentAction.daInstallation;
        public UpdateType Type { get; set; } = UpdateType.utSoftware;
        public bool IsInstalled { get; set; }
        public bool IsDownloaded { get; set; }
        public bool IsHidden { get; set; }
        public bool IsUninstallable { get; set; }
        public bool EulaAccepted { get; set; } = true;
        public bool AutoSelectOnWebSites { get; set; } = true;
        public bool BrowseOnly { get; set; }
        public DateTime LastDeploymentChangeTime { get; set; } = DateTime.Now;
        public InstallationImpact Impact { get; set; } = InstallationImpact.iiNormal;
        public bool CanRequestUserInput { get; set; }
        public InstallationRebootBehavior RebootBehavior { get; set; } = InstallationRebootBehavior.irbNeverReboots;

        bool IUpdate.IsHidden
        {
            get => IsHidden;
            set => WindowsUpdateAgent.Change(() => IsHidden = value);
        }

        IUpdateIdentity IUpdate.Identity => new UpdateIdentity(UpdateID, RevisionNumber);
        StringCollection IUpdate.KBArticleIDs => new StringCollectionClass(KbArticles);
        ICategoryCollection IUpdate.Categories =>
            new CategoryCollection(CategoryIds.Select(x => (ICategory)new Category(x)).ToList());
        IInstallationBehavior IUpdate.InstallationBehavior =>
            new InstallationBehavior(Impact, CanRequestUserInput, RebootBehavior);
        IInstallationBehavior IUpdate.UninstallationBehavior =>
            IsUninstallable ? new InstallationBehavior(Impact, CanRequestUserInput, RebootBehavior) : null;

        public void AcceptEula()
        {
            WindowsUpdateAgent.Change(() => EulaAccepted = true);
        }
    }

    public class UpdateHistoryEntry : IUpdateHistoryEntry
    {
        public tagUpdateOperation Operation { get; set; }
        public OperationResultCode ResultCode { get; set; }
        public int HResult { get; set; }
        public DateTime Date { get; set; }
        public string UpdateID { get; set; }
        public int RevisionNumber { get; set; }
        public string Title { get; set; }
        public string SupportUrl { get; set; }

        IUpdateIdentity IUpdateHistoryEntry.UpdateIdentity => new UpdateIdentity(UpdateID, RevisionNumber);
    }

    internal class UpdateIdentity : IUpdateIdentity
    {
        public UpdateIdentity(string updateId, int revisionNumber)
        {
            UpdateID = updateId;
            RevisionNumber = revisionNumber;
        }

        public string UpdateID { get; }
        public int RevisionNumber { get; }
    }

    internal class Category : ICategory
    {
        public Category(string categoryId)
        {
            CategoryID = categoryId;
        }

        public string CategoryID { get; }
    }

    internal class InstallationBehavior : IInstallationBehavior
    {
        public InstallationBehavior(InstallationImpact impact, bool canRequestUserInput, InstallationRebootBehavior rebootBehavior)
        {
            Impact = impact;
            CanRequestUserInput = canRequestUserInput;
            RebootBehavior = rebootBehavior;
        }

        public InstallationImpact Impact { get; }
        public bool CanRequestUserInput { get; }
        public InstallationRebootBehavior RebootBehavior { get; }
    }

    internal class StringCollectionClass : StringCollection
    {
        private readonly List<string> _items;

        public StringCollectionClass(List<string> items)
        {
            _items = items ?? new List<string>();
        }

        public int Count => _items.Count;
        public string this[int index] => _items[index];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    internal class CategoryCollection : ICategoryCollection
    {
        private readonly List<ICategory> _items;

        public CategoryCollection(List<ICategory> items)
        {
            _items = items;
        }

        public int Count => _items.Count;
        public ICategory this[int index] => _items[index];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    internal class UpdateHistoryEntryCollection : IUpdateHistoryEntryCollection
    {
        private readonly List<IUpdateHistoryEntry> _items;

        public UpdateHistoryEntryCollection(List<IUpdateHistoryEntry> items)
        {
            _items = items;
        }

        public int Count => _items.Count;
        public IUpdateHistoryEntry this[int index] => _items[index];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class UpdateCollectionClass : UpdateCollection
    {
        private readonly List<IUpdate> _items = new List<IUpdate>();

        public int Count => _items.Count;
        public IUpdate this[int index] => _items[index];

        public int Add(IUpdate value)
        {
            _items.Add(value);
            return _items.Count - 1;
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
