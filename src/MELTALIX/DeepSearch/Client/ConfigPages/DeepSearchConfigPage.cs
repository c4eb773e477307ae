/*
 * Provides a configuration page for the plugin role. The page lets a user pick the cameras used
 * for deep search and edit their per-camera settings, which are stored as serialized PluginConfig
 * in the role's SpecificConfiguration. Refresh loads the config, prunes it, detects test mode
 * through the camera simulator, rebuilds the camera view model and fetches credentials from the
 * server plugin; Save writes the view model rows back. Events from the two view models mark the
 * page dirty, open dialogs, send requests or start validation. Validation runs one background
 * request per camera and applies the results on the UI thread through Dispatcher. It shares one
 * CancellationTokenSource with the cancel path, so a new run, a user cancel or deactivation makes
 * earlier runs discard their results.
 */
using System;
using System.Collections.Generic;
using Genetec.Sdk;
using Genetec.Sdk.Diagnostics.Logging.Core;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Workspace.Pages;
using Genetec.Sdk.Workspace.Services;
using System.Windows;
using System.Linq;
using MELTALIX.DeepSearch.Common;
using MELTALIX.DeepSearch.Common.Request.DeepSearchProtocol;
using MELTALIX.DeepSearch.Common.Utilities;
using MELTALIX.Search.WPF.Genetec.Models;
using MELTALIX.Search.WPF.Genetec.ViewModels;
using MELTALIX.Search.CameraSimulator;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using Newtonsoft.Json;
using DeepSearchProtocol = MELTALIX.DeepSearch.Common.Request.DeepSearchProtocol;

namespace MELTALIX.DeepSearch.Client.ConfigPages
{
    /// <summary>
    /// The page sets itself as the DataContext of its view, so the view binds to the two view model
    /// properties exposed here.
    /// </summary>
    internal class DeepSearchConfigPage : ConfigPage
    {
        #region Private Fields

        private readonly Logger _logger;

        /// <summary>
        /// Set by the Entity setter even when the page is hidden. Refresh, Save and every request
        /// to the server plugin use it as the role guid.
        /// </summary>
        private Guid _pluginGuid;

        /// <summary>
        /// Null until the first Refresh. SaveCameraDataToPluginConfiguration returns early while it
        /// is null, and AddOneCameraToList reads IsTestMode from it.
        /// </summary>
        private PluginConfig _pluginConfig;

        /// <summary>
        /// Initialized again on every Refresh through CheckTestMode. GetNextCameraSimulatorPath is
        /// called once per simulation camera, both when stored cameras are reassigned and when new
        /// ones are added.
        /// </summary>
        private CameraSimulator _cameraSimulator;

        /// <summary>
        /// Never reused after cancellation. ValidateCameras and CancelValidateCamera each cancel,
        /// dispose and recreate it, so a token captured by an earlier run reports cancellation as
        /// soon as a later run or a cancel starts.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Set by CheckTestMode when any stored simulation camera was given a different simulator
        /// path; Refresh then validates every camera.
        /// </summary>
        private bool m_cameraSimulatorPathisModified;

        #endregion

        #region Public Properties

        public CameraDataControlViewModel CameraDataControlViewModel { get; set; }

        public AuthnDataControlPopupViewModel AuthnDataControlPopupViewModel { get; set; }
        #endregion

        #region Init & Dispose

        /// <summary>
        /// Both view models are created and their events subscribed before the view is built, so
        /// the view binds to these same instances.
        /// </summary>
        public DeepSearchConfigPage()
        {
            _logger = Logger.CreateClassLogger(typeof(DeepSearchConfigPage));

            _pluginConfig = null;
            _cameraSimulator = new CameraSimulator();
            _cts = new CancellationTokenSource();
            CameraDataControlViewModel = new CameraDataControlViewModel();
            CameraDataControlViewModel.HandleAddCamera += CameraDataControlViewModel_HandleAddCamera;
            CameraDataControlViewModel.HandleRemoveCamera += CameraDataControlViewModel_HandleRemoveCamera;
            CameraDataControlViewModel.HandleValidateCamera += CameraDataControlViewModel_HandleValidateCamera;
            CameraDataControlViewModel.HandleCancelValidateCamera += CameraDataControlViewModel_HandleCancelValidateCamera;
            CameraDataControlViewModel.HandleSetupCredential += CameraDataControlViewModel_HandleSetupCredential;
            CameraDataControlViewModel.HandleAddAllCamera += CameraDataControlViewModel_HandleAddAllCamera;
            CameraDataControlViewModel.ObjectMetadataRecordingActiveChanged += CameraDataControlViewModel_ObjectMetadataRecordingActiveChanged;
            CameraDataControlViewModel.CustomizedVCAAnalysisChanged += CameraDataControlViewModel_CustomizedVCAAnalysisChanged;
            CameraDataControlViewModel.HttpsPropertyChanged += CameraDataControlViewModel_HttpsPropertyChanged;
            AuthnDataControlPopupViewModel = new AuthnDataControlPopupViewModel();
            AuthnDataControlPopupViewModel.HandleSaveAuthnData += AuthnDataControlPopup_HandleSaveAuthnData;
            View = new DeepSearchConfigPageView(){DataContext=this};
        }

