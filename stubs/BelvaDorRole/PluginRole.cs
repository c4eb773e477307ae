// Stand-in of the plug-in's role on the Security Center server, which commands the cameras and runs
// the searches: this project does not rebuild it. On the Genetec stand-in engine it answers the
// requests of the client and the custom report queries of the Deep Search tile, the Deep Search
// report and the Smart Search report from what the host gives it: the features of each camera and
// recorded results, filtered by the query's cameras, object type, time range and maximum.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Script.Serialization;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Queries;
using MELTALIX.DeepSearch.Common.Reports;
using MELTALIX.DeepSearch.Common.Request.DeepSearchProtocol;
using MELTALIX.DeepSearch.Common.TilePages;
using MELTALIX.Search.WPF.Genetec.Models;
using MELTALIX.Search.WPF.Models;

namespace BelvaDorRole
{
    public class PluginRole
    {
        private readonly Engine _sdk;
        private readonly ConcurrentDictionary<Guid, string> _features = new ConcurrentDictionary<Guid, string>();
        private readonly ConcurrentDictionary<Guid, bool> _customizedVCAAnalysis = new ConcurrentDictionary<Guid, bool>();
        private readonly List<SearchResultModel> _recordedResults = new List<SearchResultModel>();
        private List<AuthnData> _authnData = new List<AuthnData>();

        public PluginRole(Engine sdk, Guid roleGuid)
        {
            _sdk = sdk;
            var requests = sdk.RequestManager;
            requests.AddRequestHandler<AuthnDataRequest, AuthnDataResponse>(roleGuid, request => new AuthnDataResponse() { AuthnData = _authnData.ToList() });
            requests.AddRequestHandler<SaveAuthnDataRequest, bool>(roleGuid, request => { _authnData = request.AuthnData.ToList(); return true; });
            requests.AddRequestHandler<CheckVCAFeaturesRequest, CheckVCAFeaturesResponse>(roleGuid, CheckVCAFeatures);
            requests.AddRequestHandler<CancelVCAFeaturesRequest, bool>(roleGuid, request => true);
            requests.AddRequestHandler<UpdateCustomizedVCAAnalysisRequest, bool>(roleGuid, request => { _customizedVCAAnalysis[request.CameraGuid] = request.Active; return true; });
            sdk.ReportManager.AddCustomReportHandler(roleGuid, DeepSearchTileFields.TileGuid, DeepSearchTile);
            sdk.ReportManager.AddCustomReportHandler(roleGuid, DeepSearchReportFields.ReportGuid, DeepSearchReport);
            sdk.ReportManager.AddCustomReportHandler(roleGuid, SmartSearchReportFields.ReportGuid, SmartSearchReport);
        }

        /// <summary>
        /// The feature string that validating the camera gives, such as "ForensicSearch, FaceSearch".
        /// </summary>
        public void SetCameraFeatures(Guid camera, string features) => _features[camera] = features;

        /// <summary>
        /// A result the role found in the recorded metadata of a camera.
        /// </summary>
        public void AddRecordedResult(SearchResultModel result)
        {
            lock (_recordedResults)
            {
                _recordedResults.Add(result);
            }
        }

        private CheckVCAFeaturesResponse CheckVCAFeatures(CheckVCAFeaturesRequest request)
        {
            var camera = request.CameraData.CameraGuid;
            return new CheckVCAFeaturesResponse()
            {
                VCAFeature = new KeyValuePair<Guid, string>(camera, _features.TryGetValue(camera, out var features) ? features : "Invalid"),
                CustomizedVCAAnalysisStatus = new KeyValuePair<Guid, bool>(camera, _customizedVCAAnalysis.TryGetValue(camera, out var active) && active)
            };
        }

