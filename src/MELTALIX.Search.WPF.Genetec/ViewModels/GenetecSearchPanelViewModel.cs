/*
 * Coordinates one search panel made of a criteria view model, a search button and a results
 * window, and reaches the host through StartQueryAction and events. Every criteria change is
 * serialised into FilterData and checks again whether search is allowed. Starting a search shows
 * the overlay, hides the button, resets the results window and passes the filter, time range and
 * result limit to StartQueryAction. The host then reports back through SetQueryGuid,
 * AddQueryResult and QueryResultsEnded. Re-searching from a result cancels the running query,
 * loads that result into the criteria and starts again in re-search mode.
 */
using System;
using System.Collections.Generic;
using MELTALIX.Search.WPF.Constants;
using MELTALIX.Search.WPF.Models;
using MELTALIX.Search.WPF.ViewModels;

namespace MELTALIX.Search.WPF.Genetec.ViewModels
{
    public class GenetecSearchPanelViewModel : ViewModelBase
    {
        /// <summary>
        /// Field initialisers bypass the setters, so this default range does not update the search
        /// button. It is first checked when a date or the criteria changes.
        /// </summary>
        DateTime startDateTime = DateTime.Now.AddHours(-2); // default value
        DateTime endDateTime = DateTime.Now; // default value
        DeepSearchCriteriaViewModel _deepSearchCriteria;
        string _filterData;
        private bool _isOverlayVisible = false;

        public event EventHandler CancelQueryClickEvent;
        public event EventHandler<SearchResultModel> GroupBoxClickEvent;
        public event EventHandler<List<SearchResultModel>> ExportButtonClickEvent;
        public SearchResultWindowViewModel SearchResultWindowViewModel { get; set; }
        public SearchButtonViewModel SearchButtonViewModel { get; set; }
        public DeepSearchCriteriaViewModel DeepSearchCriteria
        {
            get { return _deepSearchCriteria; }
            set
            {
                _deepSearchCriteria = value;
                OnPropertyChanged(nameof(DeepSearchCriteria));
            }
        }
        public string FilterData
        {
            get { return _filterData; }
            set
            {
                _filterData = value;
                OnPropertyChanged(nameof(FilterData));
            }
        }
        public DateTime StartDateTime
        {
            get { return startDateTime; }
            set
            {
                startDateTime = value;
                OnPropertyChanged(nameof(StartDateTime));
                UpdateSearchButtonState();
            }
        }

        public DateTime EndDateTime
        {
            get { return endDateTime; }
            set
            {
                endDateTime = value;
                OnPropertyChanged(nameof(EndDateTime));
                UpdateSearchButtonState();
            }
        }
        
        public bool IsOverlayVisible
        {
            get => _isOverlayVisible;
            set
            {
                _isOverlayVisible = value;
                OnPropertyChanged(nameof(IsOverlayVisible));
            }
        }
                      
        public Action<string, DateTime, DateTime, int> StartQueryAction { get; set; }

        public GenetecSearchPanelViewModel()
        {
            DeepSearchCriteria = new DeepSearchCriteriaViewModel();
            // This handler uses the results window and the search button created below, so the
            // criteria must not raise a change before those two exist.
            DeepSearchCriteria.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(DeepSearchCriteria_PropertyChanged);
            DeepSearchCriteria.ReSearchViewModel.ClearReSearchButtonClickEvent += DeepSearchCriteria_OnClearReSearchMode;
            DeepSearchCriteria.RuleFilter.SetPopupPlacementRight(true);

            SearchResultWindowViewModel = new SearchResultWindowViewModel();
            SearchResultWindowViewModel.GroupBoxClickEvent += SearchResultWindowViewModel_GroupBoxClickEvent;
            SearchResultWindowViewModel.ExportButtonClickEvent += SearchResultWindowViewModel_ExportButtonClickEvent;
            SearchResultWindowViewModel.ReSearchButtonClickEvent += SearchResultWindowViewModel_ReSearchButtonClickEvent;

            SearchButtonViewModel = new SearchButtonViewModel();
            SearchButtonViewModel.SearchStarted += SearchButtonViewModel_SearchStarted;
            SearchButtonViewModel.QueryCanceled += SearchButtonViewModel_QueryCanceled;
        }

