// Stand-in of the Genetec Security Center SDK: the entities that the in-memory engine holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Genetec.Sdk.Entities.Video;

namespace Genetec.Sdk.Entities
{
    public abstract class Entity
    {
        private string m_name;

        protected Entity(Guid guid, EntityType entityType, string name)
        {
            Guid = guid;
            EntityType = entityType;
            m_name = name;
        }

        public Guid Guid { get; }

        public EntityType EntityType { get; }

        public string Name { get => m_name; set => Set(ref m_name, value); }

        internal Engine Engine { get; set; }

        /// <summary>
        /// Changes a field and tells the engine, which raises EntitiesInvalidated.
        /// </summary>
        protected void Set<T>(ref T field, T value)
        {
            field = value;
            Engine?.OnEntityChanged(this);
        }
    }

    public class Camera : Entity
    {
        private State m_runningState = State.Running;

        public Camera(Guid guid, string name) : base(guid, EntityType.Camera, name) { }

        public BitmapSource Icon { get; set; }

        public BitmapSource Thumbnail { get; set; }

        public State RunningState { get => m_runningState; set => Set(ref m_runningState, value); }

        /// <summary>
        /// The role that records the camera.
        /// </summary>
        public Guid Owner { get; set; }

        public List<StreamUsage> StreamUsages { get; } = new List<StreamUsage>();

        /// <summary>
        /// The large flag is ignored and the same Icon comes back for both sizes, whereas the SDK
        /// picks a large or small icon by it.
        /// </summary>
        public BitmapSource GetIcon(bool large) => Icon;
    }

    public class StreamUsage
    {
        public Guid Stream { get; set; }
    }

    public class Role : Entity
    {
        private string m_specificConfiguration;

        public Role(Guid guid, string name, Guid subType) : base(guid, EntityType.Role, name)
        {
            SubType = subType;
        }

        public Guid SubType { get; }

        public string SpecificConfiguration { get => m_specificConfiguration; set => Set(ref m_specificConfiguration, value); }
    }
}

namespace Genetec.Sdk.Entities.Video
{
    public class VideoStream : Entity
    {
        public VideoStream(Guid guid, string name) : base(guid, EntityType.Stream, name) { }

        public List<VideoCompression> VideoCompressions { get; } = new List<VideoCompression>();
    }

    public class VideoCompression
    {
        public int ResolutionX { get; set; }

        public int ResolutionY { get; set; }
    }
}

namespace Genetec.Sdk.Entities.Utilities
{
    public static class SerializationHelper
    {
        public static string SerializeToString(object value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T DeserializeFromString<T>(string text)
        {
            using (var reader = new StringReader(text))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
