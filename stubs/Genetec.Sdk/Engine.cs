// Stand-in of the Genetec Security Center SDK, which no registry serves: a plain in-memory engine
// that a host program fills with entities and thumbnails. Only the members the project uses.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Genetec.Sdk.Entities;

namespace Genetec.Sdk
{
    /// <summary>
    /// Keeps entities in a dictionary keyed by Guid and each camera's thumbnails in a time-sorted
    /// list, raising EntitiesInvalidated on each add or change and EntitiesRemoved on removal;
    /// unlike the SDK, which loads entities from a Security Center server after logon, nothing here
    /// needs a connection, so lookups and queries work while IsConnected is false.
    /// </summary>
    public enum ApplicationType { SecurityDesk, Config }

    public enum EntityType { Camera, Role, Stream }

    public enum State { Running, Warning, NotRunning }

    public enum ReportType { EntityConfiguration, VideoSnapshots, VideoThumbnail, Custom }

    public interface IEngine
    {
        ReportManager ReportManager { get; }

        Entity GetEntity(Guid guid);
    }

    /// <summary>
    /// The SDK engine: the entities, thumbnails, requests and queries of one Security Center system.
    /// </summary>
    public class Engine : IEngine
    {
        private readonly ConcurrentDictionary<Guid, Entity> m_entities = new ConcurrentDictionary<Guid, Entity>();
        private readonly Dictionary<Guid, SortedList<DateTime, byte[]>> m_thumbnails = new Dictionary<Guid, SortedList<DateTime, byte[]>>();

        public Engine()
        {
            ReportManager = new ReportManager(this);
        }

        public LoginManager LoginManager { get; } = new LoginManager();

        public ReportManager ReportManager { get; }

        public RequestManager RequestManager { get; } = new RequestManager();

        public bool IsConnected => LoginManager.IsConnected;

        public event EventHandler<EntitiesInvalidatedEventArgs> EntitiesInvalidated;

        public event EventHandler<EntitiesRemovedEventArgs> EntitiesRemoved;

        public Entity GetEntity(Guid guid)
        {
            return m_entities.TryGetValue(guid, out var entity) ? entity : null;
        }

        public IEnumerable<Entity> GetEntities(EntityType type)
        {
            return m_entities.Values.Where(entity => entity.EntityType == type).ToList();
        }

        /// <summary>
        /// Adds an entity to the system, or replaces the one with its Guid.
        /// </summary>
        public T AddEntity<T>(T entity) where T : Entity
        {
            entity.Engine = this;
            m_entities[entity.Guid] = entity;
            OnEntityChanged(entity);
            return entity;
        }

        public void RemoveEntity(Guid guid)
        {
            if (m_entities.TryRemove(guid, out var entity))
            {
                EntitiesRemoved?.Invoke(this, new EntitiesRemovedEventArgs(new List<EntityUpdateInfo> { new EntityUpdateInfo(entity) }));
            }
        }

        /// <summary>
        /// Records a thumbnail of a camera at a UTC time, as the archiver would.
        /// </summary>
        public void AddThumbnail(Guid camera, DateTime time, byte[] image)
        {
            lock (m_thumbnails)
            {
                if (!m_thumbnails.TryGetValue(camera, out var thumbnails))
                {
                    m_thumbnails[camera] = thumbnails = new SortedList<DateTime, byte[]>();
                }
                thumbnails[time] = image;
            }
        }

        internal List<byte[]> GetThumbnails(Guid camera, DateTime start, DateTime end)
        {
            lock (m_thumbnails)
            {
                return m_thumbnails.TryGetValue(camera, out var thumbnails)
                    ? thumbnails.Where(thumbnail => thumbnail.Key >= start && thumbnail.Key <= end).Select(thumbnail => thumbnail.Value).ToList()
                    : new List<byte[]>();
            }
        }

        internal void OnEntityChanged(Entity entity)
        {
            EntitiesInvalidated?.Invoke(this, new EntitiesInvalidatedEventArgs(new List<EntityUpdateInfo> { new EntityUpdateInfo(entity) }));
        }
    }

    public class EntityUpdateInfo
    {
        public EntityUpdateInfo(Entity entity)
        {
            EntityGuid = entity.Guid;
            EntityType = entity.EntityType;
        }

        public Guid EntityGuid { get; }

        public EntityType EntityType { get; }
    }

    public class EntitiesInvalidatedEventArgs : EventArgs
    {
        public EntitiesInvalidatedEventArgs(List<EntityUpdateInfo> entities) { Entities = entities; }

        public List<EntityUpdateInfo> Entities { get; }
    }

    public class EntitiesRemovedEventArgs : EventArgs
    {
        public EntitiesRemovedEventArgs(List<EntityUpdateInfo> entities) { Entities = entities; }

        public List<EntityUpdateInfo> Entities { get; }
    }

    public class EntityTypeCollection : List<EntityType>
    {
    }

    public class LoggedOnEventArgs : EventArgs
    {
    }

    public class LoggedOffEventArgs : EventArgs
    {
    }

    public class LoginManager
    {
        public bool IsConnected { get; private set; }

        public event EventHandler<LoggedOnEventArgs> LoggedOn;

        public event EventHandler<LoggedOffEventArgs> LoggedOff;

        /// <summary>
        /// Takes no server or credentials and cannot fail: it only sets IsConnected and raises
        /// LoggedOn, where the SDK logs on to a Directory server and can be refused.
        /// </summary>
        public void LogOn()
        {
            IsConnected = true;
            LoggedOn?.Invoke(this, new LoggedOnEventArgs());
        }

        public void LogOff()
        {
            IsConnected = false;
            LoggedOff?.Invoke(this, new LoggedOffEventArgs());
        }
    }

    /// <summary>
    /// Hands each request to the handler that its recipient registered for the request's type.
    /// </summary>
    public class RequestManager
    {
        private readonly ConcurrentDictionary<(Guid, Type), Func<object, object>> m_handlers = new ConcurrentDictionary<(Guid, Type), Func<object, object>>();

        public void AddRequestHandler<TRequest, TResponse>(Guid recipient, Func<TRequest, TResponse> handler)
        {
            m_handlers[(recipient, typeof(TRequest))] = request => handler((TRequest)request);
        }

        public TResponse SendRequest<TRequest, TResponse>(Guid recipient, TRequest request, TimeSpan timeout)
        {
            return SendRequestAsync<TRequest, TResponse>(recipient, request, timeout).GetAwaiter().GetResult();
        }

        public async Task<TResponse> SendRequestAsync<TRequest, TResponse>(Guid recipient, TRequest request, TimeSpan timeout)
        {
            if (!m_handlers.TryGetValue((recipient, typeof(TRequest)), out var handler))
            {
                throw new TimeoutException($"No answer to {typeof(TRequest).Name} from {recipient}.");
            }
            var answer = Task.Run(() => handler(request));
            if (await Task.WhenAny(answer, Task.Delay(timeout)).ConfigureAwait(false) != answer)
            {
                throw new TimeoutException($"No answer to {typeof(TRequest).Name} from {recipient} within {timeout}.");
            }
            return (TResponse)await answer.ConfigureAwait(false);
        }
    }
}

namespace Genetec.Sdk.Diagnostics.Logging.Core
{
    /// <summary>
    /// A logger of a class; the stand-in writes no log.
    /// </summary>
    public class Logger
    {
        public static Logger CreateClassLogger(Type type) => new Logger();
    }
}