        #endregion

        #region ConfigPage Overrides 

        protected override EntityType EntityType { get { return EntityType.Role; } }

        protected override string Name { get { return "Deep search options"; } }

        /// <summary>
        /// The guid is stored even when it does not resolve. The page is visible only for a Role
        /// whose SubType equals the plugin identifier; when GetEntity returns no Role,
        /// plugin?.SubType is null and the page is hidden.
        /// </summary>
        protected override Guid Entity
        {
            set
            {
                var plugin = Workspace.Sdk.GetEntity(value) as Role;
                _pluginGuid = value;
                IsVisible = (plugin?.SubType == Globals.PluginIdentifier);
            }
        }

        /// <summary>
        /// The steps run in a fixed order. Pruning comes first so that CheckTestMode assigns
        /// simulator paths over existing cameras only. The view model is then loaded from the
        /// updated config, and validation runs only after the rows exist.
        /// </summary>
        protected override void Refresh()
        {
            var plugin = Workspace.Sdk.GetEntity(_pluginGuid) as Role;
            if (plugin == null || plugin.SubType != Globals.PluginIdentifier)
            {
                return;
            }

            // 從 PluginConfig 讀取數據
            if (string.IsNullOrWhiteSpace(plugin.SpecificConfiguration))
            {
                _pluginConfig = PluginConfig.GetDefaultConfig();
            }
            else
            {
                _pluginConfig = SerializationHelper.DeserializeFromString<PluginConfig>(plugin.SpecificConfiguration);
            }

            // Cameras whose entity no longer resolves are dropped. For example, with 3 stored
            // cameras and 1 deleted, newCameras holds 2, the counts differ, and the pruned config
            // is written to the role at once instead of waiting for Save.
            var newCameras = new List<DeepSearchCameraInfo>();
            foreach (DeepSearchCameraInfo cameraInfo in _pluginConfig.DeepSearchCameras)
            {
                if (Workspace.Sdk.GetEntity(new Guid(cameraInfo.CameraGuid)) as Camera == null)
                {
                    continue;
                }
                newCameras.Add(cameraInfo);
            }
            if (newCameras.Count != _pluginConfig.DeepSearchCameras.Count)
            {
                _pluginConfig.DeepSearchCameras = newCameras;
                plugin.SpecificConfiguration = SerializationHelper.SerializeToString(_pluginConfig);
            }

            CheckTestMode();

            LoadCameraDataFromPluginConfiguration();

            if (m_cameraSimulatorPathisModified)
            {
                ValidateCameras();
            }
    
            LoadAuthnDataFromServerPlugin();

            // An empty property name tells bindings that every property of the page may have
            // changed.
            OnPropertyChanged(string.Empty);
        }
        /// <summary>
        /// The camera list is rebuilt from the view model, then the whole config is serialized,
        /// including IsTestMode. Credentials are not part of this; the popup saves them separately.
        /// </summary>
        protected override void Save()
        {
            var plugin = Workspace.Sdk.GetEntity(_pluginGuid) as Role;
            if (plugin == null)
            {
                return;
            }

            SaveCameraDataToPluginConfiguration();
            plugin.SpecificConfiguration = SerializationHelper.SerializeToString(_pluginConfig);
        }

        /// <summary>
        /// Any validation in progress is stopped, and a cancel request is sent to the server plugin
        /// each time the page deactivates.
        /// </summary>
        protected override void Deactivate()
        {
            base.Deactivate();
            CancelValidateCamera();
        }
        #endregion     

        #region Private Methods

