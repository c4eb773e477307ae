/*
 * Checks VCAXmlParser. It takes an ONVIF metadata stream whose MetaData element holds base64 JSON,
 * decodes it and turns the JSON's Tag into typed rule, event or project content in Events. The
 * content carries the Frame's UtcTime. Each case wraps one JSON object with VcaXml and reads it
 * back through ParseSingle. The parser maps PascalCase keys onto lower-case fields, enum names
 * onto enums and nested arrays onto point lists or matrices. Documents whose XML, base64, time,
 * tag or rule type is bad leave it invalid.
 */
using System;
using System.Linq;
using System.Text;
using EnhancerLibrary;
using EnhancerLibrary.VCA.XMLParser;
using Xunit;

namespace BelvaDor.Tests
{
    public class VCAXmlParserTests
    {
        /// <summary>
        /// Builds a well-formed stream around the JSON. The time goes into the Frame element's
        /// UtcTime attribute, which the parser attaches to the content.
        /// </summary>
        internal static string VcaXml(string json, string utcTime = "2026-12-01T10:00:00Z")
        {
            // The JSON is UTF-8 encoded and then base64 encoded, so the parser must reverse both
            // steps before reading any tag.
            var metaData = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
            return "<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\">" +
                   $"<tt:VideoAnalytics><tt:Frame UtcTime=\"{utcTime}\"/></tt:VideoAnalytics>" +
                   $"<MetaData>{metaData}</MetaData></tt:MetadataStream>";
        }

        static T ParseSingle<T>(string json) where T : VCAContent
        {
            var parser = new VCAXmlParser(VcaXml(json));
            Assert.True(parser.IsValid());
            // Assert.Single fails on zero or several contents, and Assert.IsType demands exactly
            // T, not a subclass.
            return Assert.IsType<T>(Assert.Single(parser.Events));
        }

        [Fact]
        public void RuleContentOfEachKindIsParsed()
        {
            var line = ParseSingle<RuleLineCrossDetection>(
                "{\"Tag\":\"Rule\",\"RuleType\":\"LineCrossingDetection\",\"Direction\":\"Out\",\"RuleName\":\"Door\"," +
                "\"Line\":[[{\"x\":10,\"y\":20},{\"x\":30,\"y\":40}]]}");
            Assert.Equal(ContentType.Rule, line.Type);
            // The Z suffix in the default time comes back as a DateTime of kind Utc.
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc), line.UtcTime);
            Assert.Equal(RuleType.LineCrossingDetection, line.ruleType);
            Assert.Equal(DirectionType.Out, line.direction);
            Assert.Equal("Door", line.ruleName);
            // Line is an array of lines, each an array of points. Here there is one line of two
            // points, so its X values read 10 and 30.
            Assert.Equal(new[] { 10.0, 30.0 }, line.lines.Single().Select(p => p.X));

            var intrusion = ParseSingle<RuleIntrusionDetection>(
                "{\"Tag\":\"Rule\",\"RuleType\":\"IntrusionDetection\",\"WalkingDirection\":\"InToOut\",\"EventName\":\"Enter\"," +
                "\"Field\":[[{\"x\":0,\"y\":0},{\"x\":5,\"y\":0},{\"x\":5,\"y\":5}]]}");
            Assert.Equal(RuleType.IntrusionDetection, intrusion.ruleType);
            Assert.Equal(WalkingDirection.InToOut, intrusion.walkingDirection);
            Assert.Equal("Enter", intrusion.eventName);
            // Field holds one polygon of three points, so its single list has a count of 3.
            Assert.Equal(3, intrusion.fields.Single().Count);

            var tracking = ParseSingle<RuleSmartTrackingDetection>("{\"Tag\":\"Rule\",\"RuleType\":\"SmartTrackingDetection\",\"Type\":\"zone\"}");
            // The lower-case "zone" still maps to SmartTrackingType.Zone.
            Assert.Equal(SmartTrackingType.Zone, tracking.trackingType);

            var motion = ParseSingle<RuleMotionDetection>(
                "{\"Tag\":\"Rule\",\"RuleType\":\"MotionDetection\",\"Id\":4,\"HumanDetection\":{\"Enable\":true}," +
                "\"TemporalFilter\":{\"Enable\":true,\"MinActivityDuration\":500,\"ActivityMergeInterval\":1500}}");
            Assert.Equal(RuleType.MotionDetection, motion.ruleType);
            Assert.Equal(4, motion.id);
            // Nested JSON objects become sub-objects with their own lower-case fields.
            Assert.True(motion.humanDetection.enable);
            Assert.Equal(1500, motion.temporalFilter.activityMergeInterval);

