using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.Export
{
    /// <summary>
    /// Writes search results as an HTML page with their thumbnails.
    /// </summary>
    public static class HtmlExporter
    {
        /// <summary>
        /// Creates the folder under a base folder; null when it cannot be created.
        /// </summary>
        public static string TryCreateDirectory(string baseFolder, string relativeDirectory)
        {
            if (string.IsNullOrEmpty(baseFolder))
            {
                return null;
            }
            try
            {
                return Directory.CreateDirectory(Path.Combine(baseFolder, relativeDirectory)).FullName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the results into a new page in the folder and returns its path; null when it cannot be written.
        /// </summary>
        public static string ExportHtml(List<SearchResultModel> results, string directory)
        {
            var html = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>MELTALIX Deep Search results</title></head><body>\n");
            html.Append("<table border=\"1\">\n<tr><th>Camera</th><th>Object</th><th>Start time (UTC)</th><th>End time (UTC)</th><th>License plate</th><th>Thumbnail</th></tr>\n");
            foreach (var result in results)
            {
                var thumbnail = string.IsNullOrEmpty(result.FullContentThumbnail) ? string.Empty : $"<img src=\"data:image/jpeg;base64,{result.FullContentThumbnail}\" height=\"120\">";
                html.Append($"<tr><td>{WebUtility.HtmlEncode(result.CameraID)}</td><td>{WebUtility.HtmlEncode(result.ObjectType)}</td>" +
                            $"<td>{result.BeginTime:u}</td><td>{result.EndTime:u}</td><td>{WebUtility.HtmlEncode(result.LicensePlateNumber)}</td><td>{thumbnail}</td></tr>\n");
            }
            html.Append("</table>\n</body></html>\n");
            try
            {
                var path = Path.Combine(directory, $"DeepSearch_{DateTime.Now:yyyyMMdd_HHmmss}.html");
                File.WriteAllText(path, html.ToString());
                return path;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
