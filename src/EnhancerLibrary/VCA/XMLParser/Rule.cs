/*
 * Turns a rule dictionary of field names and values into a typed rule object. Rule.Create reads
 * the RuleType entry and passes the whole dictionary to the matching subclass's static Create.
 * That Create builds the object from the Tag and UtcTime entries, sets ruleType, and copies its
 * own entries through Utility helpers. Subclasses of RuleSmartVCA get their shared event, field
 * and name entries filled in the constructor, so their Create methods only add the extra settings
 * for their kind.
 */
using EnhancerLibrary;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace EnhancerLibrary.VCA.XMLParser
{
    /// <summary>
    /// Base of the rule kinds; tag and time go to VCAContent, and ruleType is set afterwards by the
    /// subclass Create methods.
    /// </summary>
    class Rule : VCAContent
    {
        /// <summary>
        /// The constructors never assign this, so it keeps the enum's default value until a
        /// subclass Create sets it; a rule built directly through a constructor has no meaningful
        /// type.
        /// </summary>
        public RuleType ruleType;
        ///<summary>
        /// return instance of Rule subclass
        /// </summary>
        /// <returns>null for inappropriate json string or unrecognized rules</returns>
        public static Rule Create(Dictionary<string, object> ruleContent)
        {
            // Starts as null so that both the early return for a missing key and the unmatched
            // default case return null.
            Rule vcaRule = null;
            object ruleType;
            // A dictionary with no RuleType entry gives null without throwing.
            if (!ruleContent.TryGetValue("RuleType", out ruleType))
            {
                return vcaRule;
            }
            // Matching is exact and case-sensitive on the ToString form of the value, so
            // "linecrossingdetection" falls to default and returns null.
            switch (ruleType.ToString())
            {
                case "EmptyRule":
                    // Once a case matches, the subclass Create indexes Tag and UtcTime directly,
                    // so a known RuleType without a Tag entry throws KeyNotFoundException instead
                    // of returning null.
                    vcaRule = RuleEmpty.Create(ruleContent);
                    break;
                case "ExclusiveArea":
                    vcaRule = RuleExclusiveArea.Create(ruleContent);
                    break;
                case "LineCrossingDetection":
                    // The RuleType string "LineCrossingDetection" leads to the class
                    // RuleLineCrossDetection; the two names differ.
                    vcaRule = RuleLineCrossDetection.Create(ruleContent);
                    break;
                case "RunningDetection":
                    vcaRule = RuleRunningDetection.Create(ruleContent);
                    break;
                case "SmartTrackingDetection":
                    vcaRule = RuleSmartTrackingDetection.Create(ruleContent);
                    break;
                case "FaceDetection":
                    vcaRule = RuleFaceDetection.Create(ruleContent);
                    break;
                case "UnattendedObjectDetection":
                    vcaRule = RuleUnattendedObjectDetection.Create(ruleContent);
                    break;
                case "MissingObjectDetection":
                    vcaRule = RuleMissingObjectDetection.Create(ruleContent);
                    break;
                case "IntrusionDetection":
                    vcaRule = RuleIntrusionDetection.Create(ruleContent);
                    break;
                case "LoiteringDetection":
                    vcaRule = RuleLoiteringDetection.Create(ruleContent);
                    break;
                case "CrowdDetection":
                    vcaRule = RuleCrowdDetection.Create(ruleContent);
                    break;
                case "MotionDetection":
                    vcaRule = RuleMotionDetection.Create(ruleContent);
                    break;
                case "ParkingViolationDetection":
                    vcaRule = RuleParkingViolationDetection.Create(ruleContent);
                    break;
                case "RestrictedZoneDetection":
                    vcaRule = RuleRestrictedZoneDetection.Create(ruleContent);
                    break;
                default:
                    break;
            }

            return vcaRule;
        }

        /// <summary>
        /// Shared helper that reads the Direction entry; RuleLineCrossDetection.Create uses it.
        /// </summary>
        public static DirectionType GetDirection(Dictionary<string, object> dict)
        {
            string direction = Utility.GetString("Direction", dict);
            // Case-sensitive, so "in", "IN" or any other value maps to DirectionType.Invalid.
            switch (direction)
            {
                case "In":
                    return DirectionType.In;
                case "Out":
                    return DirectionType.Out;
                default:
                    return DirectionType.Invalid;
            }
        }

        public Rule(string tag, string dateTime) : base(tag, dateTime) { }
    }

    class RuleEmpty : Rule
    {
        public string ruleName;

        /// <summary>
        /// The new modifier hides Rule.Create, so this method is picked by the declared type at
        /// compile time; Rule.Create's switch reaches it by the RuleType string.
        /// </summary>
        public new static RuleEmpty Create(Dictionary<string, object> ruleContent)
        {
            // Casting to dynamic makes the constructor bind at run time against each value's
            // actual type, so a Tag or UtcTime value that is not a string fails at this call.
            RuleEmpty rule = new RuleEmpty((dynamic)ruleContent["Tag"], (dynamic)ruleContent["UtcTime"]);
            rule.ruleType = RuleType.Empty;
            rule.ruleName = Utility.GetString("RuleName", ruleContent);
            return rule;
        }

        public RuleEmpty(string tag, string utcTime) : base(tag, utcTime) { }
    }

    class RuleLineCrossDetection : Rule
    {
        public DirectionType direction;
        public string eventName;
        /// <summary>
        /// Each inner list holds the points of one line; lines and line3Ds come from the same
        /// Utility.GetFields call with the keys Line and Line3D.
        /// </summary>
        public List<List<System.Windows.Point>> lines;
        public List<List<System.Windows.Point>> line3Ds;
        public string ruleName;

        public new static RuleLineCrossDetection Create(Dictionary<string, object> ruleContent)
        {
            RuleLineCrossDetection rule = new RuleLineCrossDetection((dynamic)ruleContent["Tag"], (dynamic)ruleContent["UtcTime"]);
            rule.ruleType = RuleType.LineCrossingDetection;
            // Stays Invalid unless Direction is exactly "In" or "Out".
            rule.direction = Rule.GetDirection(ruleContent);
            rule.eventName = Utility.GetString("EventName", ruleContent);
            rule.lines = Utility.GetFields("Line", ruleContent);
            rule.line3Ds = Utility.GetFields("Line3D", ruleContent);
            rule.ruleName = Utility.GetString("RuleName", ruleContent);
            return rule;
        }

        public RuleLineCrossDetection(string tag, string utcTime) : base(tag, utcTime) { }
    }

    class RuleExclusiveArea : Rule
    {
        /// <summary>
        /// Read from the Field key, the same key that RuleSmartVCA uses for its fields.
        /// </summary>
        public List<List<System.Windows.Point>> fields;

        public new static RuleExclusiveArea Create(Dictionary<string, object> ruleContent)
        {
            RuleExclusiveArea rule = new RuleExclusiveArea((dynamic)ruleContent["Tag"], (dynamic)ruleContent["UtcTime"]);
            rule.ruleType = RuleType.ExclusiveArea;
            rule.fields = Utility.GetFields("Field", ruleContent);
            return rule;
        }

        public RuleExclusiveArea(string tag, string utcTime) : base(tag, utcTime) { }
    }

    /// <summary>
    /// Shared base for the rule kinds below; it reads EventName, Field, Field3D and RuleName in its
    /// constructor, so their Create methods never read these keys themselves.
    /// </summary>
    class RuleSmartVCA : Rule
    {
        public string eventName;
        public List<List<System.Windows.Point>> fields;
        public List<List<System.Windows.Point>> field3Ds;
        public string ruleName;

        /// <summary>
        /// Private and called only from the constructor; it assigns the four shared fields from the
        /// dictionary keys.
        /// </summary>
        void FillSmartVCA(Dictionary<string, object> ruleContent)
        {
            this.eventName = Utility.GetString("EventName", ruleContent);
            this.fields = Utility.GetFields("Field", ruleContent);
            this.field3Ds = Utility.GetFields("Field3D", ruleContent);
            this.ruleName = Utility.GetString("RuleName", ruleContent);
        }

        public RuleSmartVCA(string tag, string utcTime, Dictionary<string, object> ruleContent) : base(tag, utcTime)
        {
            // Runs during construction, before the subclass Create sets ruleType and its own
            // fields, so the shared fields are already filled by the time the extra keys are read.
            FillSmartVCA(ruleContent);
        }
    }

    class RuleRunningDetection : RuleSmartVCA
    {
        public int speedLevel;
        public int peopleNumber;
        public int activityMergeInterval;

        /// <summary>
        /// For example, SpeedLevel, PeopleNumber and ActivityMergeInterval entries are each read
        /// with Utility.GetInteger into the three int fields; the shared fields were already filled
        /// by the base constructor.
        /// </summary>
        public new static RuleRunningDetection Create(Dictionary<string, object> ruleContent)
        {
            RuleRunningDetection rule = new RuleRunningDetection((dynamic)ruleContent["Tag"], (dynamic)ruleContent["UtcTime"], ruleContent);
            rule.ruleType = RuleType.RunningDetection;
            rule.speedLevel = Utility.GetInteger("SpeedLevel", ruleContent);
            rule.peopleNumber = Utility.GetInteger("PeopleNumber", ruleContent);
            rule.activityMergeInterval = Utility.GetInteger("ActivityMergeInterval", ruleContent);
            return rule;
        }

        public RuleRunningDetection(string tag, string utcTime, Dictionary<string, object> dict) : base(tag, utcTime, dict) { }
    }

    class RuleSmartTrackingDetection : RuleSmartVCA
    {
        public SmartTrackingType trackingType;

        public new static RuleSmartTrackingDetection Create(Dictionary<string, object> ruleContent)
        {
            RuleSmartTrackingDetection rule = new RuleSmartTrackingDetection((dynamic)ruleContent["Tag"], (dynamic)ruleContent["UtcTime"], ruleContent);
            rule.ruleType = RuleType.SmartTrackingDetection;
            // The Type value goes through GetTrackingType, which expects lowercase strings, unlike
            // the capitalized values matched elsewhere in this file.
            rule.trackingType = RuleSmartTrackingDetection.GetTrackingType(Utility.GetString("Type", ruleContent));
            return rule;
        }

        public static SmartTrackingType GetTrackingType(string type)
        {
            // Exact and case-sensitive, so "Zone" or "FULL" maps to SmartTrackingType.Invalid.
            switch (type)
            {
                case "zone":
                    return SmartTrackingType.Zone;
                case "full":
                    return SmartTrackingType.Full;
                default:
                    return SmartTrackingType.Invalid;
            }
        }

        public RuleSmartTrackingDetection(string tag, string utcTime, Dictionary<string, object> dict) : base(tag, utcTime, dict) { }
    }

    class RuleFaceDetection : RuleSmartVCA
    {
        /// <summary>
        /// Adds no settings of its own; apart from ruleType, the object holds only the shared
        /// RuleSmartVCA fields.
        /// </summary>
        public new static RuleFaceDetection Create(Dictionary<string, object> ruleContent)
        {
            RuleFaceDetection rule = new RuleFaceDetection((dynamic)ruleContent["Tag"], (dynamic)ruleContent["UtcTime"], ruleContent);
            rule.ruleType = RuleType.FaceDetection;
            return rule;
        }

        public RuleFaceDetection(string tag, string utcTime, Dictionary<string, object> dict) : base(tag, utcTime, dict) { }
    }

    class RuleUnattendedObjectDetection : RuleSmartVCA
    {
        /// <summary>
        /// Read from Duration with Utility.GetInteger; this class parses the same keys as
        /// RuleMissingObjectDetection and differs from it only in the ruleType it sets.
        /// </summary>
        public int duration;
        public int sensitivity;

        public new static RuleUnattendedObjectDetection Create(Dictionary<string, object> ruleContent)
        {
            RuleUnattendedObjectDetection rule = new RuleUnattendedObjectDetection((dynamic)ruleContent["Tag"], (dynamic)ruleContent["UtcTime"], ruleContent);
            rule.ruleType = RuleType.UnattendedObjectDetection;
            rule.duration = Utility.GetInteger("Duration", ruleContent);
            rule.sensitivity = Utility.GetInteger("Sensitivity", ruleContent);
            return rule;
        }

        public RuleUnattendedObjectDetection(string tag, string utcTime, Dictionary<string, object> dict) : base(tag, utcTime, dict) { }
    }

    class RuleMissingObjectDetection : RuleSmartVCA
    {
        /// <summary>
        /// Read from Duration with Utility.GetInteger, the same way as in
        /// RuleUnattendedObjectDetection.
        /// </summary>
        public int duration;
        public int sensitivity;

        public new static RuleMissingObjectDetection Create(Dictionary<string, object> ruleContent)
        {
            RuleMissingObjectDetection rule = new RuleMissingObjectDetection((dynamic)ruleContent["Tag"], (dynamic)ruleContent["UtcTime"], ruleContent);
            rule.ruleType = RuleType.MissingObjectDetection;
            rule.duration = Utility.GetInteger("Duration", ruleContent);
            rule.sensitivity = Utility.GetInteger("Sensitivity", ruleContent);
            return rule;
        }

        public RuleMissingObjectDetection(string tag, string utcTime, Dictionary<string, object> dict) : base(tag, utcTime, dict) { }
    }

    class RuleIntrusionDetection : RuleSmartVCA
    {
        /// <summary>
        /// Set from the WalkingDirection entry through GetWalkingDirection.
        /// </summary>
        public WalkingDirection walkingDirection;

        public new static RuleIntrusionDetection Create(Dictionary<string, object> ruleContent)
        {
            RuleIntrusionDetection rule = new RuleIntrusionDetection((dynamic)ruleContent["Tag"], (dynamic)ruleContent["UtcTime"], ruleContent);
            rule.ruleType = RuleType.IntrusionDetection;
            rule.walkingDirection = RuleIntrusionDetection.GetWalkingDirection(Utility.GetString("WalkingDirection", ruleContent));
            return rule;
        }

        public static WalkingDirection GetWalkingDirection(string direction)
        {
            // Exact match on "OutToIn" or "InToOut"; any other string, including "outtoin", gives
            // WalkingDirection.Invalid.
            switch (direction)
            {
                case "OutToIn":
                    return WalkingDirection.OutToIn;
                case "InToOut":
                    return WalkingDirection.InToOut;
                default:
                    return WalkingDirection.Invalid;
            }
        }

        public RuleIntrusionDetection(string tag, string utcTime, Dictionary<string, object> dict) : base(tag, utcTime, dict) { }
    }

    class RuleLoiteringDetection : RuleSmartVCA
    {
        public int stayTime;

        public new static RuleLoiteringDetection Create(Dictionary<string, object> ruleContent)
        {
            RuleLoiteringDetection rule = new RuleLoiteringDetection((dynamic)ruleContent["Tag"], (dynamic)ruleContent["UtcTime"], ruleContent);
            rule.ruleType = RuleType.LoiteringDetection;
            // StayTime is read as an integer with Utility.GetInteger; the code does not give its
            // unit.
            rule.stayTime = Utility.GetInteger("StayTime", ruleContent);
            return rule;
        }

        public RuleLoiteringDetection(string tag, string utcTime, Dictionary<string, object> dict) : base(tag, utcTime, dict) { }
    }
}
