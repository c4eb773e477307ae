using System;

namespace MELTALIX.Search.CameraDriver
{
    /// <summary>
    /// The VCA features of a camera, as the plug-in's role reports them in a feature string.
    /// </summary>
    public static class VCAPackage
    {
        [Flags]
        public enum Features
        {
            None = 0,
            ForensicSearch = 1,
            SceneSearch = 2,
            FaceSearch = 4,
            FisheyeFreeRainbow = 8
        }

        /// <summary>
        /// Reads a feature string such as "ForensicSearch, FaceSearch"; an empty, unknown or "Invalid" string gives no feature.
        /// </summary>
        public static Features StringToFeatures(string featureString)
        {
            Features features;
            return Enum.TryParse(featureString, out features) ? features : Features.None;
        }
    }
}
