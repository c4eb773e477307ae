/*
 * Four VCAData subclasses each handle a parsed dictionary the same way. Each writes the timestamp
 * given at construction under "UtcTime", overwriting any existing value. It then appends that same
 * dictionary, not a copy, to the caller's events list and returns true. The caller therefore also
 * sees the added key in its own dictionary.
 */
using System.Collections.Generic;

namespace EnhancerLibrary.VCA.XMLParser
{
    public abstract class VCAData
    {
        /// <summary>
        /// Stored exactly as given; nothing here parses it or converts it to UTC.
        /// </summary>
        protected string _dateTime;

        abstract public bool Parse(Dictionary<string, dynamic> vca, ref List<Dictionary<string, dynamic>> events);

        protected VCAData(string dateTime)
        {
            _dateTime = dateTime;
        }
    }
    class VCAMetaData : VCAData
    {
        public VCAMetaData(string dateTime) : base(dateTime)
        {

        }
        override public bool Parse(Dictionary<string, dynamic> vca, ref List<Dictionary<string, dynamic>> events)
        {
            vca["UtcTime"] = _dateTime;
            events.Add(vca);
            return true;
        }
    }
    class VCAProject : VCAData
    {
        public VCAProject(string dateTime) : base(dateTime)
        {

        }
        override public bool Parse(Dictionary<string, dynamic> vca, ref List<Dictionary<string, dynamic>> events)
        {
            vca["UtcTime"] = _dateTime;
            events.Add(vca);
            return true;
        }
    }
    class VCAEvent : VCAData
    {
        public VCAEvent(string dateTime) : base(dateTime)
        {

        }
        override public bool Parse(Dictionary<string, dynamic> vca, ref List<Dictionary<string, dynamic>> events)
        {
            vca["UtcTime"] = _dateTime;
            events.Add(vca);
            return true;
        }
    }
    class VCARule : VCAData
    {
        public VCARule(string dateTime) : base(dateTime)
        {

        }
        override public bool Parse(Dictionary<string, dynamic> vca, ref List<Dictionary<string, dynamic>> events)
        {
            vca["UtcTime"] = _dateTime;
            events.Add(vca);
            return true;
        }
    }
}
