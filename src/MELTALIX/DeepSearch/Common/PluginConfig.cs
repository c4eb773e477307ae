using System.Collections.Generic;

namespace MELTALIX.DeepSearch.Common
{
    /// <summary>
    /// The configuration of the plug-in's role, kept in its SpecificConfiguration.
    /// </summary>
    public class PluginConfig
    {
        public List<DeepSearchCameraInfo> DeepSearchCameras { get; set; }

        public bool IsTestMode { get; set; }

        public static PluginConfig GetDefaultConfig()
        {
            return new PluginConfig() { DeepSearchCameras = new List<DeepSearchCameraInfo>() };
        }
    }

    /// <summary>
    /// A camera that the deep search uses, with its validated features.
    /// </summary>
    public class DeepSearchCameraInfo
    {
        public string CameraGuid { get; set; }
        public string Features { get; set; }
        public bool IsObjMetaRecordingActive { get; set; }
        public bool IsCustomizedVCAAnalysisSwitchChecked { get; set; }
        public bool UseHttps { get; set; }
        public int HttpsPort { get; set; }
        public string CameraSimulatorPath { get; set; }
    }
}