        /// <summary>
        /// The view model is cleared and then refilled, skipping cameras whose entity is gone. When
        /// HTTPS is off, the stored port is replaced by the default, so the row shows
        /// DefaultHttpsPort. Status always starts empty.
        /// </summary>
        private void LoadCameraDataFromPluginConfiguration()
        {
            if (_pluginConfig == null || _pluginConfig.DeepSearchCameras == null)
            {
                return;
            }

            CameraDataControlViewModel.RemoveAllCameras();
            foreach(DeepSearchCameraInfo cameraInfo in _pluginConfig.DeepSearchCameras)
            {
                Guid cameraGuid = new Guid(cameraInfo.CameraGuid);
                Camera cameraEntity = Workspace.Sdk.GetEntity(cameraGuid) as Camera;
                if (cameraEntity == null)
                {
                    continue;
                }
                
                var cameraDataViewModel = new CameraDataViewModel()
                {
                    Id = cameraEntity.Guid,
                    Icon = cameraEntity.GetIcon(false),
                    Name = cameraEntity.Name,
                    Features = cameraInfo.Features,
                    IsObjMetaRecordingActive = cameraInfo.IsObjMetaRecordingActive,
                    IsCustomizedVCAAnalysisSwitchChecked = cameraInfo.IsCustomizedVCAAnalysisSwitchChecked,
                    UseHttps = cameraInfo.UseHttps,
                    HttpsPort = (cameraInfo.UseHttps)? cameraInfo.HttpsPort : CameraDataViewModel.DefaultHttpsPort,
                    Status = "",
                    CameraSimulatorPath = cameraInfo.CameraSimulatorPath
                };

                CameraDataControlViewModel.AddCamera(cameraDataViewModel);
            }

            // Runs once, after every row has been added, instead of once per camera.
            CameraDataControlViewModel.UpdateAllCustomizedVCAAnalysisSwitch();
        }

        private void SaveCameraDataToPluginConfiguration()
        {
            if (_pluginConfig == null)
            {
                return;
            }

            // The list is replaced rather than merged, so cameras removed in the view model drop
            // out of the config, and the order follows GetCameraDataList.
            _pluginConfig.DeepSearchCameras = new List<DeepSearchCameraInfo>();

            foreach (var cameraDataViewModel in CameraDataControlViewModel.GetCameraDataList())
            {
                _pluginConfig.DeepSearchCameras.Add(new DeepSearchCameraInfo()
                {
                    CameraGuid = cameraDataViewModel.Id.ToString(),
                    Features = cameraDataViewModel.Features,
                    IsObjMetaRecordingActive = cameraDataViewModel.IsObjMetaRecordingActive,
                    IsCustomizedVCAAnalysisSwitchChecked = cameraDataViewModel.IsCustomizedVCAAnalysisSwitchChecked,
                    UseHttps = cameraDataViewModel.UseHttps,
                    HttpsPort = (cameraDataViewModel.UseHttps)? cameraDataViewModel.HttpsPort : CameraDataViewModel.DefaultHttpsPort,
                    CameraSimulatorPath = cameraDataViewModel.CameraSimulatorPath
                });
            }
        }

