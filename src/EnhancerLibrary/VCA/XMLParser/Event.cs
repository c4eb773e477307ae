/*
 * Turns a parsed event dictionary into a typed event by reading its EventType entry and passing
 * the same dictionary to the matching subclass factory; Event is the shared base that carries the
 * event type.
 */
using System.Collections.Generic;
using System.Windows;

namespace EnhancerLibrary.VCA.XMLParser
{
    class Event : VCAContent
    {
        public EventType eventType;

        public static Event Create(Dictionary<string, object> eventContent)
        {
            Event ev = null;
            object val;
            if (!eventContent.TryGetValue("EventType", out val))
            {
                // Returns null when the EventType key is absent, so callers must check for null.
                return ev;
            }

            switch (val.ToString())
            {
                case "CellMotionInfo":
                    ev = EventCellMotionInfo.Create(eventContent);
                    break;
                case "BehaviorAlarmInfo":
                    ev = EventBehaviorAlarmInfo.Create(eventContent);
                    break;
            }
            return ev;
        }

        public Event(string tag, string dateTime) : base(tag, dateTime)
        {
        }
    }
}