        public override void Dispose()
        {
        }

        private void SearchButtonViewModel_SearchStarted(object sender, EventArgs e)
        {
            ReportQuery();
        }

        private void SearchButtonViewModel_QueryCanceled(object sender, EventArgs e)
        {
            CancelQuery();
        }

        /// <summary>
        /// The steps run in this order: overlay on and button hidden, limit read, results window
        /// reset for the new query, then the host called. FilterData is passed as it stands, so it
        /// must already hold the criteria to run.
        /// </summary>
        private void ReportQuery(bool isResearch=false)
        {
            IsOverlayVisible = true;
            SearchButtonViewModel.ToggleButtonVisibility(false);
            int maximumCount = SearchResultWindowViewModel.MaximumResult;
            SearchResultWindowViewModel.StartNewQuery(isResearch);
            StartQueryAction?.Invoke(FilterData, StartDateTime, EndDateTime, maximumCount);
        }

        private void ResearchQuery(SearchResultViewModel SearchResultViewModel)
        {
            // Cancelling first raises CancelQueryClickEvent and restores the button and overlay
            // before the new query starts.
            CancelQuery();
            DeepSearchCriteria.IsReidSearch = true;
            DeepSearchCriteria.SetFullContentThumbnail(SearchResultViewModel.FullContentThumbnail);
            DeepSearchCriteria.SetKeyDetailThumbnail(SearchResultViewModel.KeyDetailThumbnail);
            DeepSearchCriteria.SetKeyDetailText(SearchResultViewModel.KeyDetailText);
            // The object type is looked up by SelectedObjectIndex in SearchCriteriaData.Objects,
            // so that index must lie within the list.
            DeepSearchCriteria.SetObjectType(SearchCriteriaData.Objects[DeepSearchCriteria.SelectedObjectIndex]);

            // SetFilterData for ReSearch
            SearchCriteriaModel model = new SearchCriteriaModel();
            DeepSearchCriteria.SaveModel(model);
            model.IsReidSearch = true;
            model.ReidSearchCriteria = SearchResultViewModel.ReidSearchCriteria;
            FilterData = model.ToString();

            ReportQuery(true);
        }

        private void CancelQuery()
        {
            // Used both by the cancel button and before a re-search.
            CancelQueryClickEvent?.Invoke(this, new EventArgs());
            QueryResultsEnded();
        }

        public void SetQueryGuid(Guid queryGuid)
        {
            SearchResultWindowViewModel.SearchGuid = queryGuid;
        }

        /// <summary>
        /// Resets the results window, brings the search button back and hides the overlay.
        /// </summary>
        public void QueryResultsEnded()
        {
            SearchResultWindowViewModel.UpdateOnQueryEnd();
            SearchButtonViewModel.ToggleButtonVisibility(true);
            IsOverlayVisible = false;
        }

