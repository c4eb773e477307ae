using System;

namespace MELTALIX.DeepSearch.Common.TilePages
{
    /// <summary>
    /// The Deep Search tile's report and the columns of the rows the plug-in's role returns for it.
    /// </summary>
    public static class DeepSearchTileFields
    {
        public static readonly Guid TileGuid = new Guid("{A4E8D2C6-73B1-4C5F-8E09-6D1B3F2A7C48}");

        public const string CameraId = "CameraId";
        public const string ObjectId = "ObjectId";
        public const string ObjectType = "ObjectType";
        public const string BeginTime = "BeginTime";
        public const string EndTime = "EndTime";
        public const string ObjectTrace = "ObjectTrace";
        public const string SupportReid = "SupportReid";
        public const string FullContentThumbnail = "FullContentThumbnail";
        public const string KeyDetailThumbnail = "KeyDetailThumbnail";
        public const string ReidBodyScore = "ReidBodyScore";
        public const string LicensePlateNumber = "LicensePlateNumber";
    }
}
