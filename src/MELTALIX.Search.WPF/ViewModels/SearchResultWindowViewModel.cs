/*
 * The results of the current query, kept in the chosen order and up to MaximumResult. Results of
 * an earlier query, whose SearchGuid is no longer current, are dropped. Clicking a result, its
 * re-search button or the export button raises the matching event for the host.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using MELTALIX.Search.WPF.Commands;
using MELTALIX.Search.WPF.Constants;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class SearchResultWindowViewModel : ViewModelBase
    {
        private bool _isSearching;
        private bool _isReSearch;
        private string _objectType;
        private string _exportStatus;

        public event EventHandler<SearchResultModel> GroupBoxClickEvent;
        public event EventHandler<List<SearchResultModel>> ExportButtonClickEvent;
        public event EventHandler<SearchResultViewModel> ReSearchButtonClickEvent;

        public SearchResultWindowViewModel()
        {
            // Defaults to the first entry, oldest first. Changing it later does not re-sort
            // Results; only insertions made after the change follow the new order.
            SelectedResultOrder = ResultOrders[0];
            // The parameter must be a SearchResultViewModel, or the cast throws
            // InvalidCastException. The click event passes that result's model, while the
            // re-search event passes the view model itself.
            GroupBoxClickCommand = new RelayCommand(parameter => GroupBoxClickEvent?.Invoke(this, ((SearchResultViewModel)parameter).SearchResultModel));
            ReSearchCommand = new RelayCommand(parameter => ReSearchButtonClickEvent?.Invoke(this, (SearchResultViewModel)parameter));
            // The host receives a new list of the models in Results, in display order, so later
            // changes to Results do not alter it.
            ExportCommand = new RelayCommand(parameter => ExportButtonClickEvent?.Invoke(this, Results.Select(result => result.SearchResultModel).ToList()));
        }

        public ObservableCollection<SearchResultViewModel> Results { get; } = new ObservableCollection<SearchResultViewModel>();

        /// <summary>
        /// The orders the results can be kept in; true for the oldest first.
        /// </summary>
        public List<KeyValuePair<string, bool>> ResultOrders { get; } = new List<KeyValuePair<string, bool>>
        {
            new KeyValuePair<string, bool>("Oldest first", true),
            new KeyValuePair<string, bool>("Newest first", false)
        };

        public KeyValuePair<string, bool> SelectedResultOrder { get; set; }

        /// <summary>
        /// Counts kept results only. Once Results holds this many, further results of the same
        /// query are dropped; a result that would sort earlier does not push one out.
        /// </summary>
        public int MaximumResult { get; set; } = 100;

        /// <summary>
        /// The host sets this to the running query's GUID. AddQueryResult ignores results tagged
        /// with any other GUID, such as late results of an earlier query.
        /// </summary>
        public Guid SearchGuid { get; set; }

        public ICommand GroupBoxClickCommand { get; }
        public ICommand ReSearchCommand { get; }
        public ICommand ExportCommand { get; }

        public bool IsSearching
        {
            get { return _isSearching; }
            private set { _isSearching = value; OnPropertyChanged(nameof(IsSearching)); }
        }

        public bool IsReSearch
        {
            get { return _isReSearch; }
            private set { _isReSearch = value; OnPropertyChanged(nameof(IsReSearch)); }
        }

        public string ObjectType
        {
            get { return _objectType; }
            private set { _objectType = value; OnPropertyChanged(nameof(ObjectType)); }
        }

        public string ExportStatus
        {
            get { return _exportStatus; }
            private set { _exportStatus = value; OnPropertyChanged(nameof(ExportStatus)); }
        }

        /// <summary>
        /// Clears the old results and export status before new results arrive. SearchGuid is not
        /// changed here, so the host must set it separately.
        /// </summary>
        public void StartNewQuery(bool isResearch)
        {
            Results.Clear();
            IsReSearch = isResearch;
            ExportStatus = string.Empty;
            IsSearching = true;
        }

        public void UpdateOnQueryEnd()
        {
            IsSearching = false;
        }

        public void AddQueryResult(Guid queryGuid, SearchResultViewModel result)
        {
            // Returns early for a stale query or when the cap is reached.
            if (queryGuid != SearchGuid || Results.Count >= MaximumResult)
            {
                return;
            }
            bool ascending = SelectedResultOrder.Value;
            // Counts the leading items that sort before or equal to the new one, which gives the
            // insertion point; TakeWhile relies on Results already being in order. With ascending
            // order, existing times 10:00, 10:05, 10:20 and a new 10:05, two items match, so the
            // new result is inserted at index 2, after the earlier 10:05.
            int index = Results.TakeWhile(item => ascending
                ? item.SearchResultModel.BeginTime <= result.SearchResultModel.BeginTime
                : item.SearchResultModel.BeginTime >= result.SearchResultModel.BeginTime).Count();
            Results.Insert(index, result);
        }

        public void UpdateObjectType(string objectType)
        {
            ObjectType = objectType;
        }

        public void UpdateExportPathAndStatus(string path)
        {
            // A null or empty path is reported as a failed export.
            ExportStatus = string.IsNullOrEmpty(path) ? "Export failed" : $"Exported to {path}";
        }

        /// <summary>
        /// Fills the camera thumbnail of the results of that camera that began in the thumbnail's hour,
        /// on the UI thread behind the results queued there.
        /// </summary>
        public void UpdateCameraThumbnail(CameraThumbnailEventArgs e)
        {
            // Application.Current is null outside a WPF application; the update then runs on the
            // calling thread.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher is not null && !dispatcher.CheckAccess())
            {
                // Posts itself back at Background priority, which is below Normal, so result
                // insertions already queued on the UI thread run first and their thumbnails can be
                // filled.
                dispatcher.BeginInvoke((Action)(() => UpdateCameraThumbnail(e)), DispatcherPriority.Background);
                return;
            }

            // The camera ID is compared as a string with Guid.ToString(), which is lowercase and
            // hyphenated, so an ID stored in another case or format does not match.
            foreach (var result in Results.Where(result => result.SearchResultModel.CameraID == e.CameraGuid.ToString()))
            {
                var beginTime = result.SearchResultModel.BeginTime;
                // Cuts the begin time down to its whole hour, e.g. 14:37:12 becomes 14:00:00 on
                // the same date. DateTime equality compares ticks only, so e.Time must fall
                // exactly on that hour.
                if (beginTime.Date.AddHours(beginTime.Hour) == e.Time)
                {
                    // The model keeps the thumbnail for whoever later receives it, such as the
                    // export or click events, while the view model's setter notifies the view.
                    result.SearchResultModel.CameraThumbnail = e.Thumbnail;
                    result.CameraThumbnail = e.Thumbnail;
                }
            }
        }
    }
}
