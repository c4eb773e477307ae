/*
 * Extracts VCA data from an XML document. It takes the inner text of the first MetaData element
 * and the UtcTime attribute of the first tt:Frame element. The text is base64-decoded into UTF-8
 * JSON, and ParseJson picks a VCAData subclass from the JSON's "Tag" and lets it append
 * dictionaries to Events. Any exception in the constructor is caught, leaving Events as far as it
 * had been filled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Xml;
using System.Xml.Serialization;

namespace EnhancerLibrary.VCA.XMLParser
{
    internal class VCAXmlReader
    {
        private static string XML_VCA_DATA_TAG = "MetaData";
        /// <summary>
        /// GetElementsByTagName matches qualified names, so the prefix must be exactly "tt".
        /// </summary>
        private static string XML_TT_FRAME = "tt:Frame";

        public List<Dictionary<string, object>> Events = new List<Dictionary<string, object>>();

        public bool IsValid()
        {
            return (Events.Count > 0);
        }

        public bool ParseJson(string json, string dateTime)
        {
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // For a JSON object, JavaScriptSerializer yields a Dictionary<string, object>, which
            // is what makes the TryGetValue call below work.
            dynamic obj = serializer.Deserialize<dynamic>(json);
            object objectValue;
            if (((dynamic)obj).TryGetValue("Tag", out objectValue))
            {
                VCAData vca;
                switch (objectValue.ToString())
                {
                    case "Event":
                        vca = new VCAEvent(dateTime);
                        break;
                    case "MetaData":
                        vca = new VCAMetaData(dateTime);
                        break;
                    case "Project":
                        vca = new VCAProject(dateTime);
                        break;
                    case "Rule":
                        vca = new VCARule(dateTime);
                        break;
                    default:
                        return false;
                }
                // Events is passed by ref so the subclass can append to it; the result is true or
                // false as Parse returns it.
                return vca.Parse(obj, ref Events);
            }
            return false;
        }

        public VCAXmlReader(string xml)
        {
            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                xmlDocument.LoadXml(xml);
                XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName(XML_VCA_DATA_TAG);

                // Each early return below leaves Events empty: no MetaData element, empty text, no
                // tt:Frame element, or no UtcTime.
                if (xmlNodeList.Count == 0)
                    return;

                string vcaData = xmlNodeList[0].InnerText;
                if (string.IsNullOrEmpty(vcaData))
                    return;

                xmlNodeList = xmlDocument.GetElementsByTagName(XML_TT_FRAME);

                if (xmlNodeList.Count == 0)
                    return;

                string utcTime = string.Empty;
                if (xmlNodeList[0].Attributes?["UtcTime"] != null)
                {
                    utcTime = xmlNodeList[0].Attributes["UtcTime"].Value;
                }

                if (string.IsNullOrEmpty(utcTime))
                    return;

                // Text that is not valid base64 throws here; malformed XML throws at LoadXml, and
                // both are caught below.
                byte[] base64Encoded = Convert.FromBase64String(vcaData);
                string json = System.Text.Encoding.UTF8.GetString(base64Encoded);
                // ParseJson's result is ignored; success shows only through Events.
                ParseJson(json, utcTime);
            }
            catch (Exception)
            {

            }
        }
    }
}
