/*
 * One object that a search found on a camera. BeginTime and EndTime are kept in UTC.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace MELTALIX.Search.WPF.Models
{
    public class SearchResultModel
    {
        private DateTime _beginTime;
        private DateTime _endTime;

        public string CameraID { get; set; }
        public string ObjectID { get; set; }
        public string ObjectType { get; set; }
        /// <summary>
        /// The object's path as WKT.
        /// </summary>
        public string ObjectTrace { get; set; }
        public bool SupportReid { get; set; }
        public string FullContentThumbnail { get; set; }
        public string KeyDetailThumbnail { get; set; }
        /// <summary>
        /// Nullable, so a result without a score is told apart from a score of 0.
        /// </summary>
        public double? ReidBodyScore { get; set; }
        public string LicensePlateNumber { get; set; }
        public BitmapSource CameraThumbnail { get; set; }

        public DateTime BeginTime
        {
            get { return _beginTime; }
            // Every assignment goes through ToUtc. For example, a Local 10:00 at UTC+2 is stored
            // as 08:00 UTC.
            set { _beginTime = ToUtc(value); }
        }

        public DateTime EndTime
        {
            get { return _endTime; }
            set { _endTime = ToUtc(value); }
        }

        /// <summary>
        /// The title and value pairs that the result's summary shows.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetSearchResultInformation()
        {
            // The iterator is lazy, so values are read at enumeration time. The order is fixed:
            // Object, Start time, End time, then License plate only when it is non-empty. Times
            // are converted back to local time and formatted with "G" in the current culture.
            yield return new KeyValuePair<string, string>("Object", ObjectType);
            yield return new KeyValuePair<string, string>("Start time", BeginTime.ToLocalTime().ToString("G"));
            yield return new KeyValuePair<string, string>("End time", EndTime.ToLocalTime().ToString("G"));
            if (!string.IsNullOrEmpty(LicensePlateNumber))
            {
                yield return new KeyValuePair<string, string>("License plate", LicensePlateNumber);
            }
        }

        private static DateTime ToUtc(DateTime time)
        {
            // Only Local times are shifted. Utc and Unspecified times keep their clock value and
            // are relabeled as UTC, so an Unspecified 10:00 stays 10:00 UTC.
            return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        }
    }
}
