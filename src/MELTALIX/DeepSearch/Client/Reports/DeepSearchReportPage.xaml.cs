/*
 * Declares the deep-search report page: the columns its result grid shows, no chart support, the
 * standard time-range filter, and a DeepSearchReportFilter as its custom filter. The page
 * attribute links it to DeepSearchReportPageDescriptor, which supplies its name, icons and report
 * type.
 */
using System;
using System.Collections.Generic;
using Genetec.Sdk;
using Genetec.Sdk.Workspace.Pages;

namespace MELTALIX.DeepSearch.Client.Reports
{
    [PageAttribute(typeof(DeepSearchReportPageDescriptor))]
    public class DeepSearchReportPage : ReportPage
    {
        #region Properties

        public override bool SupportsCharts
        {
            get { return false; }
        }

        /// <summary>
        /// A new list is built on every read, so each caller gets its own instance; Name identifies
        /// each column, while DisplayName is only the header text.
        /// </summary>
        public override List<ReportField> Fields
        {
            get
            {
                return new List<ReportField>
                    {
                        new ReportField
                        {
                            // This column stays hidden and carries the video unit GUID with each
                            // row without showing it in the grid.
                            Name = "VideoUnitGuid",
                            DisplayName = "VideoUnitGuid",
                            Type = ReportFieldType.String,
                            IsSource = true,
                            IsVisible = false
                        },
                        new ReportField
                        {
                            Name = "MELTALIXCameraName",
                            DisplayName = "Camera",
                            Type = ReportFieldType.String,
                            InitialWidth = 200
                        },
                        new ReportField
                        {
                            Name = "VideoStartTime",
                            DisplayName = "Start time",
                            Type = ReportFieldType.DateTime,
                            IsSource = true,
                            InitialWidth = 160
                        },
                        new ReportField
                        {
                            Name = "MELTALIXVideoEndTime",
                            DisplayName = "End time",
                            Type = ReportFieldType.DateTime,
                            InitialWidth = 160
                        },
                        new ReportField
                        {
                            Name = "MELTALIXAttribute",
                            DisplayName = "Attribute",
                            Type = ReportFieldType.HTML,
                            InitialWidth = 160
                        },
                        new ReportField
                        {
                            Name = "MELTALIXThumbnail",
                            DisplayName = "Thumbnail",
                            Type = ReportFieldType.Bitmap,
                            ImageMaxWidth = 120,
                            ImageMaxHeight = 120,
                            InitialWidth = 120
                        }
                    };
            }
        }

        /// <summary>
        /// Returns a new filter control on each read; each instance attaches its own SDK handlers
        /// once it has loaded and removes them in Dispose.
        /// </summary>
        protected override ReportFilter CustomFilter
        {
            get { return new DeepSearchReportFilter(); }
        }

        /// <summary>
        /// Keeps the host's time-range filter next to the custom camera filter.
        /// </summary>
        protected override bool DisplayTimeRangeFilter
        {
            get { return true; }
        }

        #endregion
        #region Main routines
        public DeepSearchReportPage()
        {
        }
        #endregion
    }
}
