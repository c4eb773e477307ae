// Stand-in of the Genetec Security Center SDK: the workspace that Security Desk or Config Tool gives
// a module, with its tasks, components and services. Only the members the project uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Workspace.Components;
using Genetec.Sdk.Workspace.Pages;
using Genetec.Sdk.Workspace.Services;
using Genetec.Sdk.Workspace.Tasks;

namespace Genetec.Sdk.Workspace
{
    public class Workspace
    {
        public Workspace(Engine sdk, ApplicationType applicationType)
        {
            Sdk = sdk;
            ApplicationType = applicationType;
            Services.Register<IDialogService>(new DialogService(sdk));
            Services.Register<IConfigurationService>(new ConfigurationService());
        }

        public ApplicationType ApplicationType { get; }

        public Engine Sdk { get; }

        public Registry<WorkspaceTask> Tasks { get; } = new Registry<WorkspaceTask>();

        public Registry<Component> Components { get; } = new Registry<Component>();

        public ServiceManager Services { get; } = new ServiceManager();
    }

    /// <summary>
    /// What a module registered, for the host to show.
    /// </summary>
    public class Registry<T> : IEnumerable<T>
    {
        private readonly List<T> m_items = new List<T>();

        public void Register(T item) => m_items.Add(item);

        public void Unregister(T item) => m_items.Remove(item);

        public IEnumerator<T> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Genetec.Sdk.Workspace.Modules
{
    public abstract class Module
    {
        public Workspace Workspace { get; private set; }

        /// <summary>
        /// Gives the module its workspace, as the host does before Load.
        /// </summary>
        public void Initialize(Workspace workspace) => Workspace = workspace;

        public abstract void Load();

        public abstract void Unload();
    }
}

namespace Genetec.Sdk.Workspace.Components
{
    public abstract class Component
    {
        public Workspace Workspace { get; private set; }

        public void Initialize(Workspace workspace) => Workspace = workspace;
    }

    /// <summary>
    /// A component that lays a view of its own over the video tiles.
    /// </summary>
    public abstract class TileViewBuilder : Component
    {
        public abstract UIElement CreateView();
    }
}

namespace Genetec.Sdk.Workspace.Tasks
{
    /// <summary>
    /// A task of the workspace that opens a page, described by its PageDescriptor.
    /// </summary>
    public abstract class WorkspaceTask
    {
        public Workspace Workspace { get; private set; }

        public PageDescriptor Descriptor { get; protected set; }

        public virtual void Initialize(Workspace workspace) => Workspace = workspace;

        /// <summary>
        /// Creates and initializes the page, or gives null when the user has no privilege for it.
        /// </summary>
        public abstract PageBase CreatePage();
    }

    /// <summary>
    /// The task that opens a new page of type T, described by the PageDescriptor its PageAttribute names.
    /// </summary>
    public class CreatePageTask<T> : WorkspaceTask where T : PageBase, new()
    {
        public override void Initialize(Workspace workspace)
        {
            base.Initialize(workspace);
            var page = (PageAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(PageAttribute));
            Descriptor = (PageDescriptor)Activator.CreateInstance(page.DescriptorType);
            Descriptor.m_sdk = workspace.Sdk;
        }

        public override PageBase CreatePage()
        {
            if (!Descriptor.HasPrivilege())
            {
                return null;
            }
            var page = new T();
            page.Initialize(Workspace, Descriptor);
            return page;
        }
    }
}

namespace Genetec.Sdk.Workspace.Services
{
    public class ServiceManager
    {
        private readonly Dictionary<Type, object> m_services = new Dictionary<Type, object>();

        public void Register<T>(T service) => m_services[typeof(T)] = service;

        public T Get<T>() => m_services.TryGetValue(typeof(T), out var service) ? (T)service : default(T);
    }

    public interface IConfigurationService
    {
        void Register(ConfigPage page);

        void Unregister(ConfigPage page);
    }

    public class ConfigurationService : IConfigurationService
    {
        public List<ConfigPage> Pages { get; } = new List<ConfigPage>();

        public void Register(ConfigPage page) => Pages.Add(page);

        public void Unregister(ConfigPage page) => Pages.Remove(page);
    }

    public interface IDialogService
    {
        List<Guid> ShowEntityBrowserDialog(EntityTypeCollection entityTypes, IEnumerable<Guid> excluded, bool modal, SelectionMode selectionMode);
    }

    /// <summary>
    /// Lets the user pick entities of the engine in a plain list.
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly Engine m_sdk;

        public DialogService(Engine sdk) { m_sdk = sdk; }

        /// <returns>The picked entities; none when the dialog is cancelled.</returns>
        public List<Guid> ShowEntityBrowserDialog(EntityTypeCollection entityTypes, IEnumerable<Guid> excluded, bool modal, SelectionMode selectionMode)
        {
            var entities = entityTypes.SelectMany(m_sdk.GetEntities).Where(entity => excluded == null || !excluded.Contains(entity.Guid));
            var list = new ListBox { SelectionMode = selectionMode, DisplayMemberPath = nameof(Entity.Name), ItemsSource = entities.ToList() };
            var ok = new Button { Content = "OK", IsDefault = true };
            var panel = new DockPanel();
            DockPanel.SetDock(ok, Dock.Bottom);
            panel.Children.Add(ok);
            panel.Children.Add(list);
            var window = new Window { Title = "Select entities", Width = 320, Height = 400, Content = panel };
            ok.Click += (sender, e) => window.DialogResult = true;
            return window.ShowDialog() == true
                ? list.SelectedItems.Cast<Entity>().Select(entity => entity.Guid).ToList()
                : new List<Guid>();
        }
    }
}
