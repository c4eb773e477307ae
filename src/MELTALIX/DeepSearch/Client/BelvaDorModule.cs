/*
 * Acts as a Genetec workspace module and registers UI pieces for whichever application loads it.
 * In Security Desk, Load creates and registers three page-creation tasks and an overlay tile view
 * builder. In Config Tool, it registers a configuration page through the configuration service.
 * Unload unregisters only the pieces whose fields are non-null, that is, the ones Load actually
 * created for the current application type. The constructor hooks assembly resolution so that
 * dependent DLLs are found next to this module's assembly. A nested static class holds settable
 * delegates for overlay actions.
 */
using System;
using System.IO;
using System.Reflection;
using Genetec.Sdk.Workspace.Modules;
using Genetec.Sdk.Workspace.Services;
using Genetec.Sdk.Workspace.Tasks;
using MELTALIX.DeepSearch.Client.Components;
using MELTALIX.DeepSearch.Client.Reports;
using MELTALIX.DeepSearch.Client.TilePages;
using MELTALIX.Search.WPF.Models;


namespace MELTALIX.DeepSearch.Client
{
    public sealed class BelvaDorModule : Genetec.Sdk.Workspace.Modules.Module
    {
        /// <summary>
        /// These task fields and the tile viewer are assigned only in the Security Desk branch of
        /// Load; elsewhere they stay null, which Unload checks.
        /// </summary>
        private CreatePageTask<SmartSearchReportPage> m_smartSearchReportPage;
        private CreatePageTask<DeepSearchReportPage> m_deepSearchReportPage;
        private CreatePageTask<DeepSearchTilePage> m_deepSearchTilePage;
        private OverlayTileViewBuilder m_overlayTileViewer;

        /// <summary>
        /// Assigned only in the Config branch of Load.
        /// </summary>
        private ConfigPages.DeepSearchConfigPage m_deepSearchConfigPage;

        public BelvaDorModule()
        {
            // Hooked in the constructor, so the handler is already in place when Load first uses
            // types from other assemblies.
            AppDomain.CurrentDomain.AssemblyResolve += OnCurrentDomainAssemblyResolve;
        }

        public override void Load()
        {
            // Both branches test the same ApplicationType value, so at most one set of components
            // is created.
            if (Workspace.ApplicationType == Genetec.Sdk.ApplicationType.SecurityDesk)
            {
                //Create and register task that creates the SmartSearchReportPage
                m_smartSearchReportPage = new CreatePageTask<SmartSearchReportPage>();
                m_smartSearchReportPage.Initialize(Workspace);
                Workspace.Tasks.Register(m_smartSearchReportPage);

                //Create and register task that creates the DeepSearchReportPage
                m_deepSearchReportPage = new CreatePageTask<DeepSearchReportPage>();
                m_deepSearchReportPage.Initialize(Workspace);
                Workspace.Tasks.Register(m_deepSearchReportPage);

                //Create and register task that creates the DeepSearchTilePage
                m_deepSearchTilePage = new CreatePageTask<DeepSearchTilePage>();
                m_deepSearchTilePage.Initialize(Workspace);
                Workspace.Tasks.Register(m_deepSearchTilePage);

                //Create and register a new CameraOverlay tile viewer.
                m_overlayTileViewer = new OverlayTileViewBuilder();
                m_overlayTileViewer.Initialize(Workspace);
                Workspace.Components.Register(m_overlayTileViewer);
            }
            if (Workspace.ApplicationType == Genetec.Sdk.ApplicationType.Config)
            {
                //When the module is loaded, create and register the Deep Search configuration page
                m_deepSearchConfigPage = new ConfigPages.DeepSearchConfigPage();
                m_deepSearchConfigPage.Initialize(Workspace);
                var configurationService = Workspace.Services.Get<IConfigurationService>();
                // If the service is not available, the null-conditional call skips registration
                // without throwing.
                configurationService?.Register(m_deepSearchConfigPage);
            }

        }

        /// <summary>
        /// Every field is checked for null, so Unload is harmless for pieces the current
        /// application type never created.
        /// </summary>
        public override void Unload()
        {
            if (m_smartSearchReportPage != null)
            {
                Workspace.Tasks.Unregister(m_smartSearchReportPage);
            }

            if (m_deepSearchReportPage != null)
            {
                Workspace.Tasks.Unregister(m_deepSearchReportPage);
            }

            if (m_deepSearchTilePage != null)
            {
                Workspace.Tasks.Unregister(m_deepSearchTilePage);
            }

            if (m_deepSearchConfigPage != null)
            {
                // The service is looked up again here because Load does not keep a reference to
                // it.
                var configurationService = Workspace.Services.Get<IConfigurationService>();
                configurationService?.Unregister(m_deepSearchConfigPage);
            }

            if (m_overlayTileViewer != null)
            {
                Workspace.Components.Unregister(m_overlayTileViewer);
                m_overlayTileViewer = null;
            }
        }

        /// <summary>
        /// Loads a requested assembly from this module's folder when the default lookup fails,
        /// using the simple name taken from the display name.
        /// </summary>
        private Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                var thisDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var delim = (args.Name.Contains(",") ? args.Name.IndexOf(",", StringComparison.Ordinal) : args.Name.Length);
                // Path.GetDirectoryName can return null, for instance for a root path, so that
                // case falls through to returning null.
                if (thisDirectory != null)
                {
                    var assemblyPath = Path.Combine(thisDirectory, args.Name.Substring(0, delim) + ".dll");

                    if (File.Exists(assemblyPath))
                    {
                        return Assembly.LoadFrom(assemblyPath);
                    }
                }
            }
            catch { return null; }



            // Reached when no matching DLL exists beside the module. Returning null lets other
            // resolvers, or the normal load failure, take over.
            return null;
        }

        /// <summary>
        /// Static delegate slots that start out null, so any caller must check for null before
        /// invoking them.
        /// </summary>
        public static class DeepSearchOverlayTileEvents
        {
            public static Action<SearchResultModel> SetOverlayAction { get; set; }

            public static Action ClearOverlayAction { get; set; }

            public static Action<int, int> SetCanvasSizeAction { get; set; }
        }

    }
}
