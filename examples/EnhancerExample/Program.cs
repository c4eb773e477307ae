/*
 * Parses the VCA XML file given as the first argument and prints each parsed item with its type,
 * UTC time and a description. It keeps the last Project seen and returns 1 if there is none.
 * Otherwise it asks CriteriaCenter, through a VCASmartSearchWrapper that is disposed afterwards,
 * to set criteria for four rule types from the project's JSON, prints the outcome of each, and
 * returns 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EnhancerLibrary;
using EnhancerLibrary.DllLoader;
using EnhancerLibrary.VCA;
using EnhancerLibrary.VCA.XMLParser;

namespace EnhancerExample
{
    /// <summary>
    /// Parses the VCA XML file named on the command line and sets the default smart-search criteria
    /// of each rule type for the camera project it holds.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // A missing argument throws; an unreadable file yields no items, which leads to the
            // return value 1.
            var parser = new VCAXmlParser(File.ReadAllText(args[0]));
            Project project = null;
            foreach (var content in parser.Events)
            {
                Console.WriteLine($"{content.Type} at {content.UtcTime:u}: {Describe(content)}");
                // Keeps the latest Project; items of any other type leave the previous value in
                // place.
                project = content as Project ?? project;
            }
            if (project == null)
            {
                Console.WriteLine("No camera project found.");
                return 1;
            }

            using (var libVCA = new VCASmartSearchWrapper())
            {
                foreach (var ruleType in new[] { RuleType.MotionDetection, RuleType.LineCrossingDetection, RuleType.LoiteringDetection, RuleType.IntrusionDetection })
                {
                    // The rule type travels as its int value under "ruleType"; for example,
                    // MotionDetection is 11.
                    var criteria = new CriteriaCenter(new Dictionary<string, object> { { "ruleType", (int)ruleType } });
                    Console.WriteLine($"{ruleType}: {(criteria.SetCriteria(project.JSON, libVCA) ? "accepted" : "refused")}");
                }
            }
            return 0;
        }

        static string Describe(VCAContent content)
        {
            // The first matching pattern wins, and any other content type is printed by its type
            // name.
            switch (content)
            {
                case Project project:
                    return $"module {project.ModuleName}, {project.ORGWidth}x{project.ORGHeight}, fisheye {project.IsFishEye}, camera height {project.CamHeight}";
                case Rule rule:
                    return $"rule {rule.ruleType}";
                case EventBehaviorAlarmInfo alarm:
                    return $"{alarm.ruleType} alarm '{alarm.ruleName}' {alarm.edgeEvent}";
                case EventCellMotionInfo cell:
                    return $"cell motion '{cell.name}' {cell.status} by {cell.triggerType}";
                default:
                    return content.GetType().Name;
            }
        }
    }
}
