/*
 * One camera of the deep search configuration: its validated features, its switches and how the
 * plug-in reaches it. The customized VCA analysis switch is enabled only for cameras whose
 * validation gave features.
 */
using System;
using System.Windows.Media;
using MELTALIX.Search.WPF.ViewModels;

namespace MELTALIX.Search.WPF.Genetec.ViewModels
{
    public class CameraDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Used as the starting value of _httpsPort, while UseHttps starts false, so a new camera
        /// has port 443 but HTTPS turned off.
        /// </summary>
        public const int DefaultHttpsPort = 443;

        private string _name;
        private ImageSource _icon;
        private string _features;
        private string _status;
        private bool _isObjMetaRecordingActive;
        private bool _isCustomizedVCAAnalysisSwitchChecked;
        private bool _useHttps;
        private int _httpsPort = DefaultHttpsPort;
        private bool _isSelected;
        private Guid _id;
        private string _cameraSimulatorPath;

        /// <summary>
        /// Like the other setters in this class, this one raises PropertyChanged on every
        /// assignment, even when the value does not change.
        /// </summary>
        public Guid Id
        {
            get => _id;
            set { _id = value; OnPropertyChanged(nameof(Id)); }
        }

        public string CameraSimulatorPath
        {
            get => _cameraSimulatorPath;
            set { _cameraSimulatorPath = value; OnPropertyChanged(nameof(CameraSimulatorPath)); }
        }

        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        public ImageSource Icon
        {
            get => _icon;
            set { _icon = value; OnPropertyChanged(nameof(Icon)); }
        }

        public string Features
        {
            get => _features;
            set
            {
                _features = value;
                OnPropertyChanged(nameof(Features));
                // IsCustomizedVCAAnalysisSwitchEnabled has no setter, so its change is raised
                // here; without it, bindings to the enabled state would not refresh when Features
                // changes.
                OnPropertyChanged(nameof(IsCustomizedVCAAnalysisSwitchEnabled));
            }
        }

        /// <summary>
        /// A null or empty Features gives false, and so does exactly "Invalid". The match is
        /// case-sensitive, so "invalid" gives true, as does "ForensicSearch, FaceSearch".
        /// </summary>
        public bool IsCustomizedVCAAnalysisSwitchEnabled => !string.IsNullOrEmpty(Features) && Features != "Invalid";

        public string Status
        {
            get => _status;
            set { _status = value; OnPropertyChanged(nameof(Status)); }
        }

        public bool IsObjMetaRecordingActive
        {
            get => _isObjMetaRecordingActive;
            set { _isObjMetaRecordingActive = value; OnPropertyChanged(nameof(IsObjMetaRecordingActive)); }
        }

        /// <summary>
        /// Stored independently of the enabled state: a change to Features does not clear this
        /// flag.
        /// </summary>
        public bool IsCustomizedVCAAnalysisSwitchChecked
        {
            get => _isCustomizedVCAAnalysisSwitchChecked;
            set { _isCustomizedVCAAnalysisSwitchChecked = value; OnPropertyChanged(nameof(IsCustomizedVCAAnalysisSwitchChecked)); }
        }

        public bool UseHttps
        {
            get => _useHttps;
            set { _useHttps = value; OnPropertyChanged(nameof(UseHttps)); }
        }

        public int HttpsPort
        {
            get => _httpsPort;
            // Any int is accepted; no port range is checked.
            set { _httpsPort = value; OnPropertyChanged(nameof(HttpsPort)); }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }
    }
}
