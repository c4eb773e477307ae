// Stand-in of the Genetec Security Center SDK: the pages, filters and tile contents of the workspace.
// Its base classes call the project's overrides where Security Desk or Config Tool would.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Workspace.Pages.Contents;

namespace Genetec.Sdk.Workspace.Pages
{
    public enum TaskIconColor { Red, Green }

    public enum ReportFieldType { String, DateTime, DateTimeIsoUtc, HTML, Bitmap, Image }

    [AttributeUsage(AttributeTargets.Class)]
    public class PageAttribute : Attribute
    {
        public PageAttribute(Type descriptorType) { DescriptorType = descriptorType; }

        public Type DescriptorType { get; }
    }

    public abstract class PageDescriptor
    {
        /// <summary>
        /// The engine, set by the task that describes its page.
        /// </summary>
        protected internal Engine m_sdk;

        public abstract Guid CategoryId { get; }

        public abstract string Description { get; }

        public abstract ImageSource Icon { get; }

        public abstract TaskIconColor IconColor { get; }

        public abstract string Name { get; }

        public abstract ImageSource Thumbnail { get; }

        public abstract Guid Type { get; }

        public abstract bool HasPrivilege();
    }

    public abstract class PageBase : DispatcherObject
    {
        public Workspace Workspace { get; private set; }

        public UIElement View { get; protected set; }

        public PageDescriptor Descriptor { get; private set; }

        internal void Initialize(Workspace workspace, PageDescriptor descriptor)
        {
            Workspace = workspace;
            Descriptor = descriptor;
            Initialize();
        }

        protected virtual void Initialize()
        {
        }
    }

    public class ReportField
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public ReportFieldType Type { get; set; }

        public bool IsSource { get; set; }

        public bool IsVisible { get; set; } = true;

        public int InitialWidth { get; set; } = 100;

        public int ImageMaxWidth { get; set; }