            var crowd = ParseSingle<RuleCrowdDetection>("{\"Tag\":\"Rule\",\"RuleType\":\"CrowdDetection\",\"PeopleNumber\":7}");
            Assert.Equal(7, crowd.peopleNumber);

            var empty = ParseSingle<RuleEmpty>("{\"Tag\":\"Rule\",\"RuleType\":\"EmptyRule\",\"RuleName\":\"none\"}");
            // The JSON name "EmptyRule" maps to RuleType.Empty and the class RuleEmpty, not to a
            // value named EmptyRule.
            Assert.Equal(RuleType.Empty, empty.ruleType);
        }

        [Fact]
        public void EventContentIsParsed()
        {
            var cell = ParseSingle<EventCellMotionInfo>(
                "{\"Tag\":\"Event\",\"EventType\":\"CellMotionInfo\",\"Activity\":12,\"Status\":1,\"TriggerType\":\"Human\",\"Name\":\"Cell\"}");
            Assert.Equal(ContentType.Event, cell.Type);
            Assert.Equal(EventType.CellMotionInfo, cell.eventType);
            Assert.Equal(12, cell.activity);
            // A numeric Status of 1 becomes CellMotionStatus.Trigger, while TriggerType arrives as
            // a name.
            Assert.Equal(CellMotionStatus.Trigger, cell.status);
            Assert.Equal(TriggerType.Human, cell.triggerType);

            var alarm = ParseSingle<EventBehaviorAlarmInfo>(
                "{\"Tag\":\"Event\",\"EventType\":\"BehaviorAlarmInfo\",\"RuleName\":\"Zone\",\"RuleType\":\"LoiteringDetection\"," +
                "\"EdgeEvent\":\"Falling\",\"Objects\":[{\"Id\":3,\"Polygon2D\":[{\"x\":1,\"y\":2}]}]}");
            Assert.Equal(EventType.BehaviorAlarmInfo, alarm.eventType);
            Assert.Equal(RuleType.LoiteringDetection, alarm.ruleType);
            Assert.Equal(EdgeEvent.Falling, alarm.edgeEvent);
            Assert.Equal(3, alarm.objects.Single().id);
            // Each object's Polygon2D is parsed as a list of points, so the one point gives Y =
            // 2.0.
            Assert.Equal(2.0, alarm.objects.Single().polygon2D.Single().Y);
        }

        [Fact]
        public void ProjectContentIsParsed()
        {
            var project = ParseSingle<Project>(
                "{\"Tag\":\"Project\",\"ModuleName\":\"VCA\",\"ORGWidth\":1920,\"ORGHeight\":1080,\"IsFishEye\":1,\"RollAngle\":1.5," +
                "\"D1\":[[0.5],[0.25]],\"M1\":[[1,0,0],[0,1,0],[0,0,1]]}");
            Assert.Equal(ContentType.Project, project.Type);
            Assert.Equal("VCA", project.ModuleName);
            Assert.Equal(1920, project.ORGWidth);
            // IsFishEye is sent as the number 1 and read as true.
            Assert.True(project.IsFishEye);
            Assert.Equal(1.5, project.RollAngle);
            // D1 arrives as a column of one-element rows, [[0.5],[0.25]], and is flattened to the
            // array {0.5, 0.25}.
            Assert.Equal(new[] { 0.5, 0.25 }, project.D1);
            // M1 arrives as three rows of three and becomes a 3 by 3 array, so [2, 2] is the last
            // diagonal value.
            Assert.Equal(1.0, project.M1[2, 2]);
            // The project keeps the decoded JSON text as it was sent, alongside the parsed fields.
            Assert.Contains("\"ModuleName\":\"VCA\"", project.JSON);
        }

        [Fact]
        public void MalformedDocumentsGiveNoContent()
        {
            // XML that is not well-formed.
            Assert.False(new VCAXmlParser("<MetaData>not xml").IsValid());
            // MetaData that is not base64, together with a UtcTime that is not a time, outside the
            // ONVIF namespace.
            Assert.False(new VCAXmlParser("<Doc><MetaData>@@@</MetaData><Frame UtcTime=\"x\"/></Doc>").IsValid());
            // A valid stream whose Tag names no known content.
            Assert.False(new VCAXmlParser(VcaXml("{\"Tag\":\"Unknown\"}")).IsValid());
            // A Rule tag with a RuleType that maps to no rule class.
            Assert.False(new VCAXmlParser(VcaXml("{\"Tag\":\"Rule\",\"RuleType\":\"Nothing\"}")).IsValid());
            // An empty UtcTime, on a rule that also has no RuleType.
            Assert.False(new VCAXmlParser(VcaXml("{\"Tag\":\"Rule\"}", utcTime: "")).IsValid());
        }
    }
}
