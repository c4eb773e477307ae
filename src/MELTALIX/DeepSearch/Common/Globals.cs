using System;

namespace MELTALIX.DeepSearch.Common
{
    public static class Globals
    {
        /// <summary>
        /// The SubType of the plug-in's role.
        /// </summary>
        public static readonly Guid PluginIdentifier = new Guid("{3F2B6C1E-8D4A-4F7B-9C2E-5A1D7E6B4C90}");
    }
}
