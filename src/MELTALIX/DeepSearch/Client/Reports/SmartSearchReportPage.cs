/*
 * Registers the smart search report page through its descriptor. It defines the result columns
 * (camera, start, end and event times, and a thumbnail), uses SmartSearchReportFilter as its
 * custom filter and shows the standard time range filter. Charts are turned off. Fields and
 * CustomFilter are expression-bodied, so each read builds a new list or a new filter instance.
 */
using Genetec.Sdk;
using Genetec.Sdk.Workspace.Pages;
using System.Collections.Generic;

namespace MELTALIX.DeepSearch.Client.Reports
{
    /// <summary>
    /// The report page control for MELTALIX Smart Search Filter.
    /// </summary>
    [Page(typeof(SmartSearchReportPageDescriptor))]
    public class SmartSearchReportPage : ReportPage
    {
        /// <see cref="ReportPage"/>
        public override bool SupportsCharts => false;
        /// <see cref="ReportPage"/>
        public override List<ReportField> Fields => new List<ReportField>
        {
            new ReportField
            {
                // A hidden string column. It and VideoStartTime are the only fields marked
                // IsSource.
                Name = "VideoUnitGuid", DisplayName = "VideoUnitGuid", Type = ReportFieldType.String, IsSource = true, IsVisible = false
            },
            new ReportField
            {
                Name = "MELTALIXCameraName", DisplayName = "Camera", Type = ReportFieldType.String, InitialWidth = 200
            },
            new ReportField
            {
                Name = "VideoStartTime", DisplayName = "Start time", Type = ReportFieldType.DateTimeIsoUtc, IsSource = true, InitialWidth = 160
            },
            new ReportField
            {
                Name = "MELTALIXVideoEndTime", DisplayName = "End time", Type = ReportFieldType.DateTimeIsoUtc, InitialWidth = 160
            },
            new ReportField
            {
                Name = "MELTALIXVideoEventTime", DisplayName = "Event time", Type = ReportFieldType.DateTimeIsoUtc, InitialWidth = 160
            },
            new ReportField
            {
                Name = "MELTALIXThumbnail", DisplayName = "Thumbnail", Type = ReportFieldType.Image, ImageMaxWidth = 120, ImageMaxHeight = 120, InitialWidth = 120
            }
        };
        /// <see cref="ReportPage"/>
        protected override ReportFilter CustomFilter => new SmartSearchReportFilter();
        /// <see cref="ReportPage"/>
        protected override bool DisplayTimeRangeFilter => true;
    }
}
