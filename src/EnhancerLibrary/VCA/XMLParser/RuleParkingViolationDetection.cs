/*
 * Parses a parking-violation rule: the RuleSmartVCA base receives Tag, UtcTime and the whole
 * dictionary, then the rule type and StayTime value are set.
 */
using System.Collections.Generic;
using System.Windows;

namespace EnhancerLibrary.VCA.XMLParser
{
    class RuleParkingViolationDetection : RuleSmartVCA
    {
        public int stayTime;

        public static RuleParkingViolationDetection Create(Dictionary<string, object> ruleContent)
        {
            // Throws if Tag or UtcTime is missing from the dictionary.
            var rule = new RuleParkingViolationDetection((dynamic)ruleContent["Tag"], (dynamic)ruleContent["UtcTime"], ruleContent);

            rule.ruleType = RuleType.ParkingViolationDetection;
            rule.stayTime = Utility.GetInteger("StayTime", ruleContent);

            return rule;
        }

        public RuleParkingViolationDetection(string tag, string utcTime, Dictionary<string, object> dict) : base(tag, utcTime, dict)
        {
        }
    }
}
