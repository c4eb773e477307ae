/*
 * Runs a search tile page that starts searches, lists their results and plays back the recorded
 * video of a chosen result in a single tile, with an overlay drawn over it. Initialize connects
 * the search panel view model, a query manager and two thumbnail managers. Queries run on a worker
 * thread, and results and end notices return to the UI through RunOnUIThread. Clicking a result
 * builds or reuses a VideoContent in the first state, sets a looping window padded by five
 * seconds, and fits the overlay canvas to the camera stream's aspect ratio. Plugin configuration
 * comes from a role entity found by paging an entity configuration report, and is reloaded on
 * logon and when that role is invalidated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Entities.Video;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Workspace.Monitors;
using Genetec.Sdk.Workspace.Pages;
using Genetec.Sdk.Workspace.Pages.Contents;
using Genetec.Sdk.Workspace.Pages.Tiles;
using Genetec.Sdk.Workspace.SharedComponents;
using Newtonsoft.Json;
using PluginConfig = MELTALIX.DeepSearch.Common.PluginConfig;
using MELTALIX.DeepSearch.Client.ClientQuery;
using MELTALIX.DeepSearch.Common;
using MELTALIX.DeepSearch.Common.TilePages;
using MELTALIX.DeepSearch.Server.Modules;
using MELTALIX.Search.CameraDriver;
using MELTALIX.Search.ClientQuery;
using MELTALIX.Search.Export;
using MELTALIX.Search.WPF.Constants;
using MELTALIX.Search.WPF.Genetec.ViewModels;
using MELTALIX.Search.WPF.Models;
using MELTALIX.Search.WPF.ViewModels;
using QueryResult = MELTALIX.Search.WPF.Models.SearchResultModel;

namespace MELTALIX.DeepSearch.Client.TilePages
{
    [Page(typeof(DeepSearchTilePageDescriptor))]
    public class DeepSearchTilePage :
        TilePage
    {
        /// <summary>
        /// Guards SubscribeSdkEngine and UnsubscribeSdkEngine so the SDK handlers are attached at
        /// most once for this page.
        /// </summary>
        private bool _sdkEngineEventSubscribed; 
        private DeepSearchTilePageView               _view;
        /// <summary>
        /// Result now being previewed; null means nothing is selected. OnGroupBoxClick compares
        /// against it to ignore a repeated click, and OnActivated checks it to decide whether to
        /// clear the state content.
        /// </summary>
        private SearchResultModel                    _currentSearchResultModel;
        /// <summary>
        /// Shared canvas taken from the monitor in OnActivated, and put back into TilesHost by
        /// ViewSizeChangedEvent.
        /// </summary>
        private SharedComponent                      _tileCanvas;
        private CameraThumbnailManager               _cameraThumbnailManager;

        /// ---------------------------
        /// Private properties
        private DateTime _loopingStartTime = DateTime.MinValue;
        /// <summary>
        /// Padded loop bounds set by SetVideoContent and compared by IsVideoLoopingTimeCorrect;
        /// both stay at MinValue until a result is chosen.
        /// </summary>
        private DateTime _loopingEndTime = DateTime.MinValue;

        /// Retry Loop Properties
        private const int _maxRetryCount = 5;
        /// <summary>
        /// Counts the SetLooping retries made from VideoTimeChangedEvent. It is shared by every
        /// VideoContent and goes back to zero once the loop is confirmed or the limit of five is
        /// reached.
        /// </summary>
        private int _retryCount = 0;

        /// Live Camera Thumbnail Manager
        private LiveCameraThumbnailManager _liveCameraThumbnailManager;

        /// <summary>
        /// Guid of the role entity whose configuration was loaded; every place that sets it also
        /// copies it to QueryManager.PluginGuid.
        /// </summary>
        private Guid _pluginGuid;

        /// ---------------------------
        /// Public properties
        public GenetecSearchPanelViewModel GenetecSearchPanelViewModel { get; set; }
        public QueryManagerBase QueryManager { get; set; }
        public SearchCriteriaSummaryViewModel SearchCriteriaSummaryViewModel { get; set; } = new SearchCriteriaSummaryViewModel();
        public Guid PluginGuid   
        { 
            get => _pluginGuid;
            set => _pluginGuid = value;
        }

        /// ---------------------------

        /// ---------------------------
        /// Constructor
        public DeepSearchTilePage()
        {
        }

        /// <summary>
        /// No page state is persisted: Serialize returns null and Deserialize ignores its data.
        /// </summary>
        protected override byte[] Serialize()
        {
            return null;
        }

        protected override void Deserialize(byte[] data)
        {
        }

        /// ---------------------------
        /// Intialize

        protected override void Initialize()
        {
            SubscribeSdkEngine();
            GenetecSearchPanelViewModel = new GenetecSearchPanelViewModel();
            // The panel calls StartQuery with the filter, time range and maximum result count.
            GenetecSearchPanelViewModel.StartQueryAction = StartQuery;
            GenetecSearchPanelViewModel.GroupBoxClickEvent += GenetecSearchPanelViewModel_GroupBoxClickEvent;
            GenetecSearchPanelViewModel.ExportButtonClickEvent += GenetecSearchPanelViewModel_ExportButtonClickEvent;
            GenetecSearchPanelViewModel.CancelQueryClickEvent += GenetecSearchPanelViewModel_CancelQueryClickEvent;
            // The query manager is keyed by the tile guid. Its callbacks can arrive off the UI
            // thread, so the handlers below marshal their UI work through RunOnUIThread.
            QueryManager = new GenetecQueryManager(Workspace, DeepSearchTileFields.TileGuid);
            QueryManager.OnCurrentQueryGuidChanged = SendQueryGuid;
            QueryManager.QueryEndedAction += QueryEnded;
            QueryManager.AddQueryResultAction += AddQueryResult;

            _view = new DeepSearchTilePageView();
            _view.SearchPanel.DataContext = GenetecSearchPanelViewModel;
            _view.SummaryView.DataContext = SearchCriteriaSummaryViewModel;
            _view.SizeChanged += ViewSizeChangedEvent;
            _currentSearchResultModel = null;
            View = _view;

            _cameraThumbnailManager = new CameraThumbnailManager(Workspace.Sdk);
            _cameraThumbnailManager.CameraThumbnailUpdated += CameraThumbnailUpdated_Event;
            // The page starts with the video host hidden and the nothing-to-preview message shown.
            ShowNoResultsOverlay();

            // Initialize the live camera thumbnail manager
            _liveCameraThumbnailManager = new LiveCameraThumbnailManager(Workspace.Sdk);
            _liveCameraThumbnailManager.LiveCameraThumbnailUpdated += LiveCameraThumbnailUpdatedEvent;
            // Live thumbnails follow the page's activation state, which OnActivated and
            // OnDeactivated toggle later.
            _liveCameraThumbnailManager.IsActivated = IsActive;
        }

        protected override void OnActivated(Monitor monitor)
        {            

            if (_currentSearchResultModel == null)
            {
                // With no result selected, the first state's content is dropped so a previous
                // video does not reappear.
                States[0].Content = null;
            }

            // A null monitor short-circuits the whole chain, leaving _tileCanvas null and
            // TilesHost empty.
            _tileCanvas = monitor?.SharedComponents[SharedComponents.TileCanvas].FirstOrDefault();
            if (_tileCanvas != null)
            {
                _view.TilesHost.Content = _tileCanvas;
                _tileCanvas?.Connect();
                // A 1x1 pattern gives the single tile that States[0] fills.
                Pattern = TilePattern.Create(1, 1);
            }

            // Resends the overlay of the current result, which may be null, after the page is
            // shown again.
            SetOverlay(_currentSearchResultModel);
            _liveCameraThumbnailManager.IsActivated = true;
        }

        protected override void OnDeactivated(Monitor monitor)
        {
            // The canvas is disconnected and detached from the host so the next OnActivated can
            // connect it again.
            _tileCanvas?.Disconnect();
            _view.TilesHost.Content = null;
            _liveCameraThumbnailManager.IsActivated = false;
        }

        private void GenetecSearchPanelViewModel_CancelQueryClickEvent(object sender, EventArgs e)
        {
            QueryManager.CancelQuery();
        }

        private void GenetecSearchPanelViewModel_ExportButtonClickEvent(object sender, List<QueryResult> searchResultModels)
        {
            // Exporter returns the folder it wrote to, and the panel shows that path and the
            // status.
            var path = Exporter(searchResultModels);

            GenetecSearchPanelViewModel.UpdateExportPathAndStatus(path);
        }

        private void GenetecSearchPanelViewModel_GroupBoxClickEvent(object sender, QueryResult e)
        {
            OnGroupBoxClick(e);
        }

        /// ---------------------------
        /// View Event


        private void CameraThumbnailUpdated_Event(object sender, CameraThumbnailEventArgs cameraThumbnailEventArgs)
        {
            GenetecSearchPanelViewModel.UpdateCameraThumbnail(cameraThumbnailEventArgs);
        }

        private void ViewSizeChangedEvent(object sender, EventArgs args)
        {
            /// The SharedComponent can only be connected once in the Genetec SDK.
            /// To display the SharedComponent in multiple places in DeepSearchTile, 
            /// the container that is displaying SharedComponent is destoryed and recreated.
            Task.Run(() =>
            {
                // The swap is posted from a worker thread, so it runs on the dispatcher after the
                // SizeChanged handler has returned. If _tileCanvas is null, the host ends up
                // empty.
                Dispatcher.Invoke(() =>
                {
                    _view.TilesHost.Content = null;
                    _view.TilesHost.Content = _tileCanvas;
                });
            });
        }

        /// ---------------------------
        /// Camera strealm preview


        private void LiveCameraThumbnailUpdatedEvent(object sender, CameraThumbnailEventArgs cameraThumbnailEventArgs)
        {
            // Matching compares the stored string with Guid.ToString(), which is the lowercase
            // hyphenated form; any other stored format finds no match and the thumbnail is
            // dropped. A null Cameras list also yields no match.
            var firstEnabledCamera =
                this.GenetecSearchPanelViewModel.DeepSearchCriteria.CameraSelection.Cameras
                ?.FirstOrDefault(x => x.CameraGuid == cameraThumbnailEventArgs.CameraGuid.ToString());

            if (firstEnabledCamera is not null)
            {
                RunOnUIThread(() =>
                {
                    firstEnabledCamera.Thumbnail = cameraThumbnailEventArgs.Thumbnail;
                },
                DispatcherPriority.Background);
            }
        }

        /// ---------------------------
        /// Search Result

        private void SendQueryGuid(Guid queryGuid)
        {
            GenetecSearchPanelViewModel.SetQueryGuid(queryGuid);
        }

        private void QueryEnded()
        {
            // Pending thumbnail work is cleaned up before the panel is told that the query has
            // ended.
            _cameraThumbnailManager.CleanupPendingTask();
            RunOnUIThread(() =>
            {
                GenetecSearchPanelViewModel.QueryResultsEnded();
            },
            DispatcherPriority.Background);
        }

        private void AddQueryResult(Guid queryGuid, QueryResult searchResultModel)
        {
            // CameraID must parse as a Guid; new Guid throws on a null or malformed string.
            Guid cameraID = new Guid(searchResultModel.CameraID);
            DateTime beginTime = searchResultModel.BeginTime;
            // The thumbnail is looked up by camera and begin time on the calling thread, before
            // the UI work is dispatched.
            var cameraThumbnail = _cameraThumbnailManager.GetCameraThumbnail(cameraID, beginTime);


            RunOnUIThread(() =>
            {
                searchResultModel.CameraThumbnail = cameraThumbnail;
                GenetecSearchPanelViewModel.AddQueryResult(queryGuid, searchResultModel);

                // Once any result arrives, the overlay text changes from the no-results message to
                // a prompt to select one.
                _view.VideoOverlayText.Text = PreviewMessages.SelectResult;

            },
            DispatcherPriority.Background);
        }

        private void StartQuery(string filterData, DateTime startDateTime, DateTime endDateTime, int maximumResult)
        {
            // Runs synchronously on the caller's thread before the worker starts, so the old
            // preview is cleared before new results can arrive.
            ToggleContentVisibilityAndClearDetailInformation();
            Task.Run(() =>
            {
                // Sets the sort order right before StartQuery, so the query runs with the order
                // selected at the time of the request.
                QueryManager.IsAscending = GenetecSearchPanelViewModel.SearchResultWindowViewModel.SelectedResultOrder.Value;
                QueryManager.StartQuery(filterData, startDateTime, endDateTime, maximumResult);
            });
        }

        private void ToggleContentVisibilityAndClearDetailInformation()
        {
            // Currently, nothing is displayed
            ShowNoResultsOverlay();

            // Clear Selection
            SearchCriteriaSummaryViewModel.Items.Clear();
            // Clearing the selection makes the next click on the same result count as a new
            // selection.
            _currentSearchResultModel = null;

            // Release Video
            var state   = States.FirstOrDefault();
            var content = state?.Content;
            var videoContent =
                content?.Contents?.OfType<VideoContent>()
                      .FirstOrDefault();

            // The video is only paused, not removed, so SetVideoContent can reuse it when the next
            // result is from the same camera.
            videoContent?.Pause();
        }

        /// ---------------------------
        /// Looping Event


        private void VideoTimeChangedEvent(object sender, EventArgs e)
        {
            // Attached to each new VideoContent by SetVideoContent.
            if(sender is VideoContent videoContent)
            {
                // Stops once the window is confirmed or after five retries, and detaches itself so
                // later time changes stop resetting the loop. For example, the call that sees
                // _retryCount at 5 detaches and resets the counter to 0.
                if (_retryCount >= _maxRetryCount || IsVideoLoopingTimeCorrect(videoContent))
                {
                    videoContent.VideoTimeChanged -= VideoTimeChangedEvent;
                    _retryCount = 0;
                    return;
                }

                // Every time change seen before the loop is confirmed applies the window again.
                videoContent.SetLooping(_loopingStartTime, _loopingEndTime);
                _retryCount++;
            }
        }

        private bool IsTimeNear(DateTime time1, DateTime time2)
        {
            // The tolerance is one second, inclusive; 10:00:00.8 and 10:00:01.6 differ by 0.8 s,
            // so they count as near.
            return Math.Abs((time1 - time2).TotalSeconds) <= 1.0;
        }

        private bool IsVideoLoopingTimeCorrect(VideoContent videoContent)
        {
            if (videoContent is null)
            {
                return false;
            }

            // The current time may sit at either end, because playback wraps from the end back to
            // the start.
            var isCurrentTimeNearTimeOfInterest = 
                IsTimeNear(videoContent.CurrentTime, this._loopingStartTime) ||
                IsTimeNear(videoContent.CurrentTime, this._loopingEndTime);

            var isSelectionStartNearTimeOfInterest = 
                videoContent.SelectionStart.HasValue && IsTimeNear(videoContent.SelectionStart.Value, this._loopingStartTime);

            var isSelectionEndNearTimeOfInterest = 
                videoContent.SelectionEnd.HasValue && IsTimeNear(videoContent.SelectionEnd.Value, this._loopingEndTime);

            // All three must hold; a missing SelectionStart or SelectionEnd makes the loop count
            // as wrong.
            return isCurrentTimeNearTimeOfInterest && 
                   isSelectionStartNearTimeOfInterest && 
                   isSelectionEndNearTimeOfInterest;
        }


        private void StateChangedEvent(object sender, EventArgs e)
        {
            if (sender is VideoContent videoContent)
            {               
                /// Sometimes when video is loaded, the video is not set or looping is not set, and this 
                /// will will be recorded in VideoTimeChangedEvent.
                if (videoContent.State == VideoState.Loaded)
                {
                    // If the recording does not cover either padded bound yet, looping is applied
                    // again and the remaining checks are skipped.
                    if (!videoContent.HasVideo(this._loopingStartTime) || !videoContent.HasVideo(this._loopingEndTime))
                    {
                        videoContent.SetLooping(this._loopingStartTime, this._loopingEndTime);
                        return;
                    }

                    if (!IsVideoLoopingTimeCorrect(videoContent))
                    {
                        videoContent.SetLooping(this._loopingStartTime, this._loopingEndTime); 
                        return;
                    }

                    return;
                }

                /// Result is not found if error occured.
                if (videoContent.State == VideoState.Error)
                {
                    // On a playback error the overlay is cleared, so no detections are drawn over
                    // a tile without video.
                    ClearOverlay();
                    return;
                }

                return;
            }
        }

        private void SetVideoContent(Camera camera, DateTime startTime, DateTime endTime)
        {
            // Looping time interval(second)
            int interval = 5;

            // Example: a result from 10:00:00 to 10:00:20 loops from 09:59:55 to 10:00:25.
            // OnGroupBoxClick passes these times in UTC.
            _loopingStartTime = startTime - TimeSpan.FromSeconds(interval);
            _loopingEndTime = endTime + TimeSpan.FromSeconds(interval);

            // States.First() throws if there is no state; the page relies on the 1x1 pattern set
            // in OnActivated.
            var state = States.First();
            var content = state.Content;
            var videoContent =
                content?.Contents?.OfType<VideoContent>()
                      .FirstOrDefault();

            // Clear looping if this is a new camera
            if (videoContent is null || videoContent.EntityId != camera.Guid)
            {
                // A new player is created when there is no video content or the camera differs. It
                // plays at once with no loop set; StateChangedEvent sets the loop on Loaded, and
                // VideoTimeChangedEvent retries it.
                VideoContent newVideoContent = new VideoContent(camera.Guid);
                newVideoContent.Play();
                newVideoContent.VideoTimeChanged += VideoTimeChangedEvent;
                newVideoContent.StateChanged += StateChangedEvent;

                // The group is initialized with the workspace before it replaces the first state's
                // content.
                ContentGroup contentGroup = new ContentGroup();
                contentGroup.Initialize(Workspace);
                contentGroup.Contents.Add(newVideoContent);

                States[0].Content = contentGroup;          
            }
            else
            {
                // For the same camera, only the loop window is updated on the existing player; no
                // handlers are added again.
                videoContent.SetLooping(this._loopingStartTime, _loopingEndTime);
                videoContent.Play();
            }
        }

        /// ---------------------------
        /// Visiblity

        private static class PreviewMessages
        {
            public const string NoResults = "Currently, there is nothing to preview.";
            public const string SelectResult = "Select a search result to preview it.";
        }
        private void ShowNoResultsOverlay()
        {
            // Hidden, unlike Collapsed, keeps the host in the layout, so its ActualWidth and
            // ActualHeight stay usable for the aspect calculation in OnGroupBoxClick.
            _view.TilesHost.Visibility = Visibility.Hidden;
            _view.VideoOverlayText.Text = PreviewMessages.NoResults;
        }

        private void UpdateSearchResultInformation(QueryResult searchResultModel)
        {
            SearchCriteriaSummaryViewModel.Items.Clear();
            // Each key/value pair becomes one summary row, in the order the model returns them.
            foreach (var tuple in searchResultModel.GetSearchResultInformation())
            {
                SearchCriteriaSummaryViewModel.Items.Add(new SummaryItemViewModel() { Title = tuple.Key, Value = tuple.Value });
            }
        }  


        /// ---------------------------
        /// Visiblity

        private void OnGroupBoxClick(QueryResult searchResultModel)
        {
            // Ignores results with no camera and clicks on the result already being previewed.
            if (searchResultModel.CameraID is null || _currentSearchResultModel == searchResultModel)
            {
                return;
            }

            // Camera entity
            var camera = Workspace.Sdk.GetEntity(new Guid(searchResultModel.CameraID)) as Camera;
            // An unknown entity, or one that is not a camera, leaves the current preview
            // unchanged.
            if (camera == null)
            {
                return;
            }

            _view.TilesHost.Visibility = Visibility.Visible;
            // Video and summary are set before the stream lookups. The early returns below skip
            // only the overlay work and leave _currentSearchResultModel unchanged, so a repeat
            // click runs the whole setup again.
            SetVideoContent(camera, searchResultModel.BeginTime.ToUniversalTime(), searchResultModel.EndTime.ToUniversalTime());
            UpdateSearchResultInformation(searchResultModel);

            // Compensate the aspect ratio
            // Get stream guid of  specified camera
            var videoStreamUsage = camera.StreamUsages.FirstOrDefault();
            if (videoStreamUsage == null)
            {
                return;
            }

            // Get detail stream of Id
            var videoStream = (VideoStream)Workspace.Sdk.GetEntity(videoStreamUsage.Stream);
            if (videoStream == null)
            {
                return;
            }

            // Assume the first compression is the detail stream.
            var compression = videoStream?.VideoCompressions.FirstOrDefault();
            if (compression != null)
            {
                int outputWidth = compression.ResolutionX;
                int outputHeight = compression.ResolutionY;
                int element_width = (int)_view.TilesHost.ActualWidth;
                int element_height = (int)_view.TilesHost.ActualHeight;
                // Each ratio is source pixels per host pixel on one axis, and the larger ratio
                // limits the size. For 1920x1080 into an 800x600 host: 2.4 > 1.8, so the width
                // stays 800 and the height becomes 1080 / 2.4 = 450.
                float sourceRatio = (float)outputWidth / (float)element_width;  // source / destination
                float destinationRatio = (float)outputHeight / (float)element_height; // source / destination
                int new_width = element_width;
                int new_height = element_height;

                if (sourceRatio > destinationRatio)
                {
                    new_height = (int)(outputHeight / sourceRatio);
                }
                else
                {
                    new_width = (int)(outputWidth / destinationRatio);
                }

                // The canvas size is sent before the overlay, so the overlay is drawn at the
                // fitted size.
                SetOverlayCanvasSize(new_width, new_height);
                SetOverlay(searchResultModel);
                // A result counts as current only after its overlay has been sent.
                _currentSearchResultModel = searchResultModel;
            }

        }

        private void SetOverlayCanvasSize(int new_width, int new_height)
        {
            // These overlay actions are static hooks on the module; the null-conditional call does
            // nothing while no overlay tile has set them.
            BelvaDorModule.DeepSearchOverlayTileEvents.SetCanvasSizeAction?.Invoke(new_width, new_height);
        }

        private void SetOverlay(SearchResultModel SearchResultModel)
        {
            BelvaDorModule.DeepSearchOverlayTileEvents.SetOverlayAction?.Invoke(SearchResultModel);
        }

        private void ClearOverlay()
        {
            BelvaDorModule.DeepSearchOverlayTileEvents.ClearOverlayAction?.Invoke();
        }

        private string Exporter(List<QueryResult> searchResultModels)
        {
            string directory = System.IO.Path.Combine("MELTALIX Inc", "GenetecDeepSearchPlugin");
            // Tries the personal documents folder first, then the common documents folder; if both
            // return null, the path becomes empty.
            var path = HtmlExporter.TryCreateDirectory(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal), directory) ??
                        HtmlExporter.TryCreateDirectory(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), directory) ??
                string.Empty;

            return HtmlExporter.ExportHtml(searchResultModels, path);
        }

        /// Workround
        private async Task LoadPluginConfigurationAsync()
        {
            // Iniitalize entities
            var lstEntities = new List<Guid>();
            int pageSize = 10000;
            // Requests role entities from an entity configuration report, in pages of 10000 rows.
            var entityQuery = Workspace.Sdk.ReportManager.CreateReportQuery(ReportType.EntityConfiguration) as EntityConfigurationQuery;
            entityQuery.EntityTypeFilter.Add(EntityType.Role, Array.Empty<byte>());
            entityQuery.DownloadAllRelatedData = true;
            entityQuery.StrictResults = true;
            entityQuery.Page = 1;
            entityQuery.PageSize = pageSize;

            bool finished = false;
            while (finished == false)
            {
                var completedArgs = await Task.Factory.FromAsync(entityQuery.BeginQuery, entityQuery.EndQuery, null);
                var resultCount = completedArgs.Data.Rows.Count;
                // The loop ends on a page with at most pageSize rows. A larger page adds only its
                // first pageSize rows and moves on to the next page; a page of exactly 10000 rows
                // ends the loop.
                finished = resultCount <= pageSize;
                var dataCount = finished ? resultCount : pageSize;

                for (int i = 0; i < dataCount; i++)
                {
                    lstEntities.Add((Guid)completedArgs.Data.Rows[i]["Guid"]);
                }

                entityQuery.Page++;
            }

            // Load the configuration of entity
            foreach (var entityGuid in lstEntities)
            {
                // The first role whose configuration loads becomes the plugin, and the remaining
                // roles are not checked.
                if (LoadPluginConfiguration(entityGuid))
                {
                    PluginGuid = entityGuid;
                    QueryManager.PluginGuid = PluginGuid;
                    break;
                }
            }
        }

        private bool LoadPluginConfiguration(Guid pluginGuid)
        {
            var success = false;
            RunOnUIThread(() =>
            {
                success = LoadPluginConfigurationInternal(pluginGuid);
            },
            DispatcherPriority.Background);

            return success;
        }

        private bool LoadPluginConfigurationInternal(Guid entityGuid)
        {
            var role = Workspace.Sdk.GetEntity(entityGuid) as Role;
            // Roles with any other subtype are rejected before their configuration is read.
            if(role == null || role.SubType != Globals.PluginIdentifier)
            {
                return false;
            }

            PluginConfig pluginConfig;
            // An empty or whitespace configuration falls back to the default configuration.
            if (string.IsNullOrWhiteSpace(role.SpecificConfiguration))
            {
                pluginConfig = PluginConfig.GetDefaultConfig();
            }
            else
            {
                pluginConfig = SerializationHelper.DeserializeFromString<PluginConfig>(role.SpecificConfiguration);
            }

            if (pluginConfig.DeepSearchCameras is not null)
            {
                // Add cameras to view and search class
                GenetecSearchPanelViewModel.ClearCameraList();
                // Maps camera guid strings to feature strings for the query manager;
                // Dictionary.Add throws if a CameraGuid appears twice.
                var CameraFeatures = new Dictionary<string, string>();  
                foreach( var config in pluginConfig.DeepSearchCameras)
                {
                    var cameraGuid = new Guid(config.CameraGuid);
                    var camera = Workspace.Sdk.GetEntity(cameraGuid) as Camera;
                    // Cameras that cannot be resolved are skipped and get no entry in the feature
                    // map.
                    if (camera == null)
                    {
                        continue;
                    }

                    RunOnUIThread(() =>
                    {
                        GenetecSearchPanelViewModel.AddCamera(new CameraModel()
                        {
                            Name = camera.Name,
                            CameraGuid = config.CameraGuid,
                            Thumbnail = camera.Thumbnail,
                            VCACapability = ConvertFeaturesToSearchCriteriaVCACapability(config.Features),
                            HasSceneSearchLicense = ConvertFeaturesToHasSceneSearchLicense(config.Features),
                        });
                    },
                    DispatcherPriority.Background);

                    CameraFeatures.Add(config.CameraGuid, config.Features);
                }

                // The feature map is replaced as a whole. Afterwards, the live thumbnail manager
                // is given only the enabled cameras from the panel.
                QueryManager.CameraFeatures = CameraFeatures;

                // Reinitialize camera thumbnail updater
                _liveCameraThumbnailManager.CameraGuids = this.GenetecSearchPanelViewModel.DeepSearchCriteria.CameraSelection.Cameras
                    .Where(x => x.IsEnabled)
                    .Select(x => new Guid(x.CameraGuid))
                    .ToList();
            }

            // Returns true whenever the role matches, including when it lists no cameras.
            return true;
        }
        
        private void SubscribeSdkEngine()
        {
            // Without an SDK nothing is attached; otherwise the first configuration load starts
            // here and is not awaited.
            if (Workspace.Sdk is not null && _sdkEngineEventSubscribed is false)
            {
                Workspace.Sdk.LoginManager.LoggedOn += this.OnEngineLoggedOn;
                Workspace.Sdk.EntitiesInvalidated += this.OnEntitiesInvalidated;
                this._sdkEngineEventSubscribed = true;

                // This approach will only trigger the action one time， not per monitor.
                _ = LoadPluginConfigurationAsync();
            }
        }

        private void UnsubscribeSdkEngine()
        {
            if (Workspace.Sdk is not null && this._sdkEngineEventSubscribed is true)
            {
                Workspace.Sdk.LoginManager.LoggedOn -= this.OnEngineLoggedOn;
                Workspace.Sdk.EntitiesInvalidated -= this.OnEntitiesInvalidated;
                this._sdkEngineEventSubscribed = false;
            }
        }

        private void OnEngineLoggedOn(object sender, LoggedOnEventArgs e)
        {
            // Each logon starts a fresh configuration load; the returned task is not awaited.
            _ = LoadPluginConfigurationAsync();
        }

        private void OnEntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs e)
        {
            // Picks the first invalidated entity that resolves to a plugin role; any other
            // invalidated entities are ignored.
            var entityUpdateInfo = e.Entities.FirstOrDefault(x => 
            (Workspace.Sdk.GetEntity(x.EntityGuid) as Role)?.SubType == Globals.PluginIdentifier);

            if (entityUpdateInfo is null)
            {
                return;
            }

            // The plugin guid is updated on both the page and the query manager before the
            // configuration is reloaded.
            PluginGuid = entityUpdateInfo.EntityGuid;
            QueryManager.PluginGuid = PluginGuid;
            LoadPluginConfiguration(this.PluginGuid);
        }

        /// <summary>
        /// Checked in order, so a feature string with both flags maps to 2, ForensicSearch alone
        /// maps to 1, and neither maps to 0.
        /// </summary>
        private int ConvertFeaturesToSearchCriteriaVCACapability(string featureString)
        {
            var features = VCAPackage.StringToFeatures(featureString);
            if(features.HasFlag(VCAPackage.Features.FisheyeFreeRainbow))
            {
                return 2;
            }
            else if (features.HasFlag(VCAPackage.Features.ForensicSearch))
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        private bool ConvertFeaturesToHasSceneSearchLicense(string featureString)
        {
            var features = VCAPackage.StringToFeatures(featureString);

            // The scene search license follows the same flag that gives capability level 1.
            return features.HasFlag(VCAPackage.Features.ForensicSearch);
        }

        private static void RunOnUIThread(System.Action action, DispatcherPriority priority = DispatcherPriority.Background)
        {
            // Runs inline when there is no WPF application or when already on the UI thread;
            // otherwise the action is queued with BeginInvoke and runs later.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher is null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action, priority);
            }
        }
    }

}