        /// <summary>
        /// This is a blocking request with a 5 second timeout. If the request throws, for example
        /// on timeout, the catch leaves the existing popup items unchanged, because RemoveAllItems
        /// runs only after a response is returned.
        /// </summary>
        private void LoadAuthnDataFromServerPlugin()
        {
            try
            {
                var response = Workspace.Sdk.RequestManager.SendRequest<AuthnDataRequest, AuthnDataResponse>(_pluginGuid, new AuthnDataRequest()
                {
                    TimeStamp = DateTime.UtcNow
                }, TimeSpan.FromSeconds(5));

                AuthnDataControlPopupViewModel.RemoveAllItems();
                foreach (var authnData in response.AuthnData)
                {
                    AuthnDataControlPopupViewModel.AddItem(new AuthnDataViewModel(){
                        Id=authnData.Id,
                        Username=authnData.Username,
                        Password=authnData.Password
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The popup items are converted and written to the role through ConfigUtility. This
        /// happens immediately, independent of IsDirty and Save.
        /// </summary>
        private void SaveAuthnDataToPluginConfiguration()
        {
            var authnDataList = new List<AuthnData>();
            foreach (var authnDataViewModel in AuthnDataControlPopupViewModel.Items)
            {
                authnDataList.Add(new AuthnData(){
                    Id = authnDataViewModel.Id,
                    Username = authnDataViewModel.Username,
                    Password = authnDataViewModel.Password
                });
            }
            ConfigUtility.SaveAuthnDataToPluginRole(Workspace.Sdk, _pluginGuid, authnDataList);
        }  

        /// <summary>
        /// Cameras already in the list, plus those returned by FindCameraEntitiesInRecordingServer,
        /// are passed as exclusions so the browser does not offer them. The dialog returns null
        /// when nothing is chosen.
        /// </summary>
        private void CameraDataControlViewModel_HandleAddCamera(object sender, EventArgs e)
        {
            var exceptCameraIdList = CameraDataControlViewModel.GetCameraIdList();
            var pluginGuidList = ConfigUtility.FindCameraEntitiesInRecordingServer(Workspace.Sdk, false);
            exceptCameraIdList.AddRange(pluginGuidList);

            var entityTypeCollection = new EntityTypeCollection()
            {
                { EntityType.Camera }
            };
            var selectedCameraIdList = Workspace.Services.Get<IDialogService>().ShowEntityBrowserDialog(entityTypeCollection, exceptCameraIdList, true, SelectionMode.Multiple);
            if (selectedCameraIdList != null)
            {
                foreach(var cameraId in selectedCameraIdList)
                {
                    AddOneCameraToList(cameraId);
                }
            }
        }

        /// <summary>
        /// Each selected camera is removed, and the page becomes dirty only if at least one removal
        /// returns true.
        /// </summary>
        private void CameraDataControlViewModel_HandleRemoveCamera(object sender, EventArgs e)
        {
            var selectedCameraIdList = CameraDataControlViewModel.GetSelectedCameraIdList();
            if (selectedCameraIdList.Count == 0)
            {
                return;
            }

            foreach(var cameraId in selectedCameraIdList)
            {
                var removeResult = CameraDataControlViewModel.RemoveCameraById(cameraId);
                if (removeResult)
                {
                    IsDirty = true;
                    OnPropertyChanged(nameof(CameraDataControlViewModel_HandleRemoveCamera));
                }
            }
        }

        private void CameraDataControlViewModel_HandleValidateCamera(object sender, List<CameraDataViewModel> selectedCameraList)
        {
            ValidateCameras(selectedCameraList);
        }

        private void CameraDataControlViewModel_HandleCancelValidateCamera(object sender, EventArgs e)
        {
            CancelValidateCamera();
        }

        private void CameraDataControlViewModel_HandleSetupCredential(object sender, EventArgs e)
        {
            AuthnDataControlPopupViewModel.OpenPopup();
        }
        
        /// <summary>
        /// The full camera list is added first, then validated; calling ValidateCameras with no
        /// argument checks every row, including the new ones.
        /// </summary>
        private void CameraDataControlViewModel_HandleAddAllCamera(object sender, EventArgs e)
        {
            AddAllCamera();
            ValidateCameras();
        }

        private void CameraDataControlViewModel_ObjectMetadataRecordingActiveChanged(object sender, EventArgs e)
        {
            IsDirty = true;
            OnPropertyChanged(nameof(CameraDataControlViewModel_ObjectMetadataRecordingActiveChanged));
        }

        /// <summary>
        /// Besides marking the page dirty, the new switch state is pushed to the server plugin at
        /// once with a 2 second timeout, so the server sees it before Save. Failures are ignored.
        /// </summary>
        private void CameraDataControlViewModel_CustomizedVCAAnalysisChanged(object sender, CameraDataViewModel cameraDataViewModel)
        {
            IsDirty = true;
            OnPropertyChanged(nameof(CameraDataControlViewModel_CustomizedVCAAnalysisChanged));

            //Run in task to prevent the request could not be handled for blocking manager
            Task.Run(() => {
                try
                {
                    Workspace.Sdk.RequestManager.SendRequest<DeepSearchProtocol.UpdateCustomizedVCAAnalysisRequest, bool>(_pluginGuid, new DeepSearchProtocol.UpdateCustomizedVCAAnalysisRequest()
                    {
                        CameraGuid = cameraDataViewModel.Id,
                        Active = cameraDataViewModel.IsCustomizedVCAAnalysisSwitchChecked
                    }, TimeSpan.FromSeconds(2));
                }
                catch (Exception)
                {
                }
            });
        }

        private void CameraDataControlViewModel_HttpsPropertyChanged(object sender, EventArgs e)
        {
            IsDirty = true;
            OnPropertyChanged(nameof(CameraDataControlViewModel_HttpsPropertyChanged));
        }

        private void AuthnDataControlPopup_HandleSaveAuthnData(object sender, EventArgs e)
        {
            SaveAuthnDataToPluginConfiguration();
        }

        /// <summary>
        /// Because the method is async void, callers do not wait for it. The button is hidden while
        /// the run is active. A null selection validates every row; otherwise only rows whose Id
        /// matches a selected item are sent. For example, with 5 rows and 2 selected, 2 requests go
        /// out.
        /// </summary>
        private async void ValidateCameras(List<CameraDataViewModel> selectedCameraList = null)
        {
            CameraDataControlViewModel.ValidateCameraBtnVisible = false;

            // Cancelling the previous source before replacing it makes tasks from an earlier run
            // see cancellation after their response arrives.
            _cts.Cancel();
            _cts.Dispose();
            _cts = new CancellationTokenSource();
            CancellationToken token = _cts.Token;

            
            var cameraDataList = CameraDataControlViewModel.GetCameraDataList();

            // With no rows there is nothing to validate, so the button is restored immediately.
            if (cameraDataList.Count == 0)
            {
                CameraDataControlViewModel.ValidateCameraBtnVisible = true;
                return;
            }
            List<DeepSearchProtocol.CameraData> cameraguidList;
            if (selectedCameraList==null)
            {
                cameraguidList = cameraDataList.Select(item => new DeepSearchProtocol.CameraData() { CameraGuid = item.Id, UseHttps=item.UseHttps, HttpsPort=item.HttpsPort, CameraSimulatorPath=item.CameraSimulatorPath}).ToList();
            }
            else
            {
                cameraguidList = cameraDataList.Where(item => selectedCameraList.Any(selectedItem => selectedItem.Id == item.Id)).Select(item => new DeepSearchProtocol.CameraData() { CameraGuid = item.Id, UseHttps=item.UseHttps, HttpsPort=item.HttpsPort, CameraSimulatorPath=item.CameraSimulatorPath}).ToList();
            }
            

            List<Task> tasks = new List<Task>();
            foreach(var cameraData in cameraguidList) 
            {
                tasks.Add(Task.Run(async () => {
                    // This is the value the finally block writes when the request throws. A task
                    // that returns because of cancellation also passes through finally, so its
                    // camera is set to this value too.
                    var vcaFeature = "Invalid";
                    try
                    {
                        var response = await Workspace.Sdk.RequestManager.SendRequestAsync<DeepSearchProtocol.CheckVCAFeaturesRequest, DeepSearchProtocol.CheckVCAFeaturesResponse>(_pluginGuid, new DeepSearchProtocol.CheckVCAFeaturesRequest()
                        {
                            CameraData = cameraData,
                            TimeStamp = DateTime.UtcNow
                        }, TimeSpan.FromSeconds(30));

                        // Checked after the await, so a response that arrives after cancellation
                        // does not update the VCA analysis switch or the feature from that
                        // response.
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        vcaFeature = response.VCAFeature.Value;

                        // The view model is bound to the UI, so its updates are marshalled to the
                        // dispatcher thread.
                        Dispatcher.Invoke(() => {
                            CameraDataControlViewModel.SetCustomizedVCAAnalysisById(response.CustomizedVCAAnalysisStatus.Key, response.CustomizedVCAAnalysisStatus.Value);
                        });
                    }
                    catch(Exception)
                    {
                    }
                    finally
                    {
                        Dispatcher.Invoke(() => {
                            var setResult= CameraDataControlViewModel.SetFeaturesById(cameraData.CameraGuid, vcaFeature);
                            // Once true, IsDirty stays true; setResult can only raise it, never
                            // clear it.
                            IsDirty = setResult || IsDirty;
                        });
                    }
                }, token));
            }

            // Tasks cancelled before they started end the wait with an exception. A run cancelled
            // by the user or by a newer run leaves the reset to that one.
            try
            {
                await Task.WhenAll(tasks);
            }
            catch (OperationCanceledException)
            {
            }
            // Only a run that was not superseded or cancelled resets the page.
            // CancelValidateCamera sends the server cancel and shows the button again.
            if (!token.IsCancellationRequested)
            {
                CancelValidateCamera();
            }
        }

        /// <summary>
        /// Used for user cancel, deactivation and the normal end of a run. The UI thread blocks for
        /// up to 10 seconds waiting for the server acknowledgment, and the button is shown again
        /// even if the request fails.
        /// </summary>
        private void CancelValidateCamera()
        {
            _cts.Cancel();
            _cts.Dispose();
            _cts = new CancellationTokenSource();
            
            try
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();

                Workspace.Sdk.RequestManager.SendRequest<DeepSearchProtocol.CancelVCAFeaturesRequest, bool>(_pluginGuid, new DeepSearchProtocol.CancelVCAFeaturesRequest()
                {
                    TimeStamp = DateTime.UtcNow
                }, TimeSpan.FromSeconds(10));

                stopwatch.Stop();
            }
            catch (Exception)
            {
            }
            CameraDataControlViewModel.ValidateCameraBtnVisible = true;
        }

        /// <summary>
        /// Test mode is true when the simulator initializes. Each stored simulation camera receives
        /// the next simulator path in list order. If any path changed, the config is written to the
        /// role at once and the page is marked dirty. Any exception skips the remaining steps,
        /// including setting the add-all button visibility.
        /// </summary>
        private void CheckTestMode()
        {
            try
            {
                var plugin = Workspace.Sdk.GetEntity(_pluginGuid) as Role;
                if (plugin == null)
                {
                    return;
                }

                _cameraSimulator.Initialize();
                _pluginConfig.IsTestMode = _cameraSimulator.IsInitialized;

                m_cameraSimulatorPathisModified = false;
                // For example, if two stored simulation cameras now receive paths in a different
                // order, both are reassigned and the flag is set.
                _pluginConfig.DeepSearchCameras.Where(camera => ConfigUtility.IsSimulationCamera(Workspace.Sdk, new Guid(camera.CameraGuid))).ToList().ForEach(camera =>
                {
                    var nextPath = _cameraSimulator.GetNextCameraSimulatorPath();
                    if (camera.CameraSimulatorPath != nextPath)
                    {
                        camera.CameraSimulatorPath = nextPath;
                        m_cameraSimulatorPathisModified = true;
                    }
                });

                if (m_cameraSimulatorPathisModified)
                {
                    plugin.SpecificConfiguration = SerializationHelper.SerializeToString(_pluginConfig);

                    IsDirty = true;
                    OnPropertyChanged(nameof(CheckTestMode));
                }

                CameraDataControlViewModel.AddAllCameraBtnVisible = _cameraSimulator.IsInitialized;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies the same exclusions as the manual add dialog to every camera entity the SDK
        /// returns.
        /// </summary>
        private void AddAllCamera()
        {
            var exceptCameraIdList = CameraDataControlViewModel.GetCameraIdList();
            var pluginGuidList = ConfigUtility.FindCameraEntitiesInRecordingServer(Workspace.Sdk, false);
            exceptCameraIdList.AddRange(pluginGuidList);

            var allCameras = Workspace.Sdk.GetEntities(EntityType.Camera).Cast<Camera>();
            if (allCameras == null) 
            {
                return;
            }

            foreach(var camera in allCameras)
            {
                if (!exceptCameraIdList.Contains(camera.Guid))
                {
                    AddOneCameraToList(camera.Guid);
                }
            }
        }

        /// <summary>
        /// Guids that do not resolve, or that already have a row, are ignored. New rows start with
        /// empty features and HTTPS off. In test mode, simulation cameras also get object metadata
        /// recording on and the next simulator path. The page becomes dirty only when AddCamera
        /// returns true.
        /// </summary>
        private void AddOneCameraToList(Guid guid)
        {
            var camera = Workspace.Sdk.GetEntity(guid) as Camera;
            if (camera != null)
            {
                if (CameraDataControlViewModel.IsCameraExist(camera.Guid))
                {
                    return;
                }

                var cameraDataViewModel = new CameraDataViewModel()
                {
                    Id = camera.Guid,
                    Icon = camera.GetIcon(true),
                    Name = camera.Name,
                    Features = "",
                    IsObjMetaRecordingActive = false,
                    UseHttps = false,
                    HttpsPort = CameraDataViewModel.DefaultHttpsPort,
                    Status = ""
                };

                if (_pluginConfig.IsTestMode)
                {
                    if (ConfigUtility.IsSimulationCamera(Workspace.Sdk, camera.Guid))
                    {
                        cameraDataViewModel.IsObjMetaRecordingActive = true;
                        cameraDataViewModel.CameraSimulatorPath = _cameraSimulator.GetNextCameraSimulatorPath();
                    }
                }

                if (CameraDataControlViewModel.AddCamera(cameraDataViewModel))
                {
                    IsDirty = true;
                    OnPropertyChanged(nameof(AddOneCameraToList));
                }
            }
        }

        #endregion        
    }
}
