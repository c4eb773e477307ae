/*
 * Shared base for parsed content. The constructor maps the tag string to a ContentType, where only
 * exact "Event", "MetaData", "Project" or "Rule" match and anything else becomes Invalid. It also
 * converts the time text into UtcTime.
 */
using System;
using System.Windows;

namespace EnhancerLibrary.VCA.XMLParser
{
    abstract class VCAContent
    {
        public ContentType Type;
        public DateTime UtcTime;

        public VCAContent(string type, string dateTime)
        {
            Type = GetType(type);
            UtcTime = Utility.GetUTCDateTime(dateTime);
        }

        public static ContentType GetType(string type)
        {
            switch (type)
            {
                case "Event":
                    return ContentType.Event;
                case "MetaData":
                    return ContentType.MetaData;
                case "Project":
                    return ContentType.Project;
                case "Rule":
                    return ContentType.Rule;
                default:
                    return ContentType.Invalid;
            }
        }
    }
}
