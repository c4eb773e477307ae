/*
 * One result as the results window shows it: its time, object, thumbnails and key detail, with
 * what a re-search of it needs in ReidSearchCriteria.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class SearchResultViewModel : ViewModelBase
    {
        private BitmapSource _cameraThumbnail;
        private bool _isThumbnailDisplayed = true;

        /// <summary>
        /// These auto-properties raise no PropertyChanged, so they must be set before the view
        /// reads them; changing them later does not update the view.
        /// </summary>
        public ReidSearchCriteria ReidSearchCriteria { get; set; } = new ReidSearchCriteria();
        public SearchResultModel SearchResultModel { get; set; }
        public string StartTime { get; set; }
        public string WKTTrace { get; set; }
        public string ObjectType { get; set; }
        public bool SupportReid { get; set; }
        public ImageSource FullContentThumbnail { get; set; }
        public ImageSource KeyDetailThumbnail { get; set; }
        public string KeyDetailText { get; set; }

        /// <summary>
        /// Unlike the properties above, this one notifies, because the thumbnail can arrive after
        /// the result is shown (see UpdateCameraThumbnail in the results window view model).
        /// </summary>
        public BitmapSource CameraThumbnail
        {
            get { return _cameraThumbnail; }
            set { _cameraThumbnail = value; OnPropertyChanged(nameof(CameraThumbnail)); }
        }

        public bool IsThumbnailDisplayed
        {
            get { return _isThumbnailDisplayed; }
            private set { _isThumbnailDisplayed = value; OnPropertyChanged(nameof(IsThumbnailDisplayed)); }
        }

        /// <summary>
        /// The setter is private, so this is the only way outside code hides or shows the
        /// thumbnail.
        /// </summary>
        public void SetThumbnailDisplay(bool display)
        {
            IsThumbnailDisplayed = display;
        }

        /// <summary>
        /// Decodes a base64 image; null for none.
        /// </summary>
        public static BitmapImage LoadBase64(string base64)
        {
            // A null or empty string gives null rather than an empty image.
            if (string.IsNullOrEmpty(base64))
            {
                return null;
            }
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the finished image no longer
            // depends on the MemoryStream.
            image.CacheOption = BitmapCacheOption.OnLoad;
            // Convert.FromBase64String throws FormatException on text that is not valid base64,
            // and nothing here catches it.
            image.StreamSource = new MemoryStream(Convert.FromBase64String(base64));
            image.EndInit();
            // Freezing makes the bitmap read-only and usable from threads other than the one that
            // built it, so results created off the UI thread can still be bound.
            image.Freeze();
            return image;
        }
    }
}
