/*
 * The title and value pairs that describe the selected result.
 */
using System.Collections.ObjectModel;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class SearchCriteriaSummaryViewModel : ViewModelBase
    {
        public ObservableCollection<SummaryItemViewModel> Items { get; } = new ObservableCollection<SummaryItemViewModel>();
    }
}
