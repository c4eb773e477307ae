using System;
using System.Collections.Generic;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.ClientQuery
{
    /// <summary>
    /// Runs one search at a time. Each query gets a new GUID, told through OnCurrentQueryGuidChanged
    /// before its results; each result is passed to AddQueryResultAction with that GUID, and
    /// QueryEndedAction ends the query unless it was cancelled.
    /// </summary>
    public abstract class QueryManagerBase
    {
        private Guid _currentQueryGuid;

        public Action<Guid> OnCurrentQueryGuidChanged { get; set; }
        public Action QueryEndedAction { get; set; }
        public Action<Guid, SearchResultModel> AddQueryResultAction { get; set; }

        public bool IsAscending { get; set; }
        public Guid PluginGuid { get; set; }
        /// <summary>
        /// The feature string of each camera, by camera GUID.
        /// </summary>
        public Dictionary<string, string> CameraFeatures { get; set; } = new Dictionary<string, string>();

        protected Guid CurrentQueryGuid
        {
            get { return _currentQueryGuid; }
            set
            {
                _currentQueryGuid = value;
                OnCurrentQueryGuidChanged?.Invoke(value);
            }
        }

        public abstract void StartQuery(string filterData, DateTime startDateTime, DateTime endDateTime, int maximumResult);

        public void CancelQuery()
        {
            CurrentQueryGuid = Guid.Empty;
        }
    }
}
