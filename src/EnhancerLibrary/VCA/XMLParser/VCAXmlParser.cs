/*
 * Turns the reader's dictionaries into typed content. It runs VCAXmlReader on the XML and
 * dispatches each dictionary on its "Tag" value to the Create method of Event, MetaData, Project
 * or Rule. Every non-null result is appended to Events in input order, and IsValid reports whether
 * anything was produced.
 */
using System.Collections.Generic;

namespace EnhancerLibrary.VCA.XMLParser
{
    class VCAXmlParser
    {
        /// <summary>
        /// A public, mutable list, filled entirely inside the constructor.
        /// </summary>
        public List<VCAContent> Events = new List<VCAContent>();

        public VCAXmlParser(string xml)
        {
            var reader = new VCAXmlReader(xml);
            if (!reader.IsValid())
            {
                // Unreadable input leaves Events empty, so IsValid returns false.
                return;
            }
            reader.Events.ForEach((vcaInfo) =>
            {
                Proc(vcaInfo);
            });
        }

        private void Proc(Dictionary<string, object> vcaInfo)
        {
            object val;
            // Dictionaries without "Tag" are skipped, and tags other than the four cases fall
            // through the switch without effect.
            if (!vcaInfo.TryGetValue("Tag", out val))
            {
                return;
            }
            var tag = val.ToString();
            switch (tag)
            {
                case "Event":
                    CorrelateEvent(vcaInfo);
                    break;
                case "MetaData":
                    CorrelateMetadata(vcaInfo);
                    break;
                case "Project":
                    CorrelateProject(vcaInfo);
                    break;
                case "Rule":
                    CorrelateRule(vcaInfo);
                    break;
            }
        }

        private void CorrelateEvent(Dictionary<string, object> eventContent)
        {
            // A null result from Create drops the entry; the other Correlate methods follow the
            // same rule.
            var item = Event.Create(eventContent);
            if (item != null)
            {
                Events.Add(item);
            }
        }

        private void CorrelateProject(Dictionary<string, object> projectContent)
        {
            var item = Project.Create(projectContent);
            if (item != null)
            {
                Events.Add(item);
            }
        }

        private void CorrelateMetadata(Dictionary<string, object> metadataContent)
        {
            var item = MetaData.Create(metadataContent);
            if (item != null)
            {
                Events.Add(item);
            }
        }

        private void CorrelateRule(Dictionary<string, object> ruleContent)
        {
            var item = Rule.Create(ruleContent);
            if (item != null)
            {
                Events.Add(item);
            }
        }

        public bool IsValid()
        {
            return Events.Count != 0;
        }
    }
}
