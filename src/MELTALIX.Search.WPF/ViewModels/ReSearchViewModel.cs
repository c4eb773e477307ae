/*
 * The result that a re-search looks for again, shown with its thumbnails and key detail. The
 * clear button leaves re-search mode and then raises ClearReSearchButtonClickEvent.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using MELTALIX.Search.WPF.Commands;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class ReSearchViewModel : ViewModelBase
    {
        private bool _isReSearch;
        private ImageSource _fullContentThumbnail;
        private ImageSource _keyDetailThumbnail;
        private string _keyDetailText;

        /// <summary>
        /// Raised after IsReSearch has become false, so IsReSearch's PropertyChanged handlers,
        /// including the IsReidSearch relay, have already run.
        /// </summary>
        public event EventHandler ClearReSearchButtonClickEvent;

        public ReSearchViewModel()
        {
            ClearCommand = new RelayCommand(parameter =>
            {
                // Clearing resets only the flag; the thumbnails and the key detail text keep their
                // values.
                IsReSearch = false;
                ClearReSearchButtonClickEvent?.Invoke(this, EventArgs.Empty);
            });
        }

        public ICommand ClearCommand { get; }

        public bool IsReSearch
        {
            get { return _isReSearch; }
            // Raises on every assignment, so ClearCommand raises IsReSearch even when it is
            // already false.
            set { _isReSearch = value; OnPropertyChanged(nameof(IsReSearch)); }
        }

        public ImageSource FullContentThumbnail
        {
            get { return _fullContentThumbnail; }
            set { _fullContentThumbnail = value; OnPropertyChanged(nameof(FullContentThumbnail)); }
        }

        public ImageSource KeyDetailThumbnail
        {
            get { return _keyDetailThumbnail; }
            set { _keyDetailThumbnail = value; OnPropertyChanged(nameof(KeyDetailThumbnail)); }
        }

        public string KeyDetailText
        {
            get { return _keyDetailText; }
            set { _keyDetailText = value; OnPropertyChanged(nameof(KeyDetailText)); }
        }
    }
}
