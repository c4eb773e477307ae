/*
 * A camera the search can look through. VCACapability 0 means the camera cannot be searched;
 * the selection and the thumbnail change while shown.
 */
using System.Windows.Media;
using MELTALIX.Search.WPF.ViewModels;

namespace MELTALIX.Search.WPF.Models
{
    public class CameraModel : ViewModelBase
    {
        private bool _isSelected;
        private ImageSource _thumbnail;

        public string Name { get; set; }
        public string CameraGuid { get; set; }
        public int VCACapability { get; set; }
        public bool HasSceneSearchLicense { get; set; }
        public bool IsEnabled => VCACapability > 0;

        public ImageSource Thumbnail
        {
            get { return _thumbnail; }
            set { _thumbnail = value; OnPropertyChanged(nameof(Thumbnail)); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }
    }
}
