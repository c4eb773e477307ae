/*
 * Caches camera thumbnails by camera and hour, fetches missing ones in the background from the SDK
 * video snapshot report, and raises an event when one arrives. GetCameraThumbnail reads the cache
 * under a lock and, on a miss, starts GetOrAddSnapshot. GetOrAddSnapshot merges concurrent
 * requests for the same camera and hour into one Lazy task, allows three fetches at a time and
 * stores the result. The cache holds at most 1000 entries and evicts them in insertion order.
 * CleanupPendingTask drops finished pending tasks so that a later miss can fetch again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Queries.Video;
using MELTALIX.Search.WPF.Constants;

namespace MELTALIX.DeepSearch.Client.TilePages
{
    public class CameraThumbnailManager
    {
        /// <summary>
        /// Maps camera id to hour-rounded time to bitmap. Both the reads in GetCameraThumbnail and
        /// the writes in GetOrAddSnapshot lock on this dictionary.
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<DateTime, BitmapSource>> _cameraThumbnails = new Dictionary<Guid, Dictionary<DateTime, BitmapSource>>();
        /// <summary>
        /// Keeps cache entries in insertion order, oldest first, and is changed only under the same
        /// lock; it serves only to pick the entry to evict.
        /// </summary>
        private readonly LinkedList<(Guid CameraId, DateTime Time)> _cameraThumbnailsOrder = new LinkedList<(Guid CameraId, DateTime Time)>();
        private readonly int _maxCacheSize = 1000;
        /// <summary>
        /// Holds one Lazy task per camera and hour. Under a race GetOrAdd may build extra Lazy
        /// wrappers, but only the stored one is kept and ExecutionAndPublication runs its body
        /// once. The semaphore declared beside it caps concurrent fetches at three.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<DateTime, Lazy<Task>>> _pendingTasks =
            new ConcurrentDictionary<Guid, ConcurrentDictionary<DateTime, Lazy<Task>>>(); private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(3);

        private IEngine Engine { get; }


        /// <summary>
        /// When the fetch was started by GetCameraThumbnail, this is raised on a thread-pool
        /// thread, not the caller's thread.
        /// </summary>
        public event EventHandler<CameraThumbnailEventArgs> CameraThumbnailUpdated;

        public CameraThumbnailManager(IEngine engine)
        {
            Engine = engine;
        }

        public BitmapSource GetCameraThumbnail(Guid cameraId, DateTime requestTime)
        {
            // Truncates to the start of the hour, so 14:37:12 becomes 14:00:00 on the same date
            // and every request within that hour shares one cache entry.
            var time = requestTime.Date.AddHours(requestTime.Hour);
            lock (_cameraThumbnails)
            {
                if (_cameraThumbnails.TryGetValue(cameraId, out var cameraDict) &&
                    cameraDict.TryGetValue(time, out var bitmap))
                {
                    return bitmap;
                }
            }

            // Start async fetch without blocking UI thread
            Task.Run(() => GetOrAddSnapshot(cameraId, requestTime));
            // A miss returns null at once, and the image arrives later through
            // CameraThumbnailUpdated. Further misses in the same hour join the pending task
            // instead of starting another fetch.
            return null;
        }

        public async Task GetOrAddSnapshot(Guid cameraId, DateTime requestTime)
        {
            // Uses the same hour rounding as GetCameraThumbnail, so the pending-task keys match
            // the cache keys.
            var time = requestTime.Date.AddHours(requestTime.Hour);

            var cameraTasks = _pendingTasks
                    .GetOrAdd(cameraId, _ => new ConcurrentDictionary<DateTime, Lazy<Task>>());

            // Every caller for the key awaits the same task. A failed fetch leaves a faulted task
            // under that key until CleanupPendingTask removes it.
            await cameraTasks.GetOrAdd(time, _ => new Lazy<Task>(async () =>
                {
                    await _semaphore.WaitAsync();
                    try
                    {
                        // Passes both the hour-rounded time and the exact request time, and the
                        // snapshot query searches around each of them.
                        var imageSource = await GetCameraSnapshot(cameraId, time, requestTime);

                        if (imageSource != null)
                        {
                            lock (_cameraThumbnails)
                            {
                                if (!_cameraThumbnails.ContainsKey(cameraId))
                                {
                                    _cameraThumbnails[cameraId] = new Dictionary<DateTime, BitmapSource>();
                                }
                                _cameraThumbnails[cameraId][time] = imageSource;
                                _cameraThumbnailsOrder.AddLast((cameraId, time));

                                // Evicts one entry per insert. For example, the 1001st insert
                                // removes the first stored entry, and that camera's inner
                                // dictionary is dropped if it is left empty.
                                if (_cameraThumbnailsOrder.Count > _maxCacheSize)
                                {
                                    var removed = _cameraThumbnailsOrder.First.Value;
                                    _cameraThumbnailsOrder.RemoveFirst();

                                    if (_cameraThumbnails.TryGetValue(removed.CameraId, out var removedCamera))
                                    {
                                        removedCamera.Remove(removed.Time);
                                        if (removedCamera.Count == 0)
                                        {
                                            _cameraThumbnails.Remove(removed.CameraId);
                                        }
                                    }
                                }
                            }
                            // Raised after the lock is released, so slow handlers do not hold up
                            // cache readers. A null snapshot raises nothing.
                            CameraThumbnailUpdated?.Invoke(this, new CameraThumbnailEventArgs(cameraId, time, imageSource));
                        }
                    }
                    finally
                    {
                        // Released in finally, so a query or conversion that throws still frees
                        // its slot.
                        _semaphore.Release();
                    }
                }, LazyThreadSafetyMode.ExecutionAndPublication))
                .Value;
        }

        /// <summary>
        /// Removes only tasks that have started and completed, whether they succeeded or failed, so
        /// a later request for that camera and hour fetches again. Tasks that are still running are
        /// kept.
        /// </summary>
        public void CleanupPendingTask()
        {
            foreach (var cameraId in _pendingTasks.Keys)
            {
                if (_pendingTasks.TryGetValue(cameraId, out var cameraTasks))
                {
                    foreach (var time in cameraTasks
                        .Where(kv => kv.Value.IsValueCreated && kv.Value.Value.IsCompleted)
                        .Select(kv => kv.Key)
                        .ToList())
                    {
                        cameraTasks.TryRemove(time, out _);
                    }

                    if (cameraTasks.IsEmpty)
                    {
                        _pendingTasks.TryRemove(cameraId, out _);
                    }
                }
            }
        }

        /// <summary>
        /// Get thumbnail for camera
        /// </summary>
        /// <param name="cameraGuid">Camera guid</param>
        /// <param name="dateTime">Date time</param>
        private async Task<BitmapSource> GetCameraSnapshot(Guid cameraGuid, DateTime dateTime, DateTime requestTime)
        {
            const int CONN_TIMEOUT = 5000;
            const int PAGE_SIZE = 200;
            const int MAX_RETRIES = 3;

            // ToUniversalTime treats a DateTime of Unspecified kind as local time.
            var queryStart = dateTime.ToUniversalTime();
            var queryEnd = requestTime.ToUniversalTime();

            var query = (VideoThumbnailQuery)Engine.ReportManager.CreateReportQuery(Genetec.Sdk.ReportType.VideoSnapshots);
            query.Cameras.Add(cameraGuid);
            // Sets three windows: ±5 s around the hour start, ±5 s around the request and ±15 min
            // around the request. For a 14:37:12 request, before UTC conversion, they are
            // 13:59:55–14:00:05, 14:37:07–14:37:17 and 14:22:12–14:52:12.
            query.AddTimestampRange(cameraGuid, queryStart.AddSeconds(-5), queryStart.AddSeconds(5), 1, PAGE_SIZE);
            query.AddTimestampRange(cameraGuid, queryEnd.AddSeconds(-5), queryEnd.AddSeconds(5), 1, PAGE_SIZE);
            query.AddTimestampRange(cameraGuid, queryEnd.AddMinutes(-15), queryEnd.AddMinutes(15), 1, PAGE_SIZE);
            // This source cancels only the timeout delays, not the SDK query.
            using (var cts = new CancellationTokenSource())
            {
                // Retry the thumbnail query up to 3 times
                for (int attempt = 0; attempt < MAX_RETRIES; attempt++)
                {
                    // Each attempt gets a fresh 5-second delay, and when the delay wins the loop
                    // moves on to the next attempt.
                    Task timeoutTask = Task.Delay(CONN_TIMEOUT, cts.Token);

                    // The SDK query pattern.
                    Task<QueryCompletedEventArgs> snapshotTask = Task.Factory.FromAsync(query.BeginQuery, query.EndQuery, null);
                    if ((await Task.WhenAny(snapshotTask, timeoutTask)) != timeoutTask)
                    {
                        // Process the result
                        QueryCompletedEventArgs args = await snapshotTask;

                        // Takes the first row whose Thumbnail column is neither null nor empty,
                        // from all three ranges in the order the result table returns them.
                        byte[] snapshotBytes = args.Data.AsEnumerable()
                            .Where(row =>
                            {
                                return !row.IsNull("Thumbnail");
                            })
                            .Select(row => row.Field<byte[]>("Thumbnail")).Where(row =>
                            {
                                // Check that we actually got a thumbnail image
                                return row.Length > 0;
                            }).FirstOrDefault();

                        if (snapshotBytes != null && snapshotBytes.Length > 0)
                        {
                            // Cancel the timeout to free resources. Only here, since the next
                            // attempts wait on the same token.
                            cts.Cancel();

                            // Convert image bytes to a bitmap
                            return ByteArrayToBitmapSource(snapshotBytes);
                        }
                        else
                        {
                            // Continue looping to next attempt if there's no thumbnail found
                            continue;
                        }
                    }
                }

                // Return sdk thumbnail if no thumbnails were found on db
                var camera = Engine.GetEntity(cameraGuid) as Camera;
                // Reached after three attempts time out or return no image. It falls back to the
                // entity's own thumbnail, or returns null when the entity is not a Camera.
                if (camera != null)
                {
                    return camera.Thumbnail;
                }
                else return null;
            }
        }

        /// <summary>
        /// Convert byte to BitmapSource
        /// </summary>
        private static BitmapSource ByteArrayToBitmapSource(byte[] imageData)
        {
            using (var stream = new MemoryStream(imageData))
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad makes EndInit read the whole stream, so disposing the stream on return is
                // fine. Freeze lets event handlers use the bitmap from threads other than the pool
                // thread that built it.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();

                return image;
            }
        }

    }
}
