/*
 * Fetches a current thumbnail for each camera in CameraGuids on a timer and raises
 * LiveCameraThumbnailUpdated for each image it gets. The constructor starts a threading timer that
 * fires after 10 seconds and then hourly. IsActivated stops the timer, or restarts it with a due
 * time that keeps the hourly spacing from the last tick. Each tick starts one task per camera.
 * Each task runs a VideoThumbnailQuery, with up to three attempts that each time out after 5
 * seconds, and turns the first nonempty thumbnail into a frozen BitmapSource. Events are raised
 * from thread-pool threads, not from a UI thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Genetec.Sdk;
using Genetec.Sdk.Queries.Video;
using MELTALIX.Search.WPF.Constants;


namespace MELTALIX.DeepSearch.Server.Modules
{
    #region LiveCameraThumbnailManager

    /// <summary>
    /// The manager of live camera thumbnail.
    /// </summary>
    internal class LiveCameraThumbnailManager
    {
        #region Event

        /// <summary>
        /// Occurs when a camera thumbnail has been updated.
        /// </summary>
        public event EventHandler<CameraThumbnailEventArgs> LiveCameraThumbnailUpdated;

        #endregion

        #region Local Fields

        /// <summary>
        /// Starts true to match the timer that the constructor starts.
        /// </summary>
        private bool _isActivated = true;

        private System.Threading.Timer _cameraThumbnailTimer;

        /// <summary>
        /// MinValue makes the first resume compute a due time of zero, so a fetch runs at once.
        /// </summary>
        private DateTime _lastGetThumbnailTime = DateTime.MinValue;

        /// <summary>
        /// Read on the timer's callback thread each time the timer fires.
        /// </summary>
        public List<Guid> CameraGuids = new List<Guid>();

        private readonly TimeSpan _getThumbnailPeriod = TimeSpan.FromHours(1);

        #endregion

        #region Properties

        /// <summary>
        /// Gets the SDK engine.
        /// </summary>
        private IEngine Engine { get; }

        /// <summary>
        /// True to start pulling camera thumbnails from the Server.
        /// </summary>
        public bool IsActivated
        {
            get => _isActivated;
            set
            {
                // Setting the same value again does nothing, so repeated assignments never
                // reschedule the timer.
                if (_isActivated != value)
                {
                    _isActivated = value;
                    if (_isActivated)
                    {
                        var curTime = DateTime.Now;
                        var timeSpan = curTime - _lastGetThumbnailTime;
                        // Example: last tick 20 minutes ago gives a due time of 40 minutes. A last
                        // tick at least an hour ago gives a due time of zero, so the fetch runs
                        // now.
                        var dueTime = timeSpan > _getThumbnailPeriod
                            ? TimeSpan.Zero
                            : _getThumbnailPeriod - timeSpan;
                        _cameraThumbnailTimer?.Change(dueTime, _getThumbnailPeriod);
                    }
                    else
                    {
                        // -1 means infinite for both due time and period. This stops the timer
                        // without disposing it, so it can be restarted later.
                        _cameraThumbnailTimer?.Change(-1, -1);
                    }
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveCameraThumbnailManager"/> class
        /// </summary>
        internal LiveCameraThumbnailManager(IEngine engine)
        {
            Engine = engine;
            StartCameraThumbnailTimer();
        }

        /// <summary>
        /// Dispose camera thumbnail timer
        /// </summary>
        internal void Dispose()
        {
            _cameraThumbnailTimer?.Dispose();
            // Clearing the field turns later IsActivated changes into no-ops through the
            // null-conditional calls.
            _cameraThumbnailTimer = null;
        }

        #endregion

        #region Local Methods

        private void StartCameraThumbnailTimer()
        {
            _cameraThumbnailTimer = new System.Threading.Timer(GetCamerasThumbnail, null,
                TimeSpan.FromSeconds(10), _getThumbnailPeriod);

            GC.KeepAlive(_cameraThumbnailTimer);
        }

        private void GetCamerasThumbnail(object state = null)
        {
            // Recorded when the tick starts, not when the fetches finish, and IsActivated measures
            // its spacing from this time.
            _lastGetThumbnailTime = DateTime.Now;

            // Each task runs without being awaited, so the tick returns at once and cameras are
            // fetched in parallel.
            foreach (var guid in CameraGuids)
                Task.Run(() => GetCurrentTimeThumbnail(guid));
        }

        private async Task GetCurrentTimeThumbnail(Guid cameraId)
        {
            // This local time is reported in the event, while GetCameraSnapshot converts its own
            // copy to UTC for the query.
            var currentTime = DateTime.Now;
            var image = await GetCameraSnapshot(cameraId, currentTime);
            if (image != null)
                LiveCameraThumbnailUpdated?.Invoke(this, new CameraThumbnailEventArgs(cameraId, currentTime, image));
        }

        /// <summary>
        /// OnLoad reads the whole stream during EndInit, so the image no longer needs the stream
        /// when the using block disposes it.
        /// </summary>
        private static BitmapSource ByteArrayToBitmapSource(byte[] imageData)
        {
            using (var ms = new MemoryStream(imageData))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                // A frozen bitmap can be read from any thread, which matters because the event is
                // raised off the UI thread.
                image.Freeze();
                return image;
            }
        }

        private async Task<BitmapSource> GetCameraSnapshot(Guid cameraGuid, DateTime dateTime)
        {
            const int time = 5000;
            const int attempts = 3;
            const int jpgSize = 720;

            dateTime = dateTime.ToUniversalTime();

            var snapshotQuery = (VideoThumbnailQuery)Engine.ReportManager
                .CreateReportQuery(ReportType.VideoThumbnail);

            snapshotQuery.Cameras.Add(cameraGuid);
            // Asks for two windows ending at the requested time: the last 5 seconds and the last 5
            // minutes.
            snapshotQuery.AddTimestampRange(cameraGuid, dateTime.AddSeconds(-5), dateTime, 1, jpgSize);
            snapshotQuery.AddTimestampRange(cameraGuid, dateTime.AddMinutes(-5), dateTime, 1, jpgSize);


            for (var i = 0; i < attempts; i++)
            {
                // A fresh 5-second timer is created for each attempt. If it finishes first, the
                // attempt is skipped and the next one starts, so three timeouts cost about 15
                // seconds and return null.
                var task = Task.Delay(time);
                var queryTask = Task.Factory.FromAsync(snapshotQuery.BeginQuery, snapshotQuery.EndQuery, null);
                if (await Task.WhenAny(queryTask, task) == task)
                    continue;

                // The query has already completed here. Awaiting it rethrows the query's exception
                // if it failed.
                var result = await queryTask;

                var imageResult = from row in result.Data.AsEnumerable()
                    where !row.IsNull("Thumbnail")
                    select row.Field<byte[]>("Thumbnail");

                // Skips rows whose thumbnail is an empty array and yields null when no row has
                // image bytes.
                var firstImage = imageResult.FirstOrDefault(row => row.Length != 0);
                if (firstImage != null && firstImage.Length != 0) return ByteArrayToBitmapSource(firstImage);
            }

            // A null return means GetCurrentTimeThumbnail raises no event for this camera on this
            // tick.
            return null;
        }

        #endregion
    }

    #endregion
}
