using System;
using System.Collections.Generic;
using System.Linq;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using MELTALIX.DeepSearch.Common.Request.DeepSearchProtocol;
using MELTALIX.Search.WPF.Genetec.Models;

namespace MELTALIX.DeepSearch.Common.Utilities
{
    public static class ConfigUtility
    {
        /// <summary>
        /// Hands the credentials to the plug-in's role, which keeps them.
        /// </summary>
        public static void SaveAuthnDataToPluginRole(Engine sdk, Guid pluginGuid, List<AuthnData> authnData)
        {
            sdk.RequestManager.SendRequest<SaveAuthnDataRequest, bool>(pluginGuid, new SaveAuthnDataRequest() { AuthnData = authnData }, TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// The cameras that the plug-in's role records itself; its simulation cameras only when asked.
        /// </summary>
        public static IEnumerable<Guid> FindCameraEntitiesInRecordingServer(Engine sdk, bool includeSimulationCameras)
        {
            return sdk.GetEntities(EntityType.Camera).Cast<Camera>()
                .Where(camera => IsPluginRole(sdk, camera.Owner) && (includeSimulationCameras || !IsSimulationCamera(sdk, camera.Guid)))
                .Select(camera => camera.Guid);
        }

        /// <summary>
        /// A simulation camera is recorded by the plug-in's role and has no video stream of its own:
        /// the camera simulator feeds it.
        /// </summary>
        public static bool IsSimulationCamera(Engine sdk, Guid cameraGuid)
        {
            return sdk.GetEntity(cameraGuid) is Camera camera && IsPluginRole(sdk, camera.Owner) && camera.StreamUsages.Count == 0;
        }

        private static bool IsPluginRole(Engine sdk, Guid roleGuid)
        {
            return (sdk.GetEntity(roleGuid) as Role)?.SubType == Globals.PluginIdentifier;
        }
    }
}
