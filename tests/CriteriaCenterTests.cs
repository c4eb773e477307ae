/*
 * Feeds rule settings, keyed by name, into CriteriaCenter and checks whether it can apply them to
 * the smart-search library for a fixed 1920 by 1080 project. Only a rule type gives the defaults,
 * and the values are typed as the report filter writes them. Rule types without handling and
 * values of the wrong shape are refused by returning false.
 */
using System.Collections.Generic;
using EnhancerLibrary;
using EnhancerLibrary.DllLoader;
using EnhancerLibrary.VCA;
using Xunit;

namespace BelvaDor.Tests
{
    public class CriteriaCenterTests
    {
        /// <summary>
        /// A minimal project: only the tag and the original frame size.
        /// </summary>
        const string Project = "{\"Tag\":\"Project\",\"ORGWidth\":1920,\"ORGHeight\":1080}";

        /// <summary>
        /// Each call uses a new wrapper, which is disposed afterwards, so no criteria carry over
        /// from one case to the next.
        /// </summary>
        static bool SetCriteria(Dictionary<string, object> criteria)
        {
            using (var libVCA = new VCASmartSearchWrapper())
            {
                return new CriteriaCenter(criteria).SetCriteria(Project, libVCA);
            }
        }

        [Theory]
        [InlineData((int)RuleType.MotionDetection)]
        [InlineData((int)RuleType.IntrusionDetection)]
        [InlineData((int)RuleType.LineCrossingDetection)]
        [InlineData((int)RuleType.LoiteringDetection)]
        public void DefaultCriteriaOfEachSmartSearchRuleAreAccepted(int ruleType)
        {
            // Only the rule type is given, so every other setting must come from that rule's
            // defaults.
            Assert.True(SetCriteria(new Dictionary<string, object> { { "ruleType", ruleType } }));
        }

        [Fact]
        public void CriteriaTheFilterWritesAreAccepted()
        {
            // The report filter writes the direction as a plain int and the stay time as a ushort.
            Assert.True(SetCriteria(new Dictionary<string, object> { { "ruleType", 1 }, { "eDirection", 2 } }));
            // The values are boxed as object, so the explicit ushort cast keeps the type that the
            // filter writes. A plain literal would box as int.
            Assert.True(SetCriteria(new Dictionary<string, object> { { "ruleType", 9 }, { "uiStayTime", (ushort)70 } }));
        }

        [Fact]
        public void UnhandledRuleTypesAndUncastableValuesAreRefused()
        {
            var crowd = new CriteriaCenter(new Dictionary<string, object> { { "ruleType", (int)RuleType.CrowdDetection } });
            // GetRuleType reads the crowd rule without trouble, yet SetCriteria refuses it on the
            // next line: recognizing a rule type does not mean it is handled.
            Assert.Equal(RuleType.CrowdDetection, crowd.GetRuleType());
            Assert.False(SetCriteria(new Dictionary<string, object> { { "ruleType", (int)RuleType.CrowdDetection } }));
            // The points come as an array of List<int>, a shape the criteria code cannot cast, so
            // it returns false rather than throwing.
            Assert.False(SetCriteria(new Dictionary<string, object> { { "ruleType", 8 }, { "ptPoints", new[] { new List<int> { 0, 0 } } }, { "iPointsCount", 0 } }));
            // With no ruleType key at all, the result is false, not an exception.
            Assert.False(SetCriteria(new Dictionary<string, object>()));
        }
    }
}
