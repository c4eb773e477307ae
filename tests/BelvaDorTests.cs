/*
 * Checks three helpers of the program. A feature-list string is parsed into flags. The camera
 * simulator reads a folder from an environment variable and hands out its video files in turn. The
 * export code creates a nested folder, or returns null when it cannot.
 */
using System;
using System.IO;
using System.Linq;
using MELTALIX.Search.CameraDriver;
using MELTALIX.Search.Export;
using Xunit;
using Simulator = MELTALIX.Search.CameraSimulator.CameraSimulator;

namespace BelvaDor.Tests
{
    public class BelvaDorTests
    {
        [Fact]
        public void FeatureStringsGiveTheirFeaturesAndBadOnesNone()
        {
            // The names are separated by a comma and a space, so the parser has to trim each part
            // before it matches it to a flag.
            var features = VCAPackage.StringToFeatures("ForensicSearch, FaceSearch");
            Assert.True(features.HasFlag(VCAPackage.Features.ForensicSearch));
            Assert.True(features.HasFlag(VCAPackage.Features.FaceSearch));
            Assert.False(features.HasFlag(VCAPackage.Features.SceneSearch));
            // A name that matches no flag, and an empty string, both give None rather than
            // throwing.
            Assert.Equal(VCAPackage.Features.None, VCAPackage.StringToFeatures("Invalid"));
            Assert.Equal(VCAPackage.Features.None, VCAPackage.StringToFeatures(""));
        }

        [Fact]
        public void CameraSimulatorHandsOutTheSourcesOfItsSettingInTurn()
        {
            // A fresh folder with a Guid for its name keeps this run apart from other runs and
            // from files already in the temp folder.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // The files are written b before a and stay empty, because only their names are
            // checked. The expected order therefore comes from the file names, not from the order
            // in which they were written.
            File.WriteAllText(Path.Combine(folder, "b.mp4"), "");
            File.WriteAllText(Path.Combine(folder, "a.mp4"), "");
            var simulator = new Simulator();
            try
            {
                Environment.SetEnvironmentVariable(Simulator.PathSetting, folder);
                simulator.Initialize();
                Assert.True(simulator.IsInitialized);
                // Three calls on two files show the wrap-around: after b.mp4, the next call starts
                // again at a.mp4.
                Assert.Equal(new[] { "a.mp4", "b.mp4", "a.mp4" }, new[] { simulator.GetNextCameraSimulatorPath(), simulator.GetNextCameraSimulatorPath(), simulator.GetNextCameraSimulatorPath() }.Select(Path.GetFileName));

                // Calling Initialize again with the variable cleared shows that it resets the
                // simulator: it is no longer initialized and hands out null.
                Environment.SetEnvironmentVariable(Simulator.PathSetting, null);
                simulator.Initialize();
                Assert.False(simulator.IsInitialized);
                Assert.Null(simulator.GetNextCameraSimulatorPath());
            }
            finally
            {
                // Runs even when an assertion fails, so the temp folder and its files are removed.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ExportFolderIsCreatedOrNull()
        {
            var baseFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Two folder levels under a base that does not exist yet are created in one call. The
            // returned path points at a folder that exists.
            var created = HtmlExporter.TryCreateDirectory(baseFolder, Path.Combine("MELTALIX Inc", "GenetecDeepSearchPlugin"));
            Assert.True(Directory.Exists(created));
            Directory.Delete(baseFolder, true);

            // An empty base folder gives null.
            Assert.Null(HtmlExporter.TryCreateDirectory("", "MELTALIX Inc"));
            var file = Path.GetTempFileName();
            // A base path that is an existing file gives null instead of an exception, since
            // Assert.Null receives a value.
            Assert.Null(HtmlExporter.TryCreateDirectory(file, "MELTALIX Inc"));
            File.Delete(file);
        }
    }
}
