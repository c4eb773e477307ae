/*
 * A camera's thumbnail for a time: the hour it stands for, or the moment it was taken live.
 */
using System;
using System.Windows.Media.Imaging;

namespace MELTALIX.Search.WPF.Constants
{
    public class CameraThumbnailEventArgs : EventArgs
    {
        public Guid CameraGuid { get; }
        public DateTime Time { get; }
        public BitmapSource Thumbnail { get; }

        public CameraThumbnailEventArgs(Guid cameraGuid, DateTime time, BitmapSource thumbnail)
        {
            CameraGuid = cameraGuid;
            Time = time;
            Thumbnail = thumbnail;
        }
    }
}
