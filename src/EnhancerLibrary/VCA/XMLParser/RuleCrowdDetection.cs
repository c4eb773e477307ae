/*
 * Parses a crowd-detection rule. Create hands Tag, UtcTime and the whole dictionary to the
 * RuleSmartVCA base, then sets the rule type and reads the people count and the enter and leave
 * delays.
 */
using System.Collections.Generic;
using System.Windows;

namespace EnhancerLibrary.VCA.XMLParser
{
    class RuleCrowdDetection : RuleSmartVCA
    {
        public int enterDelay;
        public int leaveDelay;
        public int peopleNumber;

        public static RuleCrowdDetection Create(Dictionary<string, object> ruleContent)
        {
            // Throws KeyNotFoundException if Tag or UtcTime is absent.
            var rule = new RuleCrowdDetection((dynamic)ruleContent["Tag"], (dynamic)ruleContent["UtcTime"], ruleContent);
            rule.ruleType = RuleType.CrowdDetection;
            rule.peopleNumber = Utility.GetInteger("PeopleNumber", ruleContent);
            rule.leaveDelay = Utility.GetInteger("LeaveDelay", ruleContent);
            rule.enterDelay = Utility.GetInteger("EnterDelay", ruleContent);
            return rule;
        }

        public RuleCrowdDetection(string tag, string utcTime, Dictionary<string, object> dict) : base(tag, utcTime, dict)
        {
        }
    }
}
