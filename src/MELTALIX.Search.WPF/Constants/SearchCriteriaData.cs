/*
 * The object types a deep search looks for, as the filter and the results name them.
 */
using System.Collections.Generic;

namespace MELTALIX.Search.WPF.Constants
{
    public static class SearchCriteriaData
    {
        public static readonly IReadOnlyList<string> Objects = new[] { "Human", "Vehicle" };
    }
}
