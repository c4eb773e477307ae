/*
 * Builds behaviour-alarm events from a parsed dictionary. Create passes the Tag and UtcTime
 * entries to the base constructor, then fills each field through Utility lookups and two
 * string-to-enum mappers. Entries under Objects become BehaviorAlarmObject instances, each with an
 * id and a 2D polygon. Event.Create calls Create when the EventType entry is BehaviorAlarmInfo.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace EnhancerLibrary.VCA.XMLParser
{
    /// <summary>
    /// One alarmed object, built from a single dictionary inside the Objects list.
    /// </summary>
    class BehaviorAlarmObject
    {
        public int id;
        public List<Point> polygon2D;
        public static BehaviorAlarmObject Create(Dictionary<string, object> dict)
        {
            return new BehaviorAlarmObject()
            {
                id = Utility.GetInteger("Id", dict),
                polygon2D = Utility.GetField("Polygon2D", dict)
            };
        }
    }

    class EventBehaviorAlarmInfo : Event
    {
        public List<BehaviorAlarmObject> objects;
        public string ruleName;
        public EdgeEvent edgeEvent;
        public DateTime time;
        public DateTime originUtcTime;
        public RuleType ruleType;

        public static EventBehaviorAlarmInfo Create(Dictionary<string, object> eventContent)
        {
            // The indexer throws KeyNotFoundException if Tag or UtcTime is missing. The dynamic
            // casts bind the string constructor at run time, so both values must be strings.
            var item = new EventBehaviorAlarmInfo((dynamic)eventContent["Tag"], (dynamic)eventContent["UtcTime"]);
            // eventType is set here because the base constructor does not receive it.
            item.eventType = EventType.BehaviorAlarmInfo;
            item.objects = GetBehaviorAlarmObjs(eventContent);
            item.ruleName = Utility.GetString("RuleName", eventContent);
            item.edgeEvent = GetEdgeEvent(Utility.GetString("EdgeEvent", eventContent));
            item.time = Utility.GetUTCDateTime("Time", eventContent);
            item.originUtcTime = Utility.GetUTCDateTime("OriginUtcTime", eventContent);
            item.ruleType = GetRuleType(Utility.GetString("RuleType", eventContent));
            return item;
        }

        /// <summary>
        /// Matches exact, case-sensitive text; any other text, including null, yields
        /// EdgeEvent.Invalid.
        /// </summary>
        public static EdgeEvent GetEdgeEvent(string edgeEvent)
        {
            switch (edgeEvent)
            {
                case "Rising":
                    return EdgeEvent.Rising;
                case "Falling":
                    return EdgeEvent.Falling;
                case "Normal":
                    return EdgeEvent.Normal;
                default:
                    return EdgeEvent.Invalid;
            }
        }

        /// <summary>
        /// Exact, case-sensitive mapping from rule name text to RuleType. The text EmptyRule maps
        /// to RuleType.Empty, and any unknown text or null gives RuleType.Invalid.
        /// </summary>
        public static RuleType GetRuleType(string type)
        {
            switch (type)
            {
                case "ExclusiveArea":
                    return RuleType.ExclusiveArea;
                case "LineCrossingDetection":
                    return RuleType.LineCrossingDetection;
                case "RunningDetection":
                    return RuleType.RunningDetection;
                case "SmartTrackingDetection":
                    return RuleType.SmartTrackingDetection;
                case "FaceDetection":
                    return RuleType.FaceDetection;
                case "UnattendedObjectDetection":
                    return RuleType.UnattendedObjectDetection;
                case "MissingObjectDetection":
                    return RuleType.MissingObjectDetection;
                case "IntrusionDetection":
                    return RuleType.IntrusionDetection;
                case "LoiteringDetection":
                    return RuleType.LoiteringDetection;
                case "CrowdDetection":
                    return RuleType.CrowdDetection;
                case "MotionDetection":
                    return RuleType.MotionDetection;
                case "ParkingViolationDetection":
                    return RuleType.ParkingViolationDetection;
                case "RestrictedZoneDetection":
                    return RuleType.RestrictedZoneDetection;
                case "EmptyRule":
                    return RuleType.Empty;
                default:
                    return RuleType.Invalid;
            }
        }

        /// <summary>
        /// Returns null when Objects is missing or is not a list, but an empty list when it is a
        /// list with no dictionary items. Items that are not dictionaries are skipped, so a list
        /// holding a dictionary, a string and a dictionary yields two objects.
        /// </summary>
        public static List<BehaviorAlarmObject> GetBehaviorAlarmObjs(Dictionary<string, object> eventContent)
        {
            List<BehaviorAlarmObject> objs = null;
            object val;
            if (eventContent.TryGetValue("Objects", out val))
            {
                if (val is System.Collections.IList list)
                {
                    objs = new List<BehaviorAlarmObject>();
                    foreach (var item in list)
                    {
                        if (item is Dictionary<string, object> dict)
                        {
                            objs.Add(BehaviorAlarmObject.Create(dict));
                        }
                    }
                }
            }
            return objs;
        }

        public EventBehaviorAlarmInfo(string tag, string utcTime) : base(tag, utcTime)
        {
        }
    }
}
