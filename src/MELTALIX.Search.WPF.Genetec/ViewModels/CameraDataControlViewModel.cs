/*
 * Keeps the list of cameras for the search panel and turns its state into button flags and
 * outgoing events. Cameras enter through AddCamera, which drops duplicate Ids. The
 * collection-change handler then subscribes to each camera's property changes and refreshes the
 * validate and select-all flags. Changes on a single camera flow back up: selection drives
 * AnyCameraSelected, the analysis switch drives the tri-state select-all switch, and metadata or
 * HTTPS changes are re-raised as events. Most commands only raise an event for the host to act on;
 * removal acts locally only when nobody handles it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using MELTALIX.Search.WPF.Commands;
using MELTALIX.Search.WPF.ViewModels;

namespace MELTALIX.Search.WPF.Genetec.ViewModels
{
    public class CameraDataControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Private, and exposed read-only through CameraCollection, so every addition goes through
        /// AddCamera and its duplicate-Id check.
        /// </summary>
        private readonly ObservableCollection<CameraDataViewModel> _cameras;
        private bool _addCameraBtnEnabled = true;
        private bool _validateCameraBtnVisible = true;
        /// <summary>
        /// Backing field of AnyCameraSelected.
        /// </summary>
        private bool _removeCameraBtnEnabled;
        private bool _validateCameraBtnEnabled;
        private bool _setupCredentialBtnEnabled = true;
        private bool _addAllCameraBtnVisible;
        private bool _isAllCameraSelected;
        private bool _isAllCameraEnabled = true;
        /// <summary>
        /// Tri-state value. It is true or false when all enabled switches agree, and null when they
        /// differ or no switch is enabled; see UpdateAllCustomizedVCAAnalysisSwitch.
        /// </summary>
        private bool? _isAllCustomizedVCAAnalysisSwitchChecked = false;
        

        private ICommand _addCameraCommand;
        private ICommand _removeCameraCommand;
        private ICommand _validateCameraCommand;
        private ICommand _cancelValidateCameraCommand;
        private ICommand _setupCredentialCommand;
        private ICommand _addAllCameraCommand;
        private ICommand _selectAllCustomizedVCAAnalysisSwitchCommand;

        public bool ValidateCameraBtnVisible
        {
            get => _validateCameraBtnVisible;
            set
            {
                if (_validateCameraBtnVisible != value)
                {
                    _validateCameraBtnVisible = value;
                    OnPropertyChanged(nameof(ValidateCameraBtnVisible));
                }
            }
        }

        public CameraDataControlViewModel()
        {
            _cameras = new ObservableCollection<CameraDataViewModel>();
            // Subscribed before any camera is added, so OnCollectionChanged attaches the item
            // handler to every camera that is added later.
            _cameras.CollectionChanged += OnCollectionChanged;
        }
        public IEnumerable<CameraDataViewModel> CameraCollection => _cameras;

        public bool AddCameraBtnEnabled
        {
            get => _addCameraBtnEnabled;
            set
            {
                if (_addCameraBtnEnabled != value)
                {
                    _addCameraBtnEnabled = value;
                    OnPropertyChanged(nameof(AddCameraBtnEnabled));
                }
            }
        }

        public bool AnyCameraSelected
        {
            get => _removeCameraBtnEnabled;
            set
            {
                if (_removeCameraBtnEnabled != value)
                {
                    _removeCameraBtnEnabled = value;
                    OnPropertyChanged(nameof(AnyCameraSelected));
                }
            }
        }

        public bool ValidateCameraBtnEnabled
        {
            get => _validateCameraBtnEnabled;
            set
            {
                if (_validateCameraBtnEnabled != value)
                {
                    _validateCameraBtnEnabled = value;
                    OnPropertyChanged(nameof(ValidateCameraBtnEnabled));
                }
            }
        }
        public bool SetupCredentialBtnEnabled
        {
            get => _setupCredentialBtnEnabled;
            set
            {
                if (_setupCredentialBtnEnabled != value)
                {
                    _setupCredentialBtnEnabled = value;
                    OnPropertyChanged(nameof(SetupCredentialBtnEnabled));
                }
            }
        }

        public bool AddAllCameraBtnVisible
        {
            get => _addAllCameraBtnVisible;
            set
            {
                if (_addAllCameraBtnVisible != value)
                {
                    _addAllCameraBtnVisible = value;
                    OnPropertyChanged(nameof(AddAllCameraBtnVisible));
                }
            }
        }

        public bool IsAllCameraSelected
        {
            get => _isAllCameraSelected;
            set
            {
                if (_isAllCameraSelected != value)
                {
                    _isAllCameraSelected = value;

                    // Pushes the new value to every camera. Each camera that reports the change
                    // then updates AnyCameraSelected through OnItemPropertyChanged.
                    foreach (var camera in CameraCollection)
                    {
                        camera.IsSelected = value;
                    }

                    OnPropertyChanged(nameof(IsAllCameraSelected));
                }
            }
        }

        public bool IsAllCameraEnabled
        {
            get => _isAllCameraEnabled;
            set
            {
                if (_isAllCameraEnabled != value)
                {
                    _isAllCameraEnabled = value;
                    OnPropertyChanged(nameof(IsAllCameraEnabled));
                }
            }
        }

        public bool? IsAllCustomizedVCAAnalysisSwitchChecked
        {
            get => _isAllCustomizedVCAAnalysisSwitchChecked;
            set
            {
                if (_isAllCustomizedVCAAnalysisSwitchChecked != value)
                {
                    _isAllCustomizedVCAAnalysisSwitchChecked = value;

                    // A null (mixed) value is only displayed and is never pushed down. A true or
                    // false value goes to every camera whose switch is enabled. The cameras are
                    // copied with ToList, and value is used rather than the field, because each
                    // camera's change re-enters UpdateAllCustomizedVCAAnalysisSwitch. That call
                    // may set the field to null partway through: with two differing cameras it
                    // turns null after the first flips, and returns to the pushed value once the
                    // second flips and both agree.
                    if (_isAllCustomizedVCAAnalysisSwitchChecked != null)
                    {
                       var enabled_cams =  CameraCollection.Where(cam => cam.IsCustomizedVCAAnalysisSwitchEnabled).ToList();
                        enabled_cams.ForEach(cam => cam.IsCustomizedVCAAnalysisSwitchChecked = value.Value);
                    }
                }

                // Raised on every set, even when the value did not change.
                OnPropertyChanged(nameof(IsAllCustomizedVCAAnalysisSwitchChecked));
            }
        }

        /// <summary>
        /// Each command is built on first read and reused after that.
        /// </summary>
        public ICommand AddCameraCommand => _addCameraCommand
            ?? (_addCameraCommand = new RelayCommand(ExecuteAddCameraCommand));

        public ICommand RemoveCameraCommand => _removeCameraCommand
            ?? (_removeCameraCommand = new RelayCommand(ExecuteRemoveCameraCommand));

        public ICommand ValidateCameraCommand => _validateCameraCommand
            ?? (_validateCameraCommand = new RelayCommand(ExecuteValidateCameraCommand));

        public ICommand CancelValidateCameraCommand => _cancelValidateCameraCommand
            ?? (_cancelValidateCameraCommand = new RelayCommand(ExecuteCancelValidateCameraCommand));

        public ICommand SetupCredentialCommand => _setupCredentialCommand
            ?? (_setupCredentialCommand = new RelayCommand(ExecuteSetupCredentialCommand));

        public ICommand AddAllCameraCommand => _addAllCameraCommand
            ?? (_addAllCameraCommand = new RelayCommand(ExecuteAddAllCameraCommand));

        public ICommand SelectAllCustomizedVCAAnalysisSwitchCommand => _selectAllCustomizedVCAAnalysisSwitchCommand
            ?? (_selectAllCustomizedVCAAnalysisSwitchCommand = new RelayCommand(ExecuteSelectAllCustomizedVCAAnalysisSwitchCommand));

        
        // event
        public event EventHandler HandleAddCamera;
        public event EventHandler HandleRemoveCamera;
        public event EventHandler<List<CameraDataViewModel>> HandleValidateCamera;
        public event EventHandler HandleCancelValidateCamera;
        public event EventHandler HandleSetupCredential;
        public event EventHandler ObjectMetadataRecordingActiveChanged;
        public event EventHandler<CameraDataViewModel> CustomizedVCAAnalysisChanged;
        public event EventHandler HttpsPropertyChanged;
        public event EventHandler HandleAddAllCamera;

        public List<Guid> GetCameraIdList()
        {
            return CameraCollection.Select(item => item.Id).ToList();
        }

        public List<Guid> GetSelectedCameraIdList()
        {
            return CameraCollection.Where(item => item.IsSelected).Select(item => item.Id).ToList();
        }

        /// <summary>
        /// True when at least one camera has this Id.
        /// </summary>
        public bool IsCameraExist(Guid id)
        {
            return CameraCollection.Where(item => item.Id == id).ToList().Count > 0;
        }

        /// <summary>
        /// Returns false and adds nothing when the Id is already present. Otherwise the add goes
        /// through OnCollectionChanged, which hooks the camera and refreshes the flags.
        /// </summary>
        public bool AddCamera(CameraDataViewModel camera)
        {
            if (IsCameraExist(camera.Id))
            {
                return false;
            }

            _cameras.Add(camera);
            return true;
        }

        public void UpdateAllCustomizedVCAAnalysisSwitch()
        {
            // Collects the distinct switch states of enabled cameras only, so a single distinct
            // value becomes the aggregate and anything else becomes null. For example, enabled
            // switches true, true give [true] and so true; true, false give null; no enabled
            // cameras give an empty list and so null.
            var cameras = CameraCollection.Where(cam => cam.IsCustomizedVCAAnalysisSwitchEnabled).Select(cam => cam.IsCustomizedVCAAnalysisSwitchChecked).Distinct().ToList();

            IsAllCustomizedVCAAnalysisSwitchChecked = cameras.Count == 1 ? cameras.First() : (bool?)null;
        }

        /// <summary>
        /// Removes every entry with this Id and returns whether any was found.
        /// </summary>
        public bool RemoveCameraById(Guid id)
        {
            var cameras = CameraCollection.Where(item => item.Id == id).ToList();
            if (cameras.Count > 0)
            {
                foreach (CameraDataViewModel camera in cameras)
                {
                    _cameras.Remove(camera);
                }
                return true;
            }
            return false;
        }

        public void RemoveAllCameras()
        {
            // Clear lists no old items, so the item handler is detached here.
            foreach (CameraDataViewModel camera in _cameras)
            {
                camera.PropertyChanged -= OnItemPropertyChanged;
            }
            _cameras.Clear();
        }

        /// <summary>
        /// Returns true only when the camera exists and its features actually change; an unknown Id
        /// or an equal string returns false.
        /// </summary>
        public bool SetFeaturesById(Guid id, string features)
        {
            var camera = CameraCollection.FirstOrDefault(item => item.Id == id);
            if (camera != null && camera.Features != features)
            {
                camera.Features = features;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows the same rule as SetFeaturesById. A real change that the camera reports reaches
        /// OnItemPropertyChanged, which refreshes the aggregate switch and raises
        /// CustomizedVCAAnalysisChanged.
        /// </summary>
        public bool SetCustomizedVCAAnalysisById(Guid id, bool active)
        {
            var camera = CameraCollection.FirstOrDefault(item => item.Id == id);
            if (camera != null && camera.IsCustomizedVCAAnalysisSwitchChecked != active)
            {
                camera.IsCustomizedVCAAnalysisSwitchChecked = active;
                return true;
            }
            return false;
        }

        public List<KeyValuePair<Guid, string>> GetFeaturesList()
        {
            return CameraCollection.Select(item => new KeyValuePair<Guid, string>(item.Id, item.Features)).ToList();
        }

        /// <summary>
        /// Returns a new list that the caller can change without touching the collection; the items
        /// in it are the same view-model instances.
        /// </summary>
        public List<CameraDataViewModel> GetCameraDataList()
        {
            return CameraCollection.Select(item => item).ToList();
        }

        /// <summary>
        /// Attaches the item handler to cameras listed as added and detaches it from cameras listed
        /// as removed.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (CameraDataViewModel viewModel in e.NewItems)
                {
                    viewModel.PropertyChanged += OnItemPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (CameraDataViewModel viewModel in e.OldItems)
                {
                    viewModel.PropertyChanged -= OnItemPropertyChanged;
                }
            }
            // Validate and select-all are available only while the list is not empty. When the
            // list empties, select-all is forced off; otherwise it is assigned to itself, which
            // the setter's equality check makes a no-op. A removed camera may have been the
            // selected one.
            ValidateCameraBtnEnabled = CameraCollection.Count() > 0;
            AnyCameraSelected = CameraCollection.Any(cam => cam.IsSelected);
            IsAllCameraEnabled = CameraCollection.Count() > 0;
            IsAllCameraSelected = CameraCollection.Count() > 0 ? IsAllCameraSelected : false;
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var camera = sender as CameraDataViewModel;
            if (camera == null)
                return;

            // Selecting one camera is enough to set AnyCameraSelected. Deselecting clears it only
            // after a scan finds no selected camera left.
            if (e.PropertyName == nameof(CameraDataViewModel.IsSelected))
            {
                if (camera.IsSelected)
                {
                    AnyCameraSelected = true;
                }
                else if (CameraCollection.Where(cam => cam.IsSelected).ToList().Count == 0)
                {
                    AnyCameraSelected = false;
                }
            }
            if (e.PropertyName == nameof(CameraDataViewModel.IsObjMetaRecordingActive))
            {
                ObjectMetadataRecordingActiveChanged?.Invoke(this, EventArgs.Empty);
            }

            // Both HTTPS settings are reported with the same event, which carries no payload.
            if (e.PropertyName == nameof(CameraDataViewModel.UseHttps) || e.PropertyName == nameof(CameraDataViewModel.HttpsPort))
            {
                HttpsPropertyChanged?.Invoke(this, EventArgs.Empty);
            }

            // The aggregate is recomputed first, so listeners of CustomizedVCAAnalysisChanged
            // already see the updated tri-state value.
            if (e.PropertyName == nameof(CameraDataViewModel.IsCustomizedVCAAnalysisSwitchChecked))
            {
                UpdateAllCustomizedVCAAnalysisSwitch();
                CustomizedVCAAnalysisChanged?.Invoke(this, camera);
            }
        }

        private void ExecuteAddCameraCommand(object obj)
        {
            HandleAddCamera?.Invoke(this, new EventArgs());
        }

        private void ExecuteRemoveCameraCommand(object obj)
        {
            // With no subscriber, the selected cameras are removed here; with one, removal is left
            // to the handler. A copied list is used because removing items while enumerating the
            // live collection would throw.
            if (HandleRemoveCamera == null)
            {
                List<CameraDataViewModel> camerasToRemove = CameraCollection.Where(item => item.IsSelected).ToList();
                foreach (CameraDataViewModel camera in camerasToRemove)
                {
                    _cameras.Remove(camera);
                }
            }
            else
            {
                HandleRemoveCamera?.Invoke(this, new EventArgs());
            }
            // Cleared in both branches, whether or not anything was removed.
            AnyCameraSelected = false;
        }

        private void ExecuteValidateCameraCommand(object obj)
        {
            // Only selected cameras are sent, and the list may be empty.
            var cameras = CameraCollection.Where(item => item.IsSelected).ToList();

            HandleValidateCamera?.Invoke(this, cameras);
        }

        private void ExecuteCancelValidateCameraCommand(object obj)
        {
            HandleCancelValidateCamera?.Invoke(this, new EventArgs());
        }

        private void ExecuteSetupCredentialCommand(object obj)
        {
            HandleSetupCredential?.Invoke(this, new EventArgs());
        }

        private void ExecuteAddAllCameraCommand(object obj)
        {
            HandleAddAllCamera?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// When the aggregate is mixed, this sets it to false, which switches off every enabled
        /// camera. When the aggregate is already true or false, it does nothing.
        /// </summary>
        private void ExecuteSelectAllCustomizedVCAAnalysisSwitchCommand(object obj)
        {
            if (IsAllCustomizedVCAAnalysisSwitchChecked == null)
            {
                IsAllCustomizedVCAAnalysisSwitchChecked = false;
            }
        }
    }
}
