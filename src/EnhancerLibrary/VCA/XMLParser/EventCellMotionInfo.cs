/*
 * Builds cell-motion events from a parsed dictionary. Create passes Tag and UtcTime to the base
 * constructor, then reads each field through Utility lookups, with status and trigger type mapped
 * to enums by the two helpers. Event.Create calls it for the CellMotionInfo type.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace EnhancerLibrary.VCA.XMLParser
{
    class EventCellMotionInfo : Event
    {
        public int activity;
        public int id;
        public bool isScheduled;
        public int maxActivity;
        public string name;
        public CellMotionStatus status;
        public DateTime time;
        public TriggerType triggerType;

        public static EventCellMotionInfo Create(Dictionary<string, object> eventContent)
        {
            // Tag and UtcTime must be present, since the indexer throws otherwise, and they must
            // be strings for the dynamic constructor call to bind.
            var item = new EventCellMotionInfo((dynamic)eventContent["Tag"], (dynamic)eventContent["UtcTime"]);
            item.eventType = EventType.CellMotionInfo;
            item.activity = Utility.GetInteger("Activity", eventContent);
            item.id = Utility.GetInteger("Id", eventContent);
            item.isScheduled = Utility.GetBool("IsScheduled", eventContent);
            item.maxActivity = Utility.GetInteger("MaxActivity", eventContent);
            item.name = Utility.GetString("Name", eventContent);
            item.status = GetCellMotionStatus(eventContent);
            item.time = Utility.GetUTCDateTime("Time", eventContent);
            item.triggerType = GetTriggerType(eventContent);
            return item;
        }

        /// <summary>
        /// Maps the numeric Status entry: 0 gives Normal, 1 gives Trigger, and any other value,
        /// such as 2, gives Invalid.
        /// </summary>
        public static CellMotionStatus GetCellMotionStatus(Dictionary<string, object> dict)
        {
            var val = Utility.GetInteger("Status", dict);
            switch (val)
            {
                case 0:
                    return CellMotionStatus.Normal;
                case 1:
                    return CellMotionStatus.Trigger;
                default:
                    return CellMotionStatus.Invalid;
            }
        }

        /// <summary>
        /// Case-sensitive text match; any value other than Human or Motion gives Invalid.
        /// </summary>
        public static TriggerType GetTriggerType(Dictionary<string, object> dict)
        {
            var val = Utility.GetString("TriggerType", dict);
            switch (val)
            {
                case "Human":
                    return TriggerType.Human;
                case "Motion":
                    return TriggerType.Motion;
                default:
                    return TriggerType.Invalid;
            }
        }

        public EventCellMotionInfo(string tag, string utcTime) : base(tag, utcTime)
        {
        }
    }
}
