using System.Windows.Input;

namespace IncrementalLoadingTest.ISupportIncrementalLoading
{
    /// <summary>
    /// A list that loads further pages on request; the ticket list's scroll handlers use it.
    /// </summary>
    public interface ISupportIncrementalLoading
    {
        bool HasMoreItems { get; }

        bool IsLoadingIncrementally { get; }

        ICommand LoadMoreItemsCommand { get; }
    }
}
