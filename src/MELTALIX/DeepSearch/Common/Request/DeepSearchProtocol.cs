using System;
using System.Collections.Generic;
using MELTALIX.Search.WPF.Genetec.Models;

// The requests the client sends to the plug-in's role, and their responses.
namespace MELTALIX.DeepSearch.Common.Request.DeepSearchProtocol
{
    public class CameraData
    {
        public Guid CameraGuid { get; set; }
        public bool UseHttps { get; set; }
        public int HttpsPort { get; set; }
        public string CameraSimulatorPath { get; set; }
    }

    /// <summary>
    /// Asks the role which VCA features a camera has; answered with a CheckVCAFeaturesResponse.
    /// </summary>
    public class CheckVCAFeaturesRequest
    {
        public CameraData CameraData { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public class CheckVCAFeaturesResponse
    {
        public KeyValuePair<Guid, string> VCAFeature { get; set; }
        public KeyValuePair<Guid, bool> CustomizedVCAAnalysisStatus { get; set; }
    }

    /// <summary>
    /// Stops the checks of VCA features that are running; answered with a bool.
    /// </summary>
    public class CancelVCAFeaturesRequest
    {
        public DateTime TimeStamp { get; set; }
    }

    /// <summary>
    /// Turns the customized VCA analysis of a camera on or off; answered with a bool.
    /// </summary>
    public class UpdateCustomizedVCAAnalysisRequest
    {
        public Guid CameraGuid { get; set; }
        public bool Active { get; set; }
    }

    /// <summary>
    /// Asks the role for the credentials it uses; answered with an AuthnDataResponse.
    /// </summary>
    public class AuthnDataRequest
    {
        public DateTime TimeStamp { get; set; }
    }

    public class AuthnDataResponse
    {
        public List<AuthnData> AuthnData { get; set; }
    }

    /// <summary>
    /// Gives the role the credentials to use; answered with a bool.
    /// </summary>
    public class SaveAuthnDataRequest
    {
        public List<AuthnData> AuthnData { get; set; }
    }
}
