/*
 * Builds the filter panel for a smart search report and turns its settings into search criteria.
 * The operator picks one camera in an entity browser and sees its live stream behind two drawing
 * canvases. The chosen rule type decides which settings panel and which canvas are shown. Every
 * control change calls OnModified, and FilterData serializes the dictionary from GenCriteria to
 * JSON. The SDK handlers attached on Loaded (logon, logoff, entity invalidated and removed) keep
 * the camera label and player in step with m_selectedCamera, which is shared by all of them.
 * Dispose detaches both the SDK and the control handlers.
 */
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Media;
using Genetec.Sdk.Workspace.Pages;
using Genetec.Sdk.Workspace.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Controls;
using System.Windows.Media;

namespace MELTALIX.DeepSearch.Client.Reports
{
    /// <summary>
    /// The report filter control for MELTALIX Smart Search Filter.
    /// </summary>
    public partial class SmartSearchReportFilter : ReportFilter, IDisposable
    {
        /// <summary>
        /// True while the SDK and media player handlers are attached, so repeated Loaded events
        /// don't add them twice and unsubscribing only runs after a subscribe.
        /// </summary>
        private bool m_bSdkEngineEventSubscribed;
        /// <summary>
        /// Set only by StartPlayer, and StopPlayer leaves it unchanged. OnEntitiesInvalidated reads
        /// it to decide whether to try playback again for the selected camera.
        /// </summary>
        private bool m_isSelectedCameraRunning;
        /// <summary>
        /// Guid.Empty means no camera is chosen. It makes IsStateValid false and is still written
        /// into the criteria as CameraGuid.
        /// </summary>
        private Guid m_selectedCamera = Guid.Empty;

        /// <summary>
        /// The friendly name of this report filter.
        /// </summary>
        protected override string FilterName => "MELTALIX Smart Search Filter";
        /// <see cref="ReportFilter"/>
        protected override string FilterData
        {
            // Produces the filter payload as JSON text built from GenCriteria. Nested List<int>
            // arrays become JSON arrays of numbers, for example
            // {"CameraGuid":"…","ruleType":11,"MinActivityDuration":5,…,"DisplayThumbnail":false}.
            get
            {
                JavaScriptSerializer json = new JavaScriptSerializer();
                Dictionary<string,object> criteria = GenCriteria();
               
                return json.Serialize(criteria);
            }

        }
        /// <see cref="ReportFilter"/>
        protected override bool IsStateValid => m_selectedCamera != Guid.Empty;
        /// <see cref="ReportFilter"/>
        protected override bool IsMandatory => true;

