// Stand-in of the Genetec Security Center SDK: report queries answered from the in-memory engine.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Queries.Video;

namespace Genetec.Sdk
{
    public class ReportManager
    {
        private readonly Engine m_engine;
        private readonly Dictionary<Guid, (Guid Role, Func<CustomQuery, DataTable> Handler)> m_customReports = new Dictionary<Guid, (Guid, Func<CustomQuery, DataTable>)>();

        internal ReportManager(Engine engine) { m_engine = engine; }

        public ReportQuery CreateReportQuery(ReportType reportType)
        {
            switch (reportType)
            {
                case ReportType.EntityConfiguration:
                    return new EntityConfigurationQuery(m_engine);
                case ReportType.Custom:
                    return new CustomQuery(m_engine);
                default:
                    return new VideoThumbnailQuery(m_engine);
            }
        }

        /// <summary>
        /// Lets a role answer the custom report queries of a report.
        /// </summary>
        public void AddCustomReportHandler(Guid role, Guid customReportId, Func<CustomQuery, DataTable> handler)
        {
            lock (m_customReports)
            {
                m_customReports[customReportId] = (role, handler);
            }
        }

        /// <summary>
        /// Hands the query to the role that answers its report; a query for a given role only to that role.
        /// </summary>
        internal DataTable RunCustomReport(CustomQuery query)
        {
            (Guid Role, Func<CustomQuery, DataTable> Handler) report;
            lock (m_customReports)
            {
                if (!m_customReports.TryGetValue(query.CustomReportId, out report) || (query.Role != Guid.Empty && query.Role != report.Role))
                {
                    throw new InvalidOperationException($"No role answers report {query.CustomReportId}.");
                }
            }
            return report.Handler(query);
        }
    }

    public class QueryCompletedEventArgs : EventArgs
    {
        internal QueryCompletedEventArgs(DataTable data) { Data = data; }

        public DataTable Data { get; }
    }

    public abstract class ReportQuery
    {
        protected ReportQuery(Engine engine) { Engine = engine; }

        protected Engine Engine { get; }

        public IAsyncResult BeginQuery(AsyncCallback callback, object state)
        {
            var query = Task.Factory.StartNew(_ => new QueryCompletedEventArgs(Run()), state);
            if (callback != null)
            {
                query.ContinueWith(callback.Invoke);
            }
            return query;
        }

        public QueryCompletedEventArgs EndQuery(IAsyncResult result)
        {
            return ((Task<QueryCompletedEventArgs>)result).GetAwaiter().GetResult();
        }

        protected abstract DataTable Run();
    }
}

namespace Genetec.Sdk.Queries
{
    /// <summary>
    /// A query of a report that a role defines, answered by the handler that role registered.
    /// </summary>
    public class CustomQuery : ReportQuery
    {
        internal CustomQuery(Engine engine) : base(engine) { }

        public Guid CustomReportId { get; set; }

        /// <summary>
        /// The role that answers the query; Guid.Empty for the one that answers its report.
        /// </summary>
        public Guid Role { get; set; }

        public string FilterData { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public int MaximumResultCount { get; set; }

        public bool IsAscending { get; set; }

        protected override DataTable Run() => Engine.ReportManager.RunCustomReport(this);
    }

    public class EntityTypeFilter : List<EntityType>
    {
        public void Add(EntityType entityType, byte[] subTypes) => Add(entityType);
    }

    /// <summary>
    /// Lists the Guids of the engine's entities of the filtered types, a page at a time.
    /// </summary>
    public class EntityConfigurationQuery : ReportQuery
    {
        internal EntityConfigurationQuery(Engine engine) : base(engine) { }

        public EntityTypeFilter EntityTypeFilter { get; } = new EntityTypeFilter();

        public bool DownloadAllRelatedData { get; set; }

        public bool StrictResults { get; set; }

        public int Page { get; set; } = 1;

        public int PageSize { get; set; } = 1000;

        protected override DataTable Run()
        {
            var table = new DataTable();
            table.Columns.Add("Guid", typeof(Guid));
            foreach (var entity in EntityTypeFilter.SelectMany(Engine.GetEntities).Skip((Page - 1) * PageSize).Take(PageSize))
            {
                table.Rows.Add(entity.Guid);
            }
            return table;
        }
    }
}

namespace Genetec.Sdk.Queries.Video
{
    /// <summary>
    /// Gives the thumbnails recorded for the cameras inside the asked time ranges.
    /// </summary>
    public class VideoThumbnailQuery : ReportQuery
    {
        private readonly List<(Guid Camera, DateTime Start, DateTime End, int Count)> m_ranges = new List<(Guid, DateTime, DateTime, int)>();

        internal VideoThumbnailQuery(Engine engine) : base(engine) { }

        public List<Guid> Cameras { get; } = new List<Guid>();

        /// <summary>
        /// Asks for up to <paramref name="count"/> thumbnails of a camera between two UTC times; the stand-in does not resize them to <paramref name="width"/>.
        /// </summary>
        public void AddTimestampRange(Guid camera, DateTime start, DateTime end, int count, int width)
        {
            m_ranges.Add((camera, start, end, count));
        }

        protected override DataTable Run()
        {
            var table = new DataTable();
            table.Columns.Add("Thumbnail", typeof(byte[]));
            foreach (var range in m_ranges.Where(range => Cameras.Contains(range.Camera)))
            {
                foreach (var thumbnail in Engine.GetThumbnails(range.Camera, range.Start, range.End).Take(range.Count))
                {
                    table.Rows.Add(thumbnail);
                }
            }
            return table;
        }
    }
}
