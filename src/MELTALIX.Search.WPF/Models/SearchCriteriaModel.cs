/*
 * The criteria of one search. ToString gives the filter text that the queries receive: the
 * criteria as JSON.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace MELTALIX.Search.WPF.Models
{
    public class SearchCriteriaModel
    {
        public List<string> Cameras { get; set; } = new List<string>();
        public string Object { get; set; }
        public bool IsReidSearch { get; set; }
        public ReidSearchCriteria ReidSearchCriteria { get; set; }

        public override string ToString()
        {
            return new JavaScriptSerializer().Serialize(this);
        }
    }
}