        /// <summary>
        /// The recorded results of the query's cameras inside its time range, in its order and up to its maximum.
        /// The deep search filter names its cameras in "Cameras", the smart search filter in "CameraGuid".
        /// Where the filter names an object type in "Object", only results of that type are kept.
        /// </summary>
        private List<SearchResultModel> Find(CustomQuery query)
        {
            var filter = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(query.FilterData ?? "{}");
            var cameras = filter.TryGetValue("Cameras", out var list) ? ((System.Collections.IEnumerable)list).Cast<object>().Select(camera => camera.ToString()).ToList()
                : filter.TryGetValue("CameraGuid", out var camera) ? new List<string> { camera.ToString() } : new List<string>();
            var objectType = filter.TryGetValue("Object", out var type) ? type as string : null;
            lock (_recordedResults)
            {
                var found = _recordedResults.Where(result => cameras.Contains(result.CameraID) && (objectType == null || result.ObjectType == objectType) && result.BeginTime >= query.StartTime && result.BeginTime <= query.EndTime);
                found = query.IsAscending ? found.OrderBy(result => result.BeginTime) : found.OrderByDescending(result => result.BeginTime);
                return found.Take(query.MaximumResultCount).ToList();
            }
        }

        private DataTable DeepSearchTile(CustomQuery query)
        {
            var table = Table(typeof(string), DeepSearchTileFields.CameraId, DeepSearchTileFields.ObjectId, DeepSearchTileFields.ObjectType, DeepSearchTileFields.ObjectTrace,
                DeepSearchTileFields.FullContentThumbnail, DeepSearchTileFields.KeyDetailThumbnail, DeepSearchTileFields.LicensePlateNumber);
            table.Columns.Add(DeepSearchTileFields.BeginTime, typeof(DateTime));
            table.Columns.Add(DeepSearchTileFields.EndTime, typeof(DateTime));
            table.Columns.Add(DeepSearchTileFields.SupportReid, typeof(bool));
            table.Columns.Add(DeepSearchTileFields.ReidBodyScore, typeof(double));
            foreach (var result in Find(query))
            {
                table.Rows.Add(result.CameraID, result.ObjectID, result.ObjectType, result.ObjectTrace, result.FullContentThumbnail, result.KeyDetailThumbnail,
                    result.LicensePlateNumber, result.BeginTime, result.EndTime, result.SupportReid, (object)result.ReidBodyScore ?? DBNull.Value);
            }
            return table;
        }

        private DataTable DeepSearchReport(CustomQuery query)
        {
            var table = Table(typeof(string), DeepSearchReportFields.VideoUnitGuid, DeepSearchReportFields.CameraName, DeepSearchReportFields.Attribute);
            table.Columns.Add(DeepSearchReportFields.VideoStartTime, typeof(DateTime));
            table.Columns.Add(DeepSearchReportFields.VideoEndTime, typeof(DateTime));
            table.Columns.Add(DeepSearchReportFields.Thumbnail, typeof(byte[]));
            foreach (var result in Find(query))
            {
                table.Rows.Add(result.CameraID, CameraName(result), $"<b>{result.ObjectType}</b> {result.LicensePlateNumber}",
                    result.BeginTime, result.EndTime, Thumbnail(result));
            }
            return table;
        }

        private DataTable SmartSearchReport(CustomQuery query)
        {
            var table = Table(typeof(string), SmartSearchReportFields.VideoUnitGuid, SmartSearchReportFields.CameraName);
            table.Columns.Add(SmartSearchReportFields.VideoStartTime, typeof(DateTime));
            table.Columns.Add(SmartSearchReportFields.VideoEndTime, typeof(DateTime));
            table.Columns.Add(SmartSearchReportFields.VideoEventTime, typeof(DateTime));
            table.Columns.Add(SmartSearchReportFields.Thumbnail, typeof(byte[]));
            foreach (var result in Find(query))
            {
                table.Rows.Add(result.CameraID, CameraName(result), result.BeginTime, result.EndTime, result.BeginTime, Thumbnail(result));
            }
            return table;
        }

        private static DataTable Table(Type type, params string[] columns)
        {
            var table = new DataTable();
            foreach (var column in columns)
            {
                table.Columns.Add(column, type);
            }
            return table;
        }

        private string CameraName(SearchResultModel result) => _sdk.GetEntity(new Guid(result.CameraID))?.Name;

        private static byte[] Thumbnail(SearchResultModel result) =>
            string.IsNullOrEmpty(result.FullContentThumbnail) ? null : Convert.FromBase64String(result.FullContentThumbnail);
    }
}
