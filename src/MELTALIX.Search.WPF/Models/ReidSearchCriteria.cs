/*
 * What a re-search looks for again: the object of one result, with its thumbnails as base64 text.
 */
namespace MELTALIX.Search.WPF.Models
{
    public class ReidSearchCriteria
    {
        public string CameraID { get; set; }
        public string ObjectID { get; set; }
        public string FullContentThumbnail { get; set; }
        public string KeyDetailThumbnail { get; set; }
        public string KeyDetailText { get; set; }
    }
}
