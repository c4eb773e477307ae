/*
 * Holds the file names of two native libraries as string constants.
 */
namespace EnhancerLibrary.DllLoader
{
    class DllFileName
    {
        public const string PLUGINAUX = "pluginaux_4.1.0.3.dll";
        public const string LIBVCAWRAPPER = "libvcawrapper.dll";
    }
}
