/*
 * Runs a deep search synchronously through the Genetec SDK. The JSON filter is parsed, the camera
 * features from QueryManagerBase are added under CameraFeatures, and the filter is sent as a
 * custom report query addressed to the tile's report and the plug-in role. Each returned DataRow
 * becomes a SearchResultModel that is handed to AddQueryResultAction with the query's GUID.
 * Setting CurrentQueryGuid at the start tells the host the new GUID before any result arrives. A
 * CancelQuery, or a newer StartQuery, changes that GUID, which stops the row loop and suppresses
 * QueryEndedAction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Script.Serialization;
using Genetec.Sdk;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Workspace;
using MELTALIX.DeepSearch.Common.TilePages;
using MELTALIX.Search.ClientQuery;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.DeepSearch.Client.ClientQuery
{
    /// <summary>
    /// Runs the deep search as a custom report query of the tile, answered by the plug-in's role.
    /// </summary>
    public class GenetecQueryManager : QueryManagerBase
    {
        private readonly Workspace _workspace;
        private readonly Guid _tileGuid;

        public GenetecQueryManager(Workspace workspace, Guid tileGuid)
        {
            _workspace = workspace;
            _tileGuid = tileGuid;
        }

        /// <summary>
        /// Runs the query on the calling thread. The filter goes to the role with the cameras' features added.
        /// </summary>
        public override void StartQuery(string filterData, DateTime startDateTime, DateTime endDateTime, int maximumResult)
        {
            // Assigning the protected property fires OnCurrentQueryGuidChanged, so the host knows
            // the GUID before any result is delivered.
            var queryGuid = Guid.NewGuid();
            CurrentQueryGuid = queryGuid;

            var serializer = new JavaScriptSerializer();
            // A null filter is read as an empty JSON object. Text that is not a JSON object throws
            // here, outside the try, so the exception reaches the caller and QueryEndedAction is
            // not called.
            var filter = serializer.Deserialize<Dictionary<string, object>>(filterData ?? "{}");
            // Replaces any CameraFeatures entry already present in the filter.
            filter["CameraFeatures"] = CameraFeatures;

            var query = (CustomQuery)_workspace.Sdk.ReportManager.CreateReportQuery(ReportType.Custom);
            query.CustomReportId = _tileGuid;
            query.Role = PluginGuid;
            query.FilterData = serializer.Serialize(filter);
            // ToUniversalTime treats a DateTime of Unspecified kind as local time.
            query.StartTime = startDateTime.ToUniversalTime();
            query.EndTime = endDateTime.ToUniversalTime();
            query.MaximumResultCount = maximumResult;
            query.IsAscending = IsAscending;
            // Any exception inside, whether from the query, the row mapping or the result
            // callback, stops delivery silently; the check below still decides whether the query
            // ends.
            try
            {
                // BeginQuery followed at once by EndQuery blocks the calling thread until the role
                // answers with all the rows.
                foreach (DataRow row in query.EndQuery(query.BeginQuery(null, null)).Data.Rows)
                {
                    // Checked for each row, so a cancel from another thread stops delivery partway
                    // through. The method then returns without calling QueryEndedAction.
                    if (CurrentQueryGuid != queryGuid)
                    {
                        return;
                    }
                    AddQueryResultAction?.Invoke(queryGuid, ToSearchResult(row));
                }
            }
            catch (Exception)
            {
                // A query that the role does not answer ends with the results it has.
            }
            // Only the query that is still current reports its end. A cancelled or replaced query
            // stays silent.
            if (CurrentQueryGuid == queryGuid)
            {
                QueryEndedAction?.Invoke();
            }
        }

        /// <summary>
        /// Field&lt;T&gt; throws on a missing column or a wrong type. For DBNull, the string and
        /// double? columns give null, but the DateTime and bool columns throw, which ends the query
        /// with only the results delivered so far.
        /// </summary>
        private static SearchResultModel ToSearchResult(DataRow row)
        {
            return new SearchResultModel()
            {
                CameraID = row.Field<string>(DeepSearchTileFields.CameraId),
                ObjectID = row.Field<string>(DeepSearchTileFields.ObjectId),
                ObjectType = row.Field<string>(DeepSearchTileFields.ObjectType),
                BeginTime = row.Field<DateTime>(DeepSearchTileFields.BeginTime),
                EndTime = row.Field<DateTime>(DeepSearchTileFields.EndTime),
                ObjectTrace = row.Field<string>(DeepSearchTileFields.ObjectTrace),
                SupportReid = row.Field<bool>(DeepSearchTileFields.SupportReid),
                FullContentThumbnail = row.Field<string>(DeepSearchTileFields.FullContentThumbnail),
                KeyDetailThumbnail = row.Field<string>(DeepSearchTileFields.KeyDetailThumbnail),
                ReidBodyScore = row.Field<double?>(DeepSearchTileFields.ReidBodyScore),
                LicensePlateNumber = row.Field<string>(DeepSearchTileFields.LicensePlateNumber)
            };
        }
    }
}
