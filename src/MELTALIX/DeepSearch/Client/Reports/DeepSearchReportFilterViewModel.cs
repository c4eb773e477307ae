/*
 * Holds the search-criteria view model and, after each of its property changes, copies it into a
 * fresh SearchCriteriaModel and stores that model's string form as FilterData. Setting FilterData
 * raises its own change notification, which the owning filter turns into OnModified.
 */
using MELTALIX.Search.WPF.ViewModels;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.DeepSearch.Client.Reports
{
    internal class DeepSearchReportFilterViewModel : ViewModelBase
    {
        private SearchCriteriaViewModel _searchCriteriaViewModel;
        private string _filterData;

        public SearchCriteriaViewModel SearchCriteria
        {
            get { return _searchCriteriaViewModel; }
            set { _searchCriteriaViewModel = value; OnPropertyChanged("SearchCriteria"); }
        }

        public string FilterData
        {
            get { return _filterData; }
            set { _filterData = value; OnPropertyChanged("FilterData"); }
        }

        public DeepSearchReportFilterViewModel()
        {
            _searchCriteriaViewModel = new SearchCriteriaViewModel();
            // Only the instance created here is observed; a value assigned later through
            // SearchCriteria is not subscribed.
            _searchCriteriaViewModel.PropertyChanged += SearchCriteria_PropertyChanged;
        }

        private void SearchCriteria_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SearchCriteriaModel searchCriteriaModel = new SearchCriteriaModel();

            _searchCriteriaViewModel.SaveModel(searchCriteriaModel);

            FilterData = searchCriteriaModel.ToString();
        }

    }
}
