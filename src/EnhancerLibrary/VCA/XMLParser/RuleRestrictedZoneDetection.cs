/*
 * Parses a restricted-zone rule: after the RuleSmartVCA base gets Tag, UtcTime and the dictionary,
 * two polygon lists are read.
 */
using System.Collections.Generic;
using System.Windows;

namespace EnhancerLibrary.VCA.XMLParser
{
    class RuleRestrictedZoneDetection : RuleSmartVCA
    {
        /// <summary>
        /// Each zone field is a list of polygons, and each polygon is a list of points, so it is
        /// read with GetFields rather than the single-polygon GetField.
        /// </summary>
        public List<List<Point>> definedZone;
        public List<List<Point>> restrictedZone;

        public static RuleRestrictedZoneDetection Create(Dictionary<string, object> ruleContent)
        {
            var rule = new RuleRestrictedZoneDetection((dynamic)ruleContent["Tag"], (dynamic)ruleContent["UtcTime"], ruleContent);
            rule.ruleType = RuleType.RestrictedZoneDetection;
            rule.definedZone = Utility.GetFields("DefinedZone", ruleContent);
            rule.restrictedZone = Utility.GetFields("RestrictedZone", ruleContent);
            return rule;
        }

        public RuleRestrictedZoneDetection(string tag, string utcTime, Dictionary<string, object> dict) : base(tag, utcTime, dict)
        {
        }
    }
}
