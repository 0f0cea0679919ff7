// Stand-in for the Kendo UI server library (not served here): the answer a data source reads.
using System.Collections;

namespace Kendo.Mvc.UI
{
    /// <summary>One page of items, the count of all items that passed the filters, and any errors.</summary>
    public class DataSourceResult
    {
        public IEnumerable Data { get; set; }

        public int Total { get; set; }

        public object Errors { get; set; }
    }
}
