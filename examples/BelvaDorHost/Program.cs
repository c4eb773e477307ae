/*
 * Builds a demo host around BelvaDorModule by filling an Engine with one plug-in role and three
 * cameras, each with a 1920x1080 stream, a solid-color JPEG, three timed thumbnails and three
 * recorded results. The role's configuration is then serialized from those cameras. All of this is
 * in place before LogOn, and LogOn runs before the module is initialized and loaded. The window
 * then offers one button per workspace task and one per configuration page, and each button opens
 * its page in a tab. Closing the window first closes every configuration page and then unloads the
 * module.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Entities.Video;
using Genetec.Sdk.Workspace;
using Genetec.Sdk.Workspace.Monitors;
using Genetec.Sdk.Workspace.Pages.Tiles;
using Genetec.Sdk.Workspace.Services;
using MELTALIX.DeepSearch.Client;
using MELTALIX.DeepSearch.Common;
using MELTALIX.Search.WPF.Models;

namespace BelvaDorHost
{
    /// <summary>
    /// Does the host's part for BelvaDor: fills the SDK stand-in with a few cameras, their streams and
    /// thumbnails, and the plug-in's role with recorded results; loads BelvaDorModule as Security Desk,
    /// or as Config Tool with the argument "config"; and shows what the module registered.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var application = new Application();
            var sdk = new Engine();
            // The role's Guid is the link shared by PluginRole and by the options page, which is
            // opened with role.Guid.
            var role = sdk.AddEntity(new Role(Guid.NewGuid(), "MELTALIX Deep Search", Globals.PluginIdentifier));
            var pluginRole = new BelvaDorRole.PluginRole(sdk, role.Guid);
            // Starts from the default configuration; the loop appends one entry per camera and the
            // result is serialized after the loop.
            var config = PluginConfig.GetDefaultConfig();
            // Three colors give three cameras; with i from 0 to 2 the names run "Camera 1" to
            // "Camera 3".
            var colors = new[] { Colors.SteelBlue, Colors.DarkOliveGreen, Colors.IndianRed };
            for (int i = 0; i < colors.Length; i++)
            {
                // One JPEG per camera is reused for the thumbnail, the icon, the timed thumbnails
                // and both base64 result thumbnails.
                var image = Jpeg(colors[i]);
                var stream = sdk.AddEntity(new VideoStream(Guid.NewGuid(), $"Stream {i + 1}"));
                stream.VideoCompressions.Add(new VideoCompression() { ResolutionX = 1920, ResolutionY = 1080 });
                var camera = new Camera(Guid.NewGuid(), $"Camera {i + 1}") { Thumbnail = Bitmap(image), Icon = Bitmap(image) };
                camera.StreamUsages.Add(new StreamUsage() { Stream = stream.Guid });
                sdk.AddEntity(camera);
                // The same feature string goes to the role and to the configuration entry, so both
                // describe the camera alike.
                pluginRole.SetCameraFeatures(camera.Guid, "ForensicSearch, FaceSearch");
                config.DeepSearchCameras.Add(new DeepSearchCameraInfo() { CameraGuid = camera.Guid.ToString(), Features = "ForensicSearch, FaceSearch" });
                // For n = 1, 2, 3 the times are 30, 60 and 90 minutes before now, in UTC. Odd n
                // gives a "Human" with no plate, and n = 2 gives a "Vehicle": for camera index 1
                // that is ObjectID "1-2" and plate "MX-1200", ending 20 seconds after it begins.
                for (int n = 1; n <= 3; n++)
                {
                    var time = DateTime.UtcNow.AddMinutes(-30 * n);
                    sdk.AddThumbnail(camera.Guid, time, image);
                    pluginRole.AddRecordedResult(new SearchResultModel()
                    {
                        CameraID = camera.Guid.ToString(),
                        ObjectID = $"{i}-{n}",
                        ObjectType = n % 2 == 0 ? "Vehicle" : "Human",
                        LicensePlateNumber = n % 2 == 0 ? $"MX-{i}{n}00" : null,
                        BeginTime = time,
                        EndTime = time.AddSeconds(20),
                        ObjectTrace = "LINESTRING (1000 8000, 4000 6000, 7000 5000)",
                        SupportReid = true,
                        FullContentThumbnail = Convert.ToBase64String(image),
                        KeyDetailThumbnail = Convert.ToBase64String(image)
                    });
                }
            }
            // Runs after the loop so the serialized configuration lists all three cameras.
            role.SpecificConfiguration = SerializationHelper.SerializeToString(config);
            sdk.LoginManager.LogOn();

            // Only an argument exactly equal to "config" selects Config Tool; the comparison is
            // case-sensitive.
            var isConfigTool = args.Contains("config");
            var workspace = new Workspace(sdk, isConfigTool ? ApplicationType.Config : ApplicationType.SecurityDesk);
            var module = new BelvaDorModule();
            module.Initialize(workspace);
            module.Load();

            var monitor = new Monitor(workspace);
            // Holds the tile page now activated on the single shared monitor, so that opening
            // another tile page can deactivate it first.
            TilePage activeTilePage = null;
            var tabs = new TabControl();
            var tasks = new StackPanel();
            tabs.Items.Add(new TabItem() { Header = isConfigTool ? "Config Tool" : "Security Desk", Content = tasks });
            foreach (var task in workspace.Tasks)
            {
                var open = new Button() { Content = task.Descriptor.Name, ToolTip = task.Descriptor.Description, Margin = new Thickness(4) };
                open.Click += (sender, e) =>
                {
                    // Each click creates a new page and a new tab. A page that is not a TilePage
                    // leaves the active page alone, and a null page gives an empty tab.
                    var page = task.CreatePage();
                    if (page is TilePage tilePage)
                    {
                        activeTilePage?.Deactivate(monitor);
                        tilePage.Activate(monitor);
                        activeTilePage = tilePage;
                    }
                    // Items.Add returns the new tab's index, which selects it.
                    tabs.SelectedIndex = tabs.Items.Add(new TabItem() { Header = task.Descriptor.Name, Content = page?.View });
                };
                tasks.Children.Add(open);
            }
            var configPages = ((ConfigurationService)workspace.Services.Get<IConfigurationService>()).Pages;
            foreach (var page in configPages)
            {
                var open = new Button() { Content = "Open the plug-in role's options", Margin = new Thickness(4) };
                // Captured per page, so each page's tab is built only once; page.Open still runs
                // on every click.
                TabItem options = null;
                open.Click += (sender, e) =>
                {
                    page.Open(role.Guid);
                    if (options == null)
                    {
                        var apply = new Button() { Content = "Apply", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(4) };
                        apply.Click += (s, a) => page.Apply();
                        var panel = new DockPanel();
                        // Apply is docked at the bottom and added before the view, so the view, as
                        // the last child, fills the rest of the panel.
                        DockPanel.SetDock(apply, Dock.Bottom);
                        panel.Children.Add(apply);
                        panel.Children.Add(page.View);
                        options = new TabItem() { Header = "Deep search options", Content = panel };
                        tabs.Items.Add(options);
                    }
                    tabs.SelectedItem = options;
                };
                tasks.Children.Add(open);
            }

            var window = new Window() { Title = "BelvaDor host", Width = 1280, Height = 800, Content = tabs };
            window.Closed += (sender, e) =>
            {
                // Pages are closed before the module unloads.
                configPages.ForEach(page => page.Close());
                module.Unload();
            };
            application.Run(window);
        }

        /// <summary>
        /// Makes a 320x180 JPEG of one color. The 4-byte pixel is in BGRA order with alpha 255 and
        /// is repeated 57,600 times, giving 230,400 bytes with a stride of 1,280.
        /// </summary>
        private static byte[] Jpeg(Color color)
        {
            var pixels = Enumerable.Repeat(new[] { color.B, color.G, color.R, (byte)255 }, 320 * 180).SelectMany(pixel => pixel).ToArray();
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(320, 180, 96, 96, PixelFormats.Bgra32, null, pixels, 320 * 4)));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        private static BitmapSource Bitmap(byte[] jpeg)
        {
            // OnLoad reads the whole stream while the bitmap is created, and Freeze makes the
            // bitmap immutable and usable from other threads.
            var bitmap = BitmapFrame.Create(new MemoryStream(jpeg), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            bitmap.Freeze();
            return bitmap;
        }
    }
}