        /// <summary>
        /// Constructor
        /// </summary>
        public SmartSearchReportFilter()
        {
            // InitializeComponent must run first, because the next two calls use the named
            // elements it creates.
            InitializeComponent();
            // The XAML sets SelectedIndex 0 before any SelectionChanged handler is attached, so
            // this call sets the visibility that index 0 needs.
            InitializeComponentProperties();
            // Handlers are attached in code rather than in the XAML. Attaching them after
            // initialization means the initial XAML values raise no OnModified calls.
            SubscribeComponentEvents();
        }
        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            // Stops the live stream and detaches the SDK handlers (only if they were attached) and
            // all control handlers.
            StopPlayer();
            UnsubscribeSdkEngine();
            UnSubscribeComponentEvents();
        }
        /// <summary>
        /// Loaded event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // SDK subscription waits until Loaded, when Workspace is in use. The flag inside makes
            // repeated Loaded events harmless.
            SubscribeSdkEngine();
        }
        /// <summary>
        /// Logon event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnEngineLoggedOn(object sender, LoggedOnEventArgs e)
        {
            // After a logon the entity can be read again, so the label is refreshed and live
            // playback restarts for the camera that stayed selected.
            RefreshCameraButton();
            StartPlayer();
        }
        /// <summary>
        /// Logoff event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnEngineLoggedOff(object sender, LoggedOffEventArgs e)
        {
            StopPlayer();
        }
        /// <summary>
        /// Entities invalidated event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnEntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs e)
        {
            // Only camera updates matter. The handler ignores batches that contain none, or only
            // other cameras.
            List<EntityUpdateInfo> cameras = e.Entities.Where(entityUpdateInfo => entityUpdateInfo.EntityType == EntityType.Camera).ToList();
            if (cameras.Count == 0)
                return;

            if (cameras.Exists((EntityUpdateInfo c) => c.EntityGuid == m_selectedCamera))
            {
                // The UI work runs on the control's dispatcher and the handler waits for it to
                // finish before returning.
                Dispatcher.Invoke(delegate ()
                {
                    RefreshCameraButton();
                    // Playback restarts only if the last start attempt found the camera not
                    // running. For example, a camera that goes from NotRunning to Running starts
                    // streaming without being selected again.
                    if (!m_isSelectedCameraRunning) StartPlayer();
                });
            }
        }
        /// <summary>
        /// Entities removed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnEntitiesRemoved(object sender, EntitiesRemovedEventArgs e)
        {
            List<EntityUpdateInfo> cameras = e.Entities.Where(entityUpdateInfo => entityUpdateInfo.EntityType == EntityType.Camera).ToList();
            if (cameras.Count == 0)
                return;

            if (cameras.Exists((EntityUpdateInfo c) => c.EntityGuid == m_selectedCamera))
            {
                // The selection is cleared at once, outside the dispatcher call. IsStateValid
                // turns false right away, and the queued refresh shows the "Select a camera..."
                // placeholder.
                m_selectedCamera = Guid.Empty;

                // Queued on the dispatcher without waiting, unlike the invalidation handler.
                Dispatcher.BeginInvoke((Action)delegate ()
                  {
                      RefreshCameraButton();
                      StopPlayer();
                  });
            }
        }
        /// <summary>
        /// MediaPlayer state changed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnMediaPlayerStateChanged(object sender, PlayerStateChangedEventArgs e)
        {
            // The black overlay hides the player in every state except Playing and shows the
            // state's enum name as text.
            gridMediaPlayerState.Visibility = e.State == PlayerState.Playing ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            textMediaPlayerState.Text = e.State.ToString();
        }
        /// <summary>
        /// Camera button clicked event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnButtonCameraClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The entity browser is limited to cameras and to a single selection. The returned
            // list holds the chosen camera GUIDs.
            List<Guid> selection = Workspace.Services.Get<IDialogService>().ShowEntityBrowserDialog(new EntityTypeCollection { EntityType.Camera }, null, true, System.Windows.Controls.SelectionMode.Single);

            // An empty result (dialog cancelled) or the camera that is already selected changes
            // nothing, so the running stream is not restarted.
            if (selection.Count != 0 && m_selectedCamera != selection[0])
            {
                m_selectedCamera = selection[0];
                RefreshCameraButton();
                StartPlayer();
            }

        }
        /// <summary>
        /// ComboBoxType selection changed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnComboBoxTypeSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Returns early if any of the switched panels has not been created yet.
            if (wrapPanelPeopleDetection == null || groupBoxPeopleWalkingDirection == null || groupBoxStayTime == null || groupBoxDirection == null)
                return;

            // Index order follows the combo items and must match the cases in GenCriteria. 0
            // Motion shows the detection panel and zone canvas. 1 Direction shows walking
            // direction and the line canvas. 2 Tampering shows stay time and the zone canvas. 3
            // Field Rule shows direction and the zone canvas.
            switch (comboBoxType.SelectedIndex)
            {
                case 0:
                    wrapPanelPeopleDetection.Visibility = System.Windows.Visibility.Visible;
                    groupBoxPeopleWalkingDirection.Visibility = System.Windows.Visibility.Collapsed;
                    groupBoxStayTime.Visibility = System.Windows.Visibility.Collapsed;
                    groupBoxDirection.Visibility = System.Windows.Visibility.Collapsed;
                    canvasRect.Visibility = System.Windows.Visibility.Visible;
                    canvasLine.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case 1:
                    wrapPanelPeopleDetection.Visibility = System.Windows.Visibility.Collapsed;
                    groupBoxPeopleWalkingDirection.Visibility = System.Windows.Visibility.Visible;
                    groupBoxStayTime.Visibility = System.Windows.Visibility.Collapsed;
                    groupBoxDirection.Visibility = System.Windows.Visibility.Collapsed;
                    canvasRect.Visibility = System.Windows.Visibility.Collapsed;
                    canvasLine.Visibility = System.Windows.Visibility.Visible;
                    break;
                case 2:
                    wrapPanelPeopleDetection.Visibility = System.Windows.Visibility.Collapsed;
                    groupBoxPeopleWalkingDirection.Visibility = System.Windows.Visibility.Collapsed;
                    groupBoxStayTime.Visibility = System.Windows.Visibility.Visible;
                    groupBoxDirection.Visibility = System.Windows.Visibility.Collapsed;
                    canvasRect.Visibility = System.Windows.Visibility.Visible;
                    canvasLine.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case 3:
                    wrapPanelPeopleDetection.Visibility = System.Windows.Visibility.Collapsed;
                    groupBoxPeopleWalkingDirection.Visibility = System.Windows.Visibility.Collapsed;
                    groupBoxStayTime.Visibility = System.Windows.Visibility.Collapsed;
                    groupBoxDirection.Visibility = System.Windows.Visibility.Visible;
                    canvasRect.Visibility = System.Windows.Visibility.Visible;
                    canvasLine.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }
            // A rule type change alters the criteria, so the filter reports itself modified, as
            // every handler below does.
            OnModified();
        }
        /// <summary>
        /// CheckBoxPersonDetection clicked event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnCheckBoxPersonDetectionClick(object sender, System.Windows.RoutedEventArgs e)
        {
            OnModified();
        }
        /// <summary>
        /// CheckBoxVehicleDetection clicked event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnCheckBoxVehicleDetectionClick(object sender, System.Windows.RoutedEventArgs e)
        {
            OnModified();
        }
        /// <summary>
        /// ComboBoxSensitivity selection changed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnComboBoxSensitivitySelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            OnModified();
        }
        /// <summary>
        /// NumericActivityDuration value changed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnNumericActivityDurationValueChanged(object sender, EventArgs e)
        {
            OnModified();
        }
        /// <summary>
        /// NumericActivityInterval value changed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnNumericActivityIntervalValueChanged(object sender, EventArgs e)
        {
            OnModified();
        }
        /// <summary>
        /// ComboBoxPeopleWalkingDirection selection changed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnComboBoxPeopleWalkingDirectionSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            OnModified();
        }
        /// <summary>
        /// NumericStayTime value changed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnNumericStayTimeValueChanged(object sender, EventArgs e)
        {
            OnModified();
        }
        /// <summary>
        /// ComboBoxDirection selection changed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnComboBoxDirectionSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            OnModified();
        }
        /// <summary>
        /// CheckBoxDisplayThumbnail clicked event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnCheckBoxDisplayThumbnailClick(object sender, System.Windows.RoutedEventArgs e)
        {
            OnModified();
        }
        /// <summary>
        /// CanvasRect rule changed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnCanvasRectRuleChanged(object sender, EventArgs e)
        {
            // Drawing or moving shapes on either canvas changes the geometry written by
            // AddRectanglePoints or AddDirectionPoints, so it counts as a modification.
            OnModified();
        }
        /// <summary>
        /// CanvasLine rule changed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void OnCanvasLineRuleChanged(object sender, EventArgs e)
        {
            OnModified();
        }
        /// <summary>
        /// Initializes the properties of the components in the report filter.
        /// </summary>
        private void InitializeComponentProperties()
        {
            // Matches case 0 of OnComboBoxTypeSelectionChanged. Keep both the same if the default
            // rule type changes.
            wrapPanelPeopleDetection.Visibility = System.Windows.Visibility.Visible;
            groupBoxPeopleWalkingDirection.Visibility = System.Windows.Visibility.Collapsed;
            groupBoxStayTime.Visibility = System.Windows.Visibility.Collapsed;
            groupBoxDirection.Visibility = System.Windows.Visibility.Collapsed;
            canvasRect.Visibility = System.Windows.Visibility.Visible;
            canvasLine.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Subscribes to the camera selection events.
        /// </summary>
        private void SubscribeSdkEngine()
        {
            // Runs only when the workspace has an SDK. PreInitialize is called once here with the
            // SDK, and each StartPlayer later calls Initialize for a specific camera.
            if (Workspace.Sdk != null && !m_bSdkEngineEventSubscribed)
            {
                Workspace.Sdk.LoginManager.LoggedOn += OnEngineLoggedOn;
                Workspace.Sdk.LoginManager.LoggedOff += OnEngineLoggedOff;
                Workspace.Sdk.EntitiesInvalidated += OnEntitiesInvalidated;
                Workspace.Sdk.EntitiesRemoved += OnEntitiesRemoved;
                mediaPlayer.PreInitialize(Workspace.Sdk);
                mediaPlayer.PlayerStateChanged += OnMediaPlayerStateChanged;

                m_bSdkEngineEventSubscribed = true;
            }
        }
        /// <summary>
        /// Unsubscribes to the camera selection events.
        /// </summary>
        private void UnsubscribeSdkEngine()
        {
            // Mirrors SubscribeSdkEngine except for PreInitialize, which is not undone. Clearing
            // the flag allows a later Loaded to subscribe again.
            if (Workspace.Sdk != null && m_bSdkEngineEventSubscribed)
            {
                Workspace.Sdk.LoginManager.LoggedOn -= OnEngineLoggedOn;
                Workspace.Sdk.LoginManager.LoggedOff -= OnEngineLoggedOff;
                Workspace.Sdk.EntitiesInvalidated -= OnEntitiesInvalidated;
                Workspace.Sdk.EntitiesRemoved -= OnEntitiesRemoved;
                mediaPlayer.PlayerStateChanged -= OnMediaPlayerStateChanged;

                m_bSdkEngineEventSubscribed = false;
            }
        }
        /// <summary>
        /// Subscribes to the component events.
        /// </summary>
        private void SubscribeComponentEvents()
        {
            // Each control's change event ends in OnModified, and the camera button opens the
            // entity browser.
            btnCamera.Click += OnButtonCameraClick;
            comboBoxType.SelectionChanged += OnComboBoxTypeSelectionChanged;
            checkBoxPersonDetection.Click += OnCheckBoxPersonDetectionClick;
            checkBoxVehicleDetection.Click += OnCheckBoxVehicleDetectionClick;
            comboBoxSensitivity.SelectionChanged += OnComboBoxSensitivitySelectionChanged;
            numericActivityDuration.ValueChanged += OnNumericActivityDurationValueChanged;
            numericActivityInterval.ValueChanged += OnNumericActivityIntervalValueChanged;
            comboBoxPeopleWalkingDirection.SelectionChanged += OnComboBoxPeopleWalkingDirectionSelectionChanged;
            numericStayTime.ValueChanged += OnNumericStayTimeValueChanged;
            comboBoxDirection.SelectionChanged += OnComboBoxDirectionSelectionChanged;
            checkBoxDisplayThumbnail.Click += OnCheckBoxDisplayThumbnailClick;
            canvasRect.RuleChangedEventHandler += OnCanvasRectRuleChanged;
            canvasLine.RuleChangedEventHandler += OnCanvasLineRuleChanged;
        }
        /// <summary>
        /// Unsubscribes to the component events.
        /// </summary>
        private void UnSubscribeComponentEvents()
        {
            // Must remove exactly the handlers added in SubscribeComponentEvents.
            btnCamera.Click -= OnButtonCameraClick;
            comboBoxType.SelectionChanged -= OnComboBoxTypeSelectionChanged;
            checkBoxPersonDetection.Click -= OnCheckBoxPersonDetectionClick;
            checkBoxVehicleDetection.Click -= OnCheckBoxVehicleDetectionClick;
            comboBoxSensitivity.SelectionChanged -= OnComboBoxSensitivitySelectionChanged;
            numericActivityDuration.ValueChanged -= OnNumericActivityDurationValueChanged;
            numericActivityInterval.ValueChanged -= OnNumericActivityIntervalValueChanged;
            comboBoxPeopleWalkingDirection.SelectionChanged -= OnComboBoxPeopleWalkingDirectionSelectionChanged;
            numericStayTime.ValueChanged -= OnNumericStayTimeValueChanged;
            comboBoxDirection.SelectionChanged -= OnComboBoxDirectionSelectionChanged;
            checkBoxDisplayThumbnail.Click -= OnCheckBoxDisplayThumbnailClick;
            canvasRect.RuleChangedEventHandler -= OnCanvasRectRuleChanged;
            canvasLine.RuleChangedEventHandler -= OnCanvasLineRuleChanged;
        }
        /// <summary>
        /// Refresh the camera button in the report filter.
        /// </summary>
        private void RefreshCameraButton()
        {
            // While disconnected the label keeps its previous content and no modification is
            // reported.
            if (!Workspace.Sdk.LoginManager.IsConnected)
                return;

            if (m_selectedCamera != Guid.Empty)
            {
                // The entity is read from the SDK to show the camera's current name and icon. A
                // missing entity keeps the label and counts as not running, as in StartPlayer.
                Genetec.Sdk.Entities.Camera camera = (Genetec.Sdk.Entities.Camera)Workspace.Sdk.GetEntity(m_selectedCamera);
                lblCameraName.Content = camera?.Name ?? lblCameraName.Content;
                imgCameraIcon.Source = camera?.GetIcon(true);
                // Running restores the default text color, Warning shows yellow and NotRunning
                // shows red. Any other state keeps whatever color was set before.
                switch (camera?.RunningState ?? State.NotRunning)
                {
                    case State.Running:
                        lblCameraName.ClearValue(Control.ForegroundProperty);
                        break;
                    case State.Warning:
                        lblCameraName.Foreground = Brushes.Yellow;
                        break;
                    case State.NotRunning:
                        lblCameraName.Foreground = Brushes.Red;
                        break;
                }
            }
            else
            {
                lblCameraName.Content = "Select a camera...";
                lblCameraName.ClearValue(Control.ForegroundProperty);
                imgCameraIcon.Source = null;
            }

            // A camera being set or cleared changes IsStateValid and CameraGuid, so the filter
            // reports itself modified on every refresh.
            OnModified();
        }
        /// <summary>
        /// Start camera player.
        /// </summary>
        private void StartPlayer()
        {
            // Stops first, so the previous camera's stream ends even when the new selection is
            // empty, disconnected or not running.
            mediaPlayer.Stop();
            if (!Workspace.Sdk.LoginManager.IsConnected)
                return;

            if (m_selectedCamera != Guid.Empty)
            {
                Genetec.Sdk.Entities.Camera camera = (Genetec.Sdk.Entities.Camera)Workspace.Sdk.GetEntity(m_selectedCamera);
                // A missing entity counts as not running. The result is kept for
                // OnEntitiesInvalidated.
                m_isSelectedCameraRunning = camera != null && camera.RunningState == State.Running;
                if (m_isSelectedCameraRunning)
                {
                    // Binds the player to the selected camera and starts its live stream, not
                    // recorded video.
                    mediaPlayer.Initialize(Workspace.Sdk, m_selectedCamera);
                    mediaPlayer.PlayLive();
                }
            }
        }
        /// <summary>
        /// Stop camera player.
        /// </summary>
        private void StopPlayer()
        {
            mediaPlayer.Stop();
        }
        /// <summary>
        /// Generate search criteria.
        /// </summary>
        /// <returns>The search criteria object.</returns>
        public Dictionary<string,object> GenCriteria()
        {
            //smart search camera filter argument
            Dictionary<string, object> criteria = new Dictionary<string, object>();
            // CameraGuid is always the first key, whatever the rule type.
            criteria.Add("CameraGuid", m_selectedCamera);

            //smart search rule variable.            
            int ruleType = comboBoxType.SelectedIndex;
            // Combo index to ruleType code: 0 gives 11, 1 gives 1, 2 gives 9 and 3 gives 8. Each
            // case adds only the keys for its own rule.
            switch (ruleType)
            {
                case 0:// Motion(AI)
                    criteria.Add("ruleType", 11);
                    // NumericUpDown values are cast to int, which drops any fractional part.
                    criteria.Add("MinActivityDuration", (int)numericActivityDuration.Value);
                    criteria.Add("ActivityMergeInterval", (int)numericActivityInterval.Value);
                    // Index 0 is Low, 1 Medium and 2 High, as ordered in the XAML.
                    criteria.Add("Sensitivity", comboBoxSensitivity.SelectedIndex);
                    // Detection flags are added only when checked. An unchecked box leaves out the
                    // key instead of writing false.
                    if (checkBoxPersonDetection.IsChecked.Value) criteria.Add("EnableHumanDetection", true);
                    if (checkBoxVehicleDetection.IsChecked.Value) criteria.Add("EnableVehicleDetection", true);
                    AddRectanglePoints(criteria);
                    break;
                case 1: // Direction(People Counting)
                    criteria.Add("ruleType", 1);
                    // The direction code is the combo index plus one: In gives 1, Out gives 2 and
                    // Both gives 3.
                    switch (comboBoxPeopleWalkingDirection.SelectedIndex)
                    {
                        case 0:                        
                            criteria.Add("eDirection", 1);
                            break;
                        case 1:
                            criteria.Add("eDirection", 2);
                            break;
                        case 2:
                            criteria.Add("eDirection", 3);
                            break;
                    }
                    // Line rules take their geometry from the line canvas, not the zone canvas.
                    AddDirectionPoints(criteria);
                    break;
                case 2: // Camera Tampering
                    criteria.Add("ruleType", 9);
                    // The milliseconds are divided by 1000 before the cast to ushort, so the stored
                    // value is whole seconds. For example, 2500 gives 2, 999 gives 0 and 70000 gives 70.
                    criteria.Add("uiStayTime", (ushort)(numericStayTime.Value/1000));
                    AddRectanglePoints(criteria);
                    break;
                case 3: // Field Rule
                    criteria.Add("ruleType", 8);
                    // "Out to in" (index 0) writes true and "In to out" (index 1) writes false.
                    switch (comboBoxDirection.SelectedIndex)
                    {
                        case 0:
                            criteria.Add("bIsOutToIn", true);
                            break;
                        case 1:
                            criteria.Add("bIsOutToIn", false);
                            break;
                    }
                    AddRectanglePoints(criteria);
                    break;
            }
            // DisplayThumbnail is always written, after the rule-specific keys.
            criteria.Add("DisplayThumbnail", checkBoxDisplayThumbnail.IsChecked.Value);
            return criteria;
        }
        /// <summary>
        /// Adds zone geometry only when the zone canvas returns exactly four shapes. Two forms are
        /// written: rectanglePoints holds each raw [Left, Top, Width, Height], and ptPoints holds
        /// each center scaled to a 0–10000 range of the canvas size.
        /// </summary>
        private void AddRectanglePoints(Dictionary<string, object> criteria)
        {
            List<FieldRuleCanvas.Rect> rects = canvasRect.GetRects();
            // With any other count, no geometry keys are added and the rest of the criteria is
            // still produced.
            if (rects.Count == 4)
            {
                List<List<int>> points = new List<List<int>>();
                List<List<int>> rectanglePoints = new List<List<int>>();
                for (int i = 0; i < 4; i++)
                {
                    List<int> rectanglePoint = new List<int>();
                    rectanglePoint.Add(rects[i].Left);
                    rectanglePoint.Add(rects[i].Top);
                    rectanglePoint.Add(rects[i].Width);
                    rectanglePoint.Add(rects[i].Height);
                    rectanglePoints.Add(rectanglePoint);

                    List<int> point = new List<int>();
                    // Integer math throughout. For example, Left 100, Width 40 and canvas width
                    // 400 give (100 + 20) * 10000 / 400 = 3000. The canvas size is read at call
                    // time, so results depend on the current layout.
                    point.Add((rects[i].Left + rects[i].Width / 2) * 10000 / (int)canvasRect.ActualWidth);
                    point.Add((rects[i].Top + rects[i].Height / 2) * 10000 / (int)canvasRect.ActualHeight);
                    points.Add(point);
                }
                // Written as arrays of [x, y] pairs, with iPointsCount matching the four entries.
                criteria.Add("ptPoints", points.ToArray());
                criteria.Add("iPointsCount", 4);
                criteria.Add("rectanglePoints", rectanglePoints.ToArray());
            }
        }
        /// <summary>
        /// Same scheme as AddRectanglePoints, but it takes exactly three shapes from the line
        /// canvas and names the raw boxes directionPoints.
        /// </summary>
        private void AddDirectionPoints(Dictionary<string, object> criteria)
        {
            List<LineRuleCanvas.Rect> rects = canvasLine.GetRects();
            // Fewer or more than three shapes means no line geometry is added.
            if (rects.Count == 3)
            {
                List<List<int>> points = new List<List<int>>();
                List<List<int>> directionPoints = new List<List<int>>();
                for (int i = 0; i < 3; i++)
                {
                    List<int> rectanglePoint = new List<int>();
                    rectanglePoint.Add(rects[i].Left);
                    rectanglePoint.Add(rects[i].Top);
                    rectanglePoint.Add(rects[i].Width);
                    rectanglePoint.Add(rects[i].Height);
                    directionPoints.Add(rectanglePoint);

                    List<int> point = new List<int>();
                    // Same scaling as the zone centers. For example, Top 50, Height 20 and canvas
                    // height 180 give (50 + 10) * 10000 / 180 = 3333.
                    point.Add((rects[i].Left + rects[i].Width/2) * 10000 / (int)canvasLine.ActualWidth);
                    point.Add((rects[i].Top + rects[i].Height/2) * 10000 / (int)canvasLine.ActualHeight);
                    points.Add(point);
                }
                criteria.Add("ptPoints", points.ToArray());
                criteria.Add("iPointsCount", 3);
                criteria.Add("directionPoints", directionPoints.ToArray());
            }
        }
    }
}