        public int ImageMaxHeight { get; set; }
    }

    public class ReportFilter : UserControl
    {
        public Workspace Workspace { get; internal set; }

        protected internal virtual string FilterName => null;

        protected internal virtual string FilterData => null;

        protected internal virtual bool IsStateValid => true;

        protected internal virtual bool IsMandatory => false;

        internal event EventHandler Modified;

        protected void OnModified() => Modified?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A report task: its filter, the time range, a button that generates the report and the result grid.
    /// </summary>
    public abstract class ReportPage : PageBase
    {
        /// <summary>
        /// The maximum is fixed at 1000 in this stub, while Security Desk lets the user set a
        /// report's maximum number of results.
        /// </summary>
        private const int MaximumResultCount = 1000;

        public virtual bool SupportsCharts => false;

        public abstract List<ReportField> Fields { get; }

        protected internal virtual ReportFilter CustomFilter => null;

        protected internal virtual bool DisplayTimeRangeFilter => false;

        private ReportFilter Filter { get; set; }

        private DataGrid Results { get; } = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true };

        private DatePicker From { get; } = new DatePicker { SelectedDate = DateTime.Today };

        private DatePicker To { get; } = new DatePicker { SelectedDate = DateTime.Today.AddDays(1) };

        protected override void Initialize()
        {
            Filter = CustomFilter;
            Filter.Workspace = Workspace;
            var generate = new Button { Content = "Generate report", IsEnabled = !Filter.IsMandatory || Filter.IsStateValid };
            Filter.Modified += (sender, e) => generate.IsEnabled = !Filter.IsMandatory || Filter.IsStateValid;
            generate.Click += (sender, e) => GenerateReport();

            foreach (var field in Fields.Where(field => field.IsVisible))
            {
                Results.Columns.Add(field.Type == ReportFieldType.Bitmap || field.Type == ReportFieldType.Image
                    ? (DataGridColumn)new DataGridTemplateColumn { Header = field.DisplayName, Width = field.InitialWidth, CellTemplate = ImageTemplate(field) }
                    : new DataGridTextColumn { Header = field.DisplayName, Width = field.InitialWidth, Binding = new Binding($"[{field.Name}]") });
            }

            var filters = new StackPanel { Width = 320 };
            filters.Children.Add(new GroupBox { Header = Filter.FilterName, Content = Filter });
            if (DisplayTimeRangeFilter)
            {
                filters.Children.Add(From);
                filters.Children.Add(To);
            }
            filters.Children.Add(generate);
            var view = new DockPanel();
            DockPanel.SetDock(filters, Dock.Left);
            view.Children.Add(filters);
            view.Children.Add(Results);
            View = view;
        }

        /// <summary>
        /// Runs the filter's data over the time range as a custom query of the page's report and shows its rows.
        /// </summary>
        private void GenerateReport()
        {
            var query = (CustomQuery)Workspace.Sdk.ReportManager.CreateReportQuery(ReportType.Custom);
            query.CustomReportId = Descriptor.Type;
            query.FilterData = Filter.FilterData;
            query.StartTime = (From.SelectedDate ?? DateTime.MinValue).ToUniversalTime();
            query.EndTime = (To.SelectedDate ?? DateTime.MaxValue).ToUniversalTime();
            query.MaximumResultCount = MaximumResultCount;
            query.BeginQuery(result => Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    Results.ItemsSource = query.EndQuery(result).Data.DefaultView;
                }
                catch (Exception)
                {
                    Results.ItemsSource = null;
                }
            })), null);
        }

        private static DataTemplate ImageTemplate(ReportField field)
        {
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding($"[{field.Name}]"));
            image.SetValue(FrameworkElement.MaxWidthProperty, (double)field.ImageMaxWidth);
            image.SetValue(FrameworkElement.MaxHeightProperty, (double)field.ImageMaxHeight);
            return new DataTemplate { VisualTree = image };
        }
    }

    /// <summary>
    /// A page of Config Tool for one entity. Config Tool opens it on an entity, applies it and closes it.
    /// </summary>
    public abstract class ConfigPage : DispatcherObject, INotifyPropertyChanged
    {
        public Workspace Workspace { get; private set; }

        public UIElement View { get; protected set; }

        public bool IsVisible { get; protected set; }

        public bool IsDirty { get; set; }

        protected internal abstract EntityType EntityType { get; }

        protected internal abstract string Name { get; }

        protected internal abstract Guid Entity { set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Initialize(Workspace workspace) => Workspace = workspace;

        /// <summary>
        /// Opens the page on an entity of its type: the page sees the entity and refreshes when it is visible for it.
        /// </summary>
        public void Open(Guid entity)
        {
            if (Workspace.Sdk.GetEntity(entity)?.EntityType != EntityType)
            {
                return;
            }
            Entity = entity;
            if (IsVisible)
            {
                Refresh();
            }
        }

        public void Apply()
        {
            Save();
            IsDirty = false;
        }

        public void Close() => Deactivate();

        protected internal virtual void Refresh()
        {
        }

        protected internal virtual void Save()
        {
        }

        protected internal virtual void Deactivate()
        {
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace Genetec.Sdk.Workspace.Pages.Tiles
{
    public class TilePattern
    {
        public int Columns { get; private set; }

        public int Rows { get; private set; }

        public static TilePattern Create(int columns, int rows) => new TilePattern { Columns = columns, Rows = rows };
    }

    public class TileState
    {
        public ContentGroup Content { get; set; }
    }

    /// <summary>
    /// A page of tiles. The host activates it on a monitor and deactivates it when it leaves.
    /// </summary>
    public abstract class TilePage : PageBase
    {
        public bool IsActive { get; private set; }

        public IList<TileState> States { get; } = new List<TileState> { new TileState() };

        public TilePattern Pattern { get; set; } = TilePattern.Create(1, 1);

        public void Activate(Monitors.Monitor monitor)
        {
            IsActive = true;
            OnActivated(monitor);
        }

        public void Deactivate(Monitors.Monitor monitor)
        {
            IsActive = false;
            OnDeactivated(monitor);
        }

        protected virtual byte[] Serialize() => null;

        protected virtual void Deserialize(byte[] data)
        {
        }

        protected virtual void OnActivated(Monitors.Monitor monitor)
        {
        }

        protected virtual void OnDeactivated(Monitors.Monitor monitor)
        {
        }
    }
}

namespace Genetec.Sdk.Workspace.Pages.Contents
{
    public enum VideoState { Loading, Loaded, Error }

    public abstract class ContentBase : DispatcherObject
    {
    }

    public class ContentGroup
    {
        public Workspace Workspace { get; private set; }

        public IList<ContentBase> Contents { get; } = new List<ContentBase>();

        public void Initialize(Workspace workspace) => Workspace = workspace;
    }

    /// <summary>
    /// The video of a camera in a tile. The stand-in decodes no video: it keeps the looping selection and its time.
    /// </summary>
    public class VideoContent : ContentBase
    {
        public VideoContent(Guid entityId) { EntityId = entityId; }

        public Guid EntityId { get; }

        public VideoState State { get; private set; } = VideoState.Loading;

        public DateTime CurrentTime { get; private set; }

        public DateTime? SelectionStart { get; private set; }

        public DateTime? SelectionEnd { get; private set; }

        public event EventHandler VideoTimeChanged;

        public event EventHandler StateChanged;

        public void Play()
        {
            // Play always ends in Loaded in this stub. The state changes on the dispatcher after
            // Play returns, so handlers of StateChanged run later. In Security Desk, loading can
            // also end in Error.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                State = VideoState.Loaded;
                StateChanged?.Invoke(this, EventArgs.Empty);
            }));
        }

        /// <summary>
        /// Pause does nothing in this stub, while Security Desk pauses the tile's playback.
        /// </summary>
        public void Pause()
        {
        }

        /// <summary>
        /// Only the looping selection counts as video in this stub, not the camera's recordings.
        /// Before SetLooping, both bounds are null, so the lifted comparisons give false for every
        /// time.
        /// </summary>
        public bool HasVideo(DateTime time) => time >= SelectionStart && time <= SelectionEnd;

        public void SetLooping(DateTime start, DateTime end)
        {
            SelectionStart = start;
            SelectionEnd = end;
            CurrentTime = start;
            VideoTimeChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Genetec.Sdk.Workspace.Monitors
{
    using Genetec.Sdk.Workspace.Components;
    using Genetec.Sdk.Workspace.SharedComponents;

    /// <summary>
    /// A monitor of Security Desk. Its tile canvas holds the views that the workspace's tile view builders lay over the video.
    /// </summary>
    public class Monitor
    {
        public Monitor(Workspace workspace)
        {
            var tile = new Grid();
            foreach (var builder in workspace.Components.OfType<TileViewBuilder>())
            {
                tile.Children.Add(builder.CreateView());
            }
            SharedComponents = new Dictionary<SharedComponents, List<SharedComponent>>
            {
                { global::Genetec.Sdk.Workspace.SharedComponents.SharedComponents.TileCanvas, new List<SharedComponent> { new SharedComponent { Content = tile } } }
            };
        }

        public Dictionary<SharedComponents, List<SharedComponent>> SharedComponents { get; }
    }
}

namespace Genetec.Sdk.Workspace.SharedComponents
{
    public enum SharedComponents { TileCanvas }

    /// <summary>
    /// A part of the monitor that one page at a time shows, such as the canvas of the video tiles.
    /// </summary>
    public class SharedComponent : ContentControl
    {
        public bool IsConnected { get; private set; }

        public void Connect() => IsConnected = true;

        public void Disconnect() => IsConnected = false;
    }
}
