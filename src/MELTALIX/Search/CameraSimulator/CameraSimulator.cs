using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MELTALIX.Search.CameraSimulator
{
    /// <summary>
    /// The recorded sources that stand in for cameras in test mode: the files of the folder that the
    /// MELTALIX_CAMERA_SIMULATOR_PATH setting names, handed out in turn.
    /// </summary>
    public class CameraSimulator
    {
        public const string PathSetting = "MELTALIX_CAMERA_SIMULATOR_PATH";

        private List<string> _sources = new List<string>();
        private int _next;

        public bool IsInitialized => _sources.Count > 0;

        public void Initialize()
        {
            var folder = Environment.GetEnvironmentVariable(PathSetting);
            _sources = Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(path => path, StringComparer.Ordinal).ToList() : new List<string>();
            _next = 0;
        }

        /// <summary>
        /// The next source, starting again after the last; null when there is none.
        /// </summary>
        public string GetNextCameraSimulatorPath()
        {
            if (!IsInitialized)
            {
                return null;
            }
            return _sources[_next++ % _sources.Count];
        }
    }
}
