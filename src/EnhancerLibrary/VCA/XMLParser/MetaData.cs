using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace EnhancerLibrary.VCA.XMLParser
{
    class MetaData : VCAContent
    {
        public MetaDataFrame frame;

        /// <summary>
        /// Returns null when "Frame" is absent or is not a dictionary. Only after that are "Tag"
        /// and "UtcTime" read through the indexer, so a message that has a frame but lacks either
        /// key throws KeyNotFoundException.
        /// </summary>
        public static MetaData Create(Dictionary<string, object> metadataContent)
        {
            MetaData metadata = null;
            object frameValue;
            if (metadataContent.TryGetValue("Frame", out frameValue))
            {
                Dictionary<string, object> dict = frameValue as Dictionary<string, object>;
                if (dict != null)
                {
                    MetaDataFrame frame = new MetaDataFrame()
                    {
                        utcTime = Utility.GetUTCDateTime("UtcTime", dict),
                        cellMotion = MetaDataCellMotion.Create(dict),
                        objects = MetaDataObject.Create(dict)
                    };

                    // The dynamic casts leave the constructor match to run time. A Tag or UtcTime
                    // value that is not a string makes the runtime binder throw rather than
                    // convert the value.
                    metadata = new MetaData((dynamic)metadataContent["Tag"], (dynamic)metadataContent["UtcTime"])
                    {
                        frame = frame
                    };
                }
            }

            return metadata;
        }

        public MetaData(string tag, string dateTime) : base(tag, dateTime)
        {

        }
    }

    /// <summary>
    /// Cell-motion part of a frame. activeCells keeps the source value as raw text, and layout
    /// keeps a width and height pair.
    /// </summary>
    class MetaDataCellMotion
    {
        public string activeCells;
        public System.Drawing.Size layout;

        public MetaDataCellMotion()
        {

        }

        /// <summary>
        /// Returns null unless "CellMotion" is a dictionary. Inside it each part is optional:
        /// without "ActiveCells", activeCells stays null, and without a "Layout" dictionary, layout
        /// stays the empty Size of 0 by 0.
        /// </summary>
        public static MetaDataCellMotion Create(Dictionary<string, object> frameDict)
        {
            MetaDataCellMotion cellMotion = null;
            object cellMotionValue;
            if (frameDict.TryGetValue("CellMotion", out cellMotionValue))
            {
                Dictionary<string, object> dict = cellMotionValue as Dictionary<string, object>;
                if (dict != null)
                {
                    cellMotion = new MetaDataCellMotion();

                    object activeCellsValue;
                    if (dict.TryGetValue("ActiveCells", out activeCellsValue))
                    {
                        cellMotion.activeCells = activeCellsValue.ToString();
                    }

                    object layoutValue;
                    if (dict.TryGetValue("Layout", out layoutValue))
                    {
                        Dictionary<string, object> layoutDict = layoutValue as Dictionary<string, object>;
                        if (layoutDict != null)
                        {
                            System.Drawing.Size layout = new System.Drawing.Size()
                            {
                                Height = Utility.GetInteger("Height", layoutDict),
                                Width = Utility.GetInteger("Width", layoutDict)
                            };
                            cellMotion.layout = layout;
                        }
                    }
                }
            }

            return cellMotion;
        }
    }

    class MetaDataObjectRuleAttribute
    {
        public int objDuration;
        public string ruleName;

        public MetaDataObjectRuleAttribute()
        {

        }

        /// <summary>
        /// Returns null when "RuleAttribute" is missing or is not a list. When the list exists but
        /// holds no dictionaries, the result is an empty list. Elements that are not dictionaries
        /// are skipped, so the result can be shorter than the source list.
        /// </summary>
        public static List<MetaDataObjectRuleAttribute> Create(Dictionary<string, object> objectsDict)
        {
            List<MetaDataObjectRuleAttribute> ruleList = null;
            object ruleValue;
            if (objectsDict.TryGetValue("RuleAttribute", out ruleValue))
            {
                var ruleValues = ruleValue as System.Collections.IList;
                if (ruleValues != null)
                {
                    ruleList = new List<MetaDataObjectRuleAttribute>();
                    foreach (var value in ruleValues)
                    {
                        Dictionary<string, object> dict = value as Dictionary<string, object>;
                        if (dict != null)
                        {
                            MetaDataObjectRuleAttribute rule = new MetaDataObjectRuleAttribute()
                            {
                                objDuration = Utility.GetInteger("ObjDuration", dict),
                                ruleName = Utility.GetString("RuleName", dict)
                            };

                            ruleList.Add(rule);
                        }
                    }
                }
            }

            return ruleList;
        }
    }

    class MetaDataObjectFace
    {
        public float quality;
        public Rect rectangle;

        public MetaDataObjectFace()
        {

        }
        /// <summary>
        /// A face is built only when both a usable "Rectangle" and a parsable "Quality" are
        /// present. If either helper returns null, the whole face is null, so callers never get a
        /// face with a default rectangle or a zero quality.
        /// </summary>
        public static MetaDataObjectFace Create(Dictionary<string, object> objectsDict)
        {
            MetaDataObjectFace face = null;
            object faceValue;
            if (objectsDict.TryGetValue("Face", out faceValue))
            {
                Dictionary<string, object> dict = faceValue as Dictionary<string, object>;
                if (dict != null)
                {
                    Rect? rect = GetRect(dict);
                    float? quality = GetQuality(dict);
                    if (rect.HasValue && quality.HasValue)
                    {
                        face = new MetaDataObjectFace()
                        {
                            rectangle = rect.Value,
                            quality = quality.Value
                        };
                    }
                }
            }
            return face;
        }

        /// <summary>
        /// Parses the value's text with float.TryParse under the current culture. Text that does
        /// not parse gives null rather than an exception.
        /// </summary>
        public static float? GetQuality(Dictionary<string, object> objectsDict)
        {
            float? value = null;
            object objValue;
            if (objectsDict.TryGetValue("Quality", out objValue))
            {
                float fValue;
                if (float.TryParse(objValue.ToString(), out fValue))
                {
                    value = fValue;
                }
            }

            return value;

        }
        public static Rect? GetRect(Dictionary<string, object> objectsDict)
        {
            Rect? rect = null;
            object rectValue;
            if (objectsDict.TryGetValue("Rectangle", out rectValue))
            {
                Dictionary<string, object> dict = rectValue as Dictionary<string, object>;
                object xValue, yValue, hValue, wValue;
                if (dict != null &&
                    dict.TryGetValue("x", out xValue) &&
                    dict.TryGetValue("y", out yValue) &&
                    dict.TryGetValue("h", out hValue) &&
                    dict.TryGetValue("w", out wValue))
                {
                    rect = new Rect(Convert.ToDouble(xValue), Convert.ToDouble(yValue), Convert.ToDouble(wValue), Convert.ToDouble(hValue));
                }
            }

            return rect;
        }
    }

    /// <summary>
    /// One detected object in a frame, filled only by Create below. Reference-typed members such as
    /// face, ruleAttributes and behaviourTypes can be null when the source lacks them.
    /// </summary>
    class MetaDataObject
    {
        public List<MetaDataBehaviourType> behaviourTypes;
        public Point3D centroid;
        public int height;
        public int id;
        public MetaDataObjectFace face;
        public int motionRate;
        public Point3D origin;
        public DateTime originUtcTime;
        public MetadataObjectType type;
        public List<Point> pos2Ds;
        public int? speedLevel;

        public List<MetaDataObjectRuleAttribute> ruleAttributes;

        /// <summary>
        /// Returns null when "Behaviour" is absent or is not a list. Every entry goes through
        /// GetBehavior without filtering, so unknown strings become Invalid and the result keeps
        /// the source length. For example, ["Missing", "Foo"] gives [Missing, Invalid].
        /// </summary>
        public static List<MetaDataBehaviourType> GetBehaviourTypes(Dictionary<string, object> objectsDict)
        {
            List<MetaDataBehaviourType> behaviorTypes = null;
            object behaviorValue;
            if (objectsDict.TryGetValue("Behaviour", out behaviorValue))
            {
                var array = behaviorValue as System.Collections.IList;
                if (array != null)
                {
                    behaviorTypes = new List<MetaDataBehaviourType>();
                    foreach (var item in array)
                    {
                        behaviorTypes.Add(GetBehavior(item.ToString()));
                    }
                }
            }
            return behaviorTypes;
        }

        public static MetaDataBehaviourType GetBehavior(string behavior)
        {
            switch (behavior)
            {
                case "Unknown":
                    return MetaDataBehaviourType.Unknown;
                case "Missing":
                    return MetaDataBehaviourType.Missing;
                case "Unattended":
                    return MetaDataBehaviourType.Unattended;
                default:
                    return MetaDataBehaviourType.Invalid;
            }
        }

        /// <summary>
        /// A missing key or a value that is not a dictionary gives the point (0, 0, 0), and any
        /// missing axis stays 0. Each axis goes through int.Parse, so fractional text such as "1.5"
        /// throws FormatException instead of being kept as a double.
        /// </summary>
        public static Point3D GetPoint3D(string key, Dictionary<string, object> objectsDict)
        {
            Point3D point3D = new Point3D();
            object objValue;
            if (objectsDict.TryGetValue(key, out objValue))
            {
                Dictionary<string, object> objValueDict = objValue as Dictionary<string, object>;
                if (objValueDict != null)
                {
                    object xValue;
                    if (objValueDict.TryGetValue("x", out xValue))
                    {
                        point3D.X = int.Parse(xValue.ToString());
                    }

                    object yValue;
                    if (objValueDict.TryGetValue("y", out yValue))
                    {
                        point3D.Y = int.Parse(yValue.ToString());
                    }

                    object zValue;
                    if (objValueDict.TryGetValue("z", out zValue))
                    {
                        point3D.Z = int.Parse(zValue.ToString());
                    }
                }
            }

            return point3D;
        }

        public static MetadataObjectType GetObjectType(string type)
        {
            // Only exact, case-sensitive spellings match. Anything else, including a null string,
            // falls to Invalid.
            switch (type)
            {
                case "Human":
                    return MetadataObjectType.Human;
                case "Face":
                    return MetadataObjectType.Face;
                case "Vehicle":
                    return MetadataObjectType.Vehicle;
                default:
                    return MetadataObjectType.Invalid;
            }
        }

        /// <summary>
        /// Unlike the other factories, this one does not return null: a missing or malformed
        /// "Objects" entry gives an empty list, and elements that are not dictionaries are skipped.
        /// Each object's fields are read independently from its own dictionary, so one absent field
        /// does not stop the others.
        /// </summary>
        public static List<MetaDataObject> Create(Dictionary<string, object> frameDict)
        {
            List<MetaDataObject> objectList = new List<MetaDataObject>();

            object objectsValue;
            if (frameDict.TryGetValue("Objects", out objectsValue))
            {
                var objectsValueArray = objectsValue as System.Collections.IList;

                if (objectsValueArray != null)
                {
                    foreach (var element in objectsValueArray)
                    {
                        Dictionary<string, object> objValue = element as Dictionary<string, object>;
                        if (objValue != null)
                        {
                            MetaDataObject obj = new MetaDataObject()
                            {
                                centroid = MetaDataObject.GetPoint3D("Centroid", objValue),
                                height = Utility.GetInteger("Height", objValue),
                                id = Utility.GetInteger("Id", objValue),
                                behaviourTypes = MetaDataObject.GetBehaviourTypes(objValue),
                                motionRate = Utility.GetInteger("MotionRate", objValue),
                                origin = MetaDataObject.GetPoint3D("Origin", objValue),
                                originUtcTime = Utility.GetUTCDateTime("OriginUtcTime", objValue),
                                pos2Ds = Utility.GetField("Pos2D", objValue),
                                speedLevel = Utility.GetNullableInteger("SpeedLevel", objValue),
                                face = MetaDataObjectFace.Create(objValue),
                                ruleAttributes = MetaDataObjectRuleAttribute.Create(objValue),
                                type = MetaDataObject.GetObjectType(Utility.GetString("Type", objValue))
                            };
                            objectList.Add(obj);
                        }
                    }
                }
            }

            return objectList;
        }
    }

    /// <summary>
    /// Result of one "Frame" entry. cellMotion may be null, while objects comes from
    /// MetaDataObject.Create and so is a list, possibly empty.
    /// </summary>
    class MetaDataFrame
    {
        public MetaDataCellMotion cellMotion;
        public List<MetaDataObject> objects;
        public DateTime utcTime;
    }
}
