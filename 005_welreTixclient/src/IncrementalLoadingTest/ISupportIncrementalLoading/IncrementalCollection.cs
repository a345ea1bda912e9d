/*
 * An abstract observable collection that gets its items in pages through two abstract methods a
 * subclass supplies. The constructor stores the page size and threshold, wires LoadMoreItems into
 * an async command and Initialize into a reload command, then starts Initialize. HasMoreItems
 * compares Count with FullItemCount, so a subclass must set FullItemCount for paging to go on.
 * Setters raise notifications through this class's own PropertyChanged event.
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IncrementalLoadingTest.ISupportIncrementalLoading
{
    public abstract class IncrementalCollection<T> : ObservableCollection<T>, ISupportIncrementalLoading, INotifyPropertyChanged
    {
        public IncrementalCollection(int defaultPreloadPageSize = 15, int defaultIncrementalLoadingThreshold = 8)
        {
            PageSize = defaultPreloadPageSize;
            IncrementalLoadingThreshold = defaultIncrementalLoadingThreshold;
            // With this option, an exception from LoadMoreItems goes to the task scheduler instead
            // of being rethrown to whoever executes the command.
            LoadMoreItemsCommand = new AsyncRelayCommand(LoadMoreItems, AsyncRelayCommandOptions.FlowExceptionsToTaskScheduler);
            ReloadSiteCommand = new RelayCommand(async () =>
            {
                await Initialize();
            });
            // The returned task is not awaited, so the constructor can return while the first load
            // is still running.
            Initialize();
        }
        private int _pageSize;
        public int PageSize {
            get => _pageSize; 
            set {
                _pageSize = value;
                OnPropertyChanged();
            }
        }

        private int _incrementalLoadingThreshold;

        public int IncrementalLoadingThreshold
        {
            get => _incrementalLoadingThreshold; 
            set {
                _incrementalLoadingThreshold = value;
                OnPropertyChanged();
            }
        }

        private int _fullItemCount;
        public int FullItemCount
        {
            get => _fullItemCount;
            set
            {
                _fullItemCount = value;
                OnPropertyChanged();
            }
        }

        private bool _hasMoreItems;
        public bool HasMoreItems {
            // The getter ignores _hasMoreItems, and the setter only raises a notification. For
            // example, 15 loaded of 40 gives true, and 40 of 40 gives false.
            get => this.Count < FullItemCount;
            set {
                _hasMoreItems = value;
                OnPropertyChanged();
            }
        }
        private bool _isLoadingIncrementally;

        public bool IsLoadingIncrementally
        {
            get
            {
                return _isLoadingIncrementally;
            }
            set
            {
                _isLoadingIncrementally = value;
                OnPropertyChanged();
            }
        }
        public abstract Task Initialize();

        public abstract Task LoadMoreItems();

        /// <summary>
        /// This hides the base collection's event. Because the class lists INotifyPropertyChanged
        /// again, listeners using that interface receive only the notifications raised by
        /// OnPropertyChanged below.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        public ICommand LoadMoreItemsCommand { get; set; }
        public ICommand ReloadSiteCommand { get; set; }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
