/*
 * Supplies the custom filter panel for the deep-search report. It finds the plugin's role through
 * an entity-configuration query, reads the role's stored configuration, and fills the view model's
 * camera list with the configured cameras that the SDK can resolve. Loading starts when the
 * control is loaded and subscribes to SDK events, and it repeats on each logon and whenever a
 * plugin role is invalidated. Every view-model property change is passed to the host through
 * OnModified, and the host reads FilterData as the filter's serialized criteria. Dispose removes
 * the SDK and view-model subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using MELTALIX.DeepSearch.Common;
using MELTALIX.Search.WPF.Models;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Queries;
using MELTALIX.Search.CameraDriver;
using Genetec.Sdk;

namespace MELTALIX.DeepSearch.Client.Reports
{
    public partial class DeepSearchReportFilter : Genetec.Sdk.Workspace.Pages.ReportFilter, IDisposable
    {
        #region Properties
        private readonly DeepSearchReportFilterViewModel _filterViewModel;
        /// <summary>
        /// Stops the SDK handlers from being attached twice; SubscribeSdkEngine sets it and
        /// UnsubscribeSdkEngine clears it, so repeated calls to either do nothing.
        /// </summary>
        private bool _bSdkEngineEventSubscribed = false;
        /// <summary>
        /// Holds the last configuration read from a plugin role; it is replaced on each accepted
        /// load and read again inside the dispatcher callback.
        /// </summary>
        private PluginConfig _pluginConfig = null;

        protected override string FilterName { get { return "MELTALIX Deep Search Filter"; } }
        protected override string FilterData { get { return _filterViewModel.FilterData; } }
        /// <summary>
        /// The filter is valid only when at least one camera GUID is selected; an empty selection
        /// gives false.
        /// </summary>
        protected override bool IsStateValid { get { 
                return (_filterViewModel.SearchCriteria.CameraSelection.SelectedGuids.Count == 0) ? false : true; 
            } }
        protected override bool IsMandatory { get { return true; } }
        #endregion
        #region Main routines
        public DeepSearchReportFilter()
        {
            InitializeComponent();

            _filterViewModel = new DeepSearchReportFilterViewModel();
            // Every change on the view model, including FilterData updates, is forwarded as
            // OnModified so the host rereads the filter.
            _filterViewModel.PropertyChanged += SearchCriteriaViewModel_PropertyChanged;
            DataContext = _filterViewModel;

            // Reports the initial state once, before any property has changed.
            OnModified();
        }

        #endregion

        #region Disposable

        public void Dispose()
        {
            // Detaches the SDK handlers first; the flag check makes this do nothing if they were
            // never attached.
            UnsubscribeSdkEngine();

            _filterViewModel.PropertyChanged -= SearchCriteriaViewModel_PropertyChanged;
        }

        #endregion
        #region Business Rule Routines
        /// <summary>
        /// Load Plugin Configuration
        /// </summary>
        private bool LoadPluginConfiguration(Guid entityGuid)
        {
            // Returns false for anything that is not a role of this plugin's subtype, so the async
            // loader can move on to the next role GUID.
            Role entityRole = Workspace.Sdk.GetEntity(entityGuid) as Role;
            if(entityRole == null || entityRole.SubType != Globals.PluginIdentifier)
            {
                return false;
            }
            // A role with no stored configuration falls back to the default configuration instead
            // of deserializing an empty string.
            if(string.IsNullOrWhiteSpace(entityRole.SpecificConfiguration))
            {
                _pluginConfig = PluginConfig.GetDefaultConfig();
            }
            else
            {
                _pluginConfig = Genetec.Sdk.Entities.Utilities.SerializationHelper.DeserializeFromString<PluginConfig>(entityRole.SpecificConfiguration);
            }

            if (_pluginConfig.DeepSearchCameras != null)
            {
                // The camera list is rebuilt on the UI thread because this method is also reached
                // from SDK event handlers and after an await; Invoke blocks until the rebuild
                // finishes.
                this.Dispatcher.Invoke(() =>
                {
                    _filterViewModel.SearchCriteria.CameraSelection.ClearCameraList();
                    foreach (var item in _pluginConfig.DeepSearchCameras)
                    {
                        // new Guid(string) throws FormatException for a malformed GUID string,
                        // which ends the rebuild partway through the list.
                        Guid cameraGuid = new Guid(item.CameraGuid);
                        Camera entityCamera = Workspace.Sdk.GetEntity(cameraGuid) as Camera;
                        // Cameras the SDK cannot resolve are skipped, so the list can hold fewer
                        // entries than the configuration.
                        if (entityCamera != null)
                        {
                            _filterViewModel.SearchCriteria.CameraSelection.AddCamera(new CameraModel()
                            {
                                Name = entityCamera.Name,
                                CameraGuid = item.CameraGuid,
                                Thumbnail = (ImageSource)entityCamera.Thumbnail,
                                VCACapability = ConvertFeaturesToSearchCriteriaVCACapability(item.Features),
                                HasSceneSearchLicense = ConvertFeaturesToHasSceneSearchLicense(item.Features)
                            }
                            );
                        }
                    }

                    // In test mode every listed camera is preselected, which also makes
                    // IsStateValid true whenever at least one camera was found.
                    if (_pluginConfig.IsTestMode)
                    {
                        foreach (var item in _filterViewModel.SearchCriteria.CameraSelection.Cameras)
                        {
                            item.IsSelected = true;
                        }
                    }
                });
            }
           
            // Reports success even when the configuration lists no cameras; in that case the
            // existing camera list is left as it was.
            return true;
        }

        private async Task<bool> LoadPluginConfigurationAsync()
        {
            List<Guid> lstEntities = new List<Guid>();

            // Sets the number of rows per query page; the loop below asks for another page only
            // when a page comes back larger than this.
            int pageSize = 10000;
            // Query: Find all plugin roles
            EntityConfigurationQuery entityQuery = Workspace.Sdk.ReportManager.CreateReportQuery(Genetec.Sdk.ReportType.EntityConfiguration) as EntityConfigurationQuery;
            entityQuery.EntityTypeFilter.Add(Genetec.Sdk.EntityType.Role);
            entityQuery.DownloadAllRelatedData = true;
            entityQuery.StrictResults = true;
            entityQuery.Page = 1;
            entityQuery.PageSize = pageSize;
            bool bQueryFinished = false;

            while (!bQueryFinished)
            {
                // Run query
                var asyncResult = await Task.Factory.FromAsync((callback, state) => entityQuery.BeginQuery(callback, state), (result) => entityQuery.EndQuery((IAsyncResult)result), null);

                // Check query result
                int recordCount = asyncResult.Data.Rows.Count;
                // A page of at most pageSize rows ends the loop; for example 3 rows gives finished
                // = true and copies 3 GUIDs, while a page of more than 10000 rows copies only the
                // first 10000 and requests the next page.
                bQueryFinished = (recordCount <= pageSize);
                int loopCount = (bQueryFinished ? recordCount : pageSize);

                // Save GUIDs to list entities
                for (int i = 0; i < loopCount; i++)
                {
                    lstEntities.Add((Guid)asyncResult.Data.Rows[i]["Guid"]);
                }

                entityQuery.Page++;
            }

            // The first role that LoadPluginConfiguration accepts wins and later roles are
            // ignored; false means no role of this plugin was found.
            foreach (var item in lstEntities)
            {
                if (LoadPluginConfiguration(item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Subscribe SDK engine events
        /// </summary>
        private void SubscribeSdkEngine()
        {
            if (Workspace.Sdk != null &&
                _bSdkEngineEventSubscribed == false)
            {
                Workspace.Sdk.LoginManager.LoggedOn += OnEngineLoggedOn;
                Workspace.Sdk.LoginManager.LoggedOff += OnEngineLoggedOff;
                Workspace.Sdk.EntitiesInvalidated += OnEntitiesInvalidated;
                Workspace.Sdk.EntitiesRemoved += OnEntitiesRemoved;

                _bSdkEngineEventSubscribed = true;

                // Starts the initial load without awaiting it; its results reach the view model
                // through the dispatcher.
                this.LoadPluginConfigurationAsync();
            }

        }

        /// <summary>
        /// Unsubscribe SDK engine events
        /// </summary>
        private void UnsubscribeSdkEngine()
        {
            if (Workspace.Sdk != null &&
                _bSdkEngineEventSubscribed == true)
            {
                Workspace.Sdk.LoginManager.LoggedOn -= OnEngineLoggedOn;
                Workspace.Sdk.LoginManager.LoggedOff -= OnEngineLoggedOff;
                Workspace.Sdk.EntitiesInvalidated -= OnEntitiesInvalidated;
                Workspace.Sdk.EntitiesRemoved -= OnEntitiesRemoved;

                _bSdkEngineEventSubscribed = false;
            }
        }

        #endregion
        #region User Event Handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.SubscribeSdkEngine();
        }

        private void OnEngineLoggedOn(object sender, Genetec.Sdk.LoggedOnEventArgs e)
        {
            this.LoadPluginConfigurationAsync();
        }
        private void OnEngineLoggedOff(object sender, Genetec.Sdk.LoggedOffEventArgs e)
        {
        }

        private void OnEntitiesInvalidated(object sender, Genetec.Sdk.EntitiesInvalidatedEventArgs e)
        {
            // Picks only the first invalidated entity that resolves to a plugin role;
            // invalidations of other entities are ignored.
            var tmpEntity = e.Entities.FirstOrDefault(x => ((Workspace.Sdk.GetEntity(x.EntityGuid) as Role)?.SubType == Globals.PluginIdentifier));

            if (tmpEntity == null)
                return;

            this.LoadPluginConfiguration(tmpEntity.EntityGuid);
        }

        private void OnEntitiesRemoved(object sender, Genetec.Sdk.EntitiesRemovedEventArgs e)
        {
        }

        private void SearchCriteriaViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnModified();
        }

        private int ConvertFeaturesToSearchCriteriaVCACapability(string featureString)
        {
            var features = VCAPackage.StringToFeatures(featureString);
            // Maps features to a capability level: 2 when face search is present, otherwise 1 for
            // scene search, otherwise 0; a feature string with both flags gives 2.
            if (features.HasFlag(VCAPackage.Features.FaceSearch))
            {
                return 2;
            }
            else if (features.HasFlag(VCAPackage.Features.SceneSearch))
            {
                return 1;
            }

            return 0;
        }

        private bool ConvertFeaturesToHasSceneSearchLicense(string featureString)
        {
            var features = VCAPackage.StringToFeatures(featureString);
            return features.HasFlag(VCAPackage.Features.SceneSearch);
        }
        #endregion
    }
}
