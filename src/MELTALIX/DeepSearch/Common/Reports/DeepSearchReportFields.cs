using System;

namespace MELTALIX.DeepSearch.Common.Reports
{
    /// <summary>
    /// The Deep Search report and the columns of the rows the plug-in's role returns for it.
    /// </summary>
    public static class DeepSearchReportFields
    {
        public static readonly Guid ReportGuid = new Guid("{0B7F3C52-6E1D-4A8B-B2F4-91C3D5E7A610}");

        public const string VideoUnitGuid = "VideoUnitGuid";
        public const string CameraName = "MELTALIXCameraName";
        public const string VideoStartTime = "VideoStartTime";
        public const string VideoEndTime = "MELTALIXVideoEndTime";
        public const string Attribute = "MELTALIXAttribute";
        public const string Thumbnail = "MELTALIXThumbnail";
    }
}
