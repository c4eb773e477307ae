/*
 * Parses a motion-detection rule from a dictionary. Create reads the top-level fields through
 * Utility and hands the nested HumanDetection and TemporalFilter entries to their own factories,
 * each of which looks up its key in the same rule dictionary. Unlike the smart-VCA rules, this
 * rule derives from Rule, and its constructor takes only the tag and time.
 */
using System.Collections.Generic;
using System.Windows;

namespace EnhancerLibrary.VCA.XMLParser
{
    class HumanDetection
    {
        public bool enable;

        /// <summary>
        /// Returns null when HumanDetection is absent or is not a nested dictionary, so the rule's
        /// humanDetection field can be null.
        /// </summary>
        public static HumanDetection Create(Dictionary<string, object> dict)
        {
            HumanDetection humanDetection = null;
            object val;
            if (dict.TryGetValue("HumanDetection", out val))
            {
                if (val is Dictionary<string, object> humanDetectionContent)
                {
                    humanDetection = new HumanDetection()
                    {
                        enable = Utility.GetBool("Enable", humanDetectionContent)
                    };
                }
            }
            return humanDetection;
        }
    }

    class TemporalFilter
    {
        public bool enable;
        public int minActivityDuration;
        public int activityMergeInterval;

        /// <summary>
        /// Returns null unless TemporalFilter holds a nested dictionary; otherwise Enable,
        /// MinActivityDuration and ActivityMergeInterval are read from that inner dictionary, not
        /// from the rule itself.
        /// </summary>
        public static TemporalFilter Create(Dictionary<string, object> dict)
        {
            TemporalFilter temporalFilter = null;
            object val;
            if (dict.TryGetValue("TemporalFilter", out val))
            {
                if (val is Dictionary<string, object> temporalFilterContent)
                {
                    temporalFilter = new TemporalFilter()
                    {
                        enable = Utility.GetBool("Enable", temporalFilterContent),
                        minActivityDuration = Utility.GetInteger("MinActivityDuration", temporalFilterContent),
                        activityMergeInterval = Utility.GetInteger("ActivityMergeInterval", temporalFilterContent)
                    };
                }
            }
            return temporalFilter;
        }
    }

    class RuleMotionDetection : Rule
    {
        public bool isScheduled;
        public HumanDetection humanDetection;
        public int id;
        public int itemSize;
        public List<Point> polygonStd;
        public TemporalFilter temporalFilter;
        public string ruleName;

        public static RuleMotionDetection Create(Dictionary<string, object> ruleContent)
        {
            // Tag and UtcTime are read with the indexer and must exist as strings. ruleType is set
            // afterwards because the constructor does not take it.
            var rule = new RuleMotionDetection((dynamic)ruleContent["Tag"], (dynamic)ruleContent["UtcTime"]);
            rule.ruleType = RuleType.MotionDetection;
            rule.isScheduled = Utility.GetBool("IsScheduled", ruleContent);
            rule.humanDetection = HumanDetection.Create(ruleContent);
            rule.id = Utility.GetInteger("Id", ruleContent);
            rule.itemSize = Utility.GetInteger("ItemSize", ruleContent);
            rule.polygonStd = Utility.GetField("PolygonStd", ruleContent);
            rule.temporalFilter = TemporalFilter.Create(ruleContent);
            rule.ruleName = Utility.GetString("RuleName", ruleContent);
            return rule;
        }

        public RuleMotionDetection(string tag, string utcTime) : base(tag, utcTime)
        {
        }
    }
}