        /// <summary>
        /// Maps one host result into a result view model. ReidSearchCriteria keeps the camera and
        /// object Ids and the raw thumbnail strings for a later re-search, while the display
        /// properties get the images decoded by LoadBase64.
        /// </summary>
        public void AddQueryResult(Guid queryGuid, SearchResultModel data)
        {
            SearchResultViewModel viewModel = new SearchResultViewModel();
            // ReidSearchCriteria
            viewModel.ReidSearchCriteria.CameraID = data.CameraID;
            viewModel.ReidSearchCriteria.ObjectID = data.ObjectID;

            // Shown in local 24-hour time, and ToLocalTime treats a BeginTime of Unspecified kind
            // as UTC. For example, 13:05:09 UTC in a UTC+2 zone shows as 15:05:09.
            viewModel.StartTime = data.BeginTime.ToLocalTime().ToString("HH:mm:ss");

            // A missing trace leaves WKTTrace at its default.
            if (data.ObjectTrace != null)
            {
                viewModel.WKTTrace = data.ObjectTrace;
            }

            viewModel.ObjectType = data.ObjectType;
            viewModel.SupportReid = data.SupportReid;

            viewModel.ReidSearchCriteria.FullContentThumbnail = data.FullContentThumbnail;
            viewModel.ReidSearchCriteria.KeyDetailThumbnail = data.KeyDetailThumbnail;
            viewModel.FullContentThumbnail = SearchResultViewModel.LoadBase64(data.FullContentThumbnail);
            viewModel.KeyDetailThumbnail = SearchResultViewModel.LoadBase64(data.KeyDetailThumbnail);

            // Exact, case-sensitive match. Human results with a body score turn the thumbnail
            // display off. Every other type uses the licence plate number, which may be null, as
            // its key detail text.
            if (data.ObjectType == "Human")
            {
                if (data.ReidBodyScore != null)
                {
                    viewModel.SetThumbnailDisplay(false);
                }
            }
            else
            {
                viewModel.ReidSearchCriteria.KeyDetailText = data.LicensePlateNumber;
                viewModel.KeyDetailText = data.LicensePlateNumber;
            }

            viewModel.CameraThumbnail = data.CameraThumbnail;
            viewModel.SearchResultModel = data;

            SearchResultWindowViewModel.AddQueryResult(queryGuid, viewModel);
        }

        private void DeepSearchCriteria_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every criteria change rebuilds the whole filter string, checks the search button
            // again and passes the selected object type to the results window.
            SearchCriteriaModel model = new SearchCriteriaModel();
            DeepSearchCriteria.SaveModel(model);
            FilterData = model.ToString();

            UpdateSearchButtonState();

            SearchResultWindowViewModel.UpdateObjectType(model.Object);
        }

        private void DeepSearchCriteria_OnClearReSearchMode(object sender, EventArgs e)
        {
            // Runs a normal query (isResearch false) with whatever FilterData currently holds.
            ReportQuery();
        }

        private void SearchResultWindowViewModel_GroupBoxClickEvent(object sender, SearchResultModel data)
        {
            GroupBoxClickEvent?.Invoke(this, data);
        }

        private void SearchResultWindowViewModel_ExportButtonClickEvent(object sender, List<SearchResultModel> dataList)
        {
            ExportButtonClickEvent?.Invoke(this, dataList);
        }

        private void SearchResultWindowViewModel_ReSearchButtonClickEvent(object sender, SearchResultViewModel resultViewModel)
        {
            ResearchQuery(resultViewModel);
        }

        public void ClearCameraList()
        {
            DeepSearchCriteria.CameraSelection.ClearCameraList();
        }

        public void AddCamera(CameraModel camera)
        {
            DeepSearchCriteria.CameraSelection.AddCamera(camera);
        }

        private void UpdateSearchButtonState()
        {
            // Search is allowed only with at least one selected camera and a start strictly
            // earlier than the end. Equal times, such as both at 10:00, disable it.
            bool isEnabled = DeepSearchCriteria.CameraSelection.SelectedGuids.Count > 0 && StartDateTime < EndDateTime;
            SearchButtonViewModel.IsSearchEnabled = isEnabled;
        }

        public void UpdateExportPathAndStatus(string export_file_path)
        {
            SearchResultWindowViewModel.UpdateExportPathAndStatus(export_file_path);
        }

        public void UpdateCameraThumbnail(CameraThumbnailEventArgs cameraThumbnailEventArgs)
        {
            SearchResultWindowViewModel.UpdateCameraThumbnail(cameraThumbnailEventArgs);
        }
    }
}
