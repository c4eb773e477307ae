using System;

namespace MELTALIX.DeepSearch.Common.Reports
{
    /// <summary>
    /// The Smart Search report and the columns of the rows the plug-in's role returns for it.
    /// </summary>
    public static class SmartSearchReportFields
    {
        public static readonly Guid ReportGuid = new Guid("{5C9A1E37-2B8D-4F60-A7C3-E4D2B1F09853}");

        public const string VideoUnitGuid = "VideoUnitGuid";
        public const string CameraName = "MELTALIXCameraName";
        public const string VideoStartTime = "VideoStartTime";
        public const string VideoEndTime = "MELTALIXVideoEndTime";
        public const string VideoEventTime = "MELTALIXVideoEventTime";
        public const string Thumbnail = "MELTALIXThumbnail";
    }
}
