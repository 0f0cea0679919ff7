// Stand-in for the Kendo UI server library (not served here): applies a data source request
// (filter, then sort, then page) to a list of items.
using System.Globalization;
using System.Reflection;
using Kendo.Mvc.UI;

namespace Kendo.Mvc.Extensions
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// Filters the items, counts them (Total), sorts them and takes the requested page
        /// (all of them when PageSize is 0).
        /// </summary>
        public static DataSourceResult ToDataSourceResult<T>(this IEnumerable<T> enumerable, DataSourceRequest request)
        {
            IEnumerable<T> items = enumerable ?? Enumerable.Empty<T>();
            foreach (FilterDescriptor filter in request?.Filters ?? new List<FilterDescriptor>())
            {
                FilterDescriptor current = filter;
                items = items.Where(item => Matches(item, current));
            }
            List<T> filtered = items.ToList();

            IEnumerable<T> sorted = filtered;
            IOrderedEnumerable<T> ordered = null;
            foreach (SortDescriptor sort in request?.Sorts ?? new List<SortDescriptor>())
            {
                Func<T, object> key = item => ReadMember(item, sort.Member);
                bool descending = sort.SortDirection == ListSortDirection.Descending;
                ordered = ordered == null
                    ? (descending ? sorted.OrderByDescending(key, Comparer<object>.Default) : sorted.OrderBy(key, Comparer<object>.Default))
                    : (descending ? ordered.ThenByDescending(key, Comparer<object>.Default) : ordered.ThenBy(key, Comparer<object>.Default));
            }
            if (ordered != null)
            {
                sorted = ordered;
            }

            if (request != null && request.PageSize > 0)
            {
                sorted = sorted.Skip((Math.Max(request.Page, 1) - 1) * request.PageSize).Take(request.PageSize);
            }

            // This stub returns only Data and Total, after filtering, sorting and paging. Kendo's
            // own ToDataSourceResult also applies any grouping and aggregates that the request
            // asks for, and fills the matching parts of the result.
            return new DataSourceResult { Data = sorted.ToList(), Total = filtered.Count };
        }

        private static bool Matches(object item, FilterDescriptor filter)
        {
            if (filter.Filters != null)
            {
                return filter.LogicalOperator == "or"
                    ? filter.Filters.Any(f => Matches(item, f))
                    : filter.Filters.All(f => Matches(item, f));
            }

            object value = ReadMember(item, filter.Member);
            switch (filter.Operator)
            {
                case "isnull": return value == null;
                case "isnotnull": return value != null;
                case "isempty": return value is string s1 && s1.Length == 0;
                case "isnotempty": return !(value is string s2 && s2.Length == 0);
                case "isnullorempty": return string.IsNullOrEmpty(value?.ToString());
                case "isnotnullorempty": return !string.IsNullOrEmpty(value?.ToString());
            }

            object wanted = ConvertTo(filter.Value, value?.GetType());
            if (value is string text)
            {
                string other = wanted?.ToString() ?? "";
                switch (filter.Operator)
                {
                    case "contains": return text.Contains(other, StringComparison.OrdinalIgnoreCase);
                    case "doesnotcontain": return !text.Contains(other, StringComparison.OrdinalIgnoreCase);
                    case "startswith": return text.StartsWith(other, StringComparison.OrdinalIgnoreCase);
                    case "endswith": return text.EndsWith(other, StringComparison.OrdinalIgnoreCase);
                }
            }

            int order = value is string a && wanted is string b
                ? string.Compare(a, b, StringComparison.OrdinalIgnoreCase)
                : Comparer<object>.Default.Compare(value, wanted);
            switch (filter.Operator)
            {
                case "eq": return order == 0;
                case "neq": return order != 0;
                case "lt": return order < 0;
                case "lte": return order <= 0;
                case "gt": return order > 0;
                case "gte": return order >= 0;
                default: throw new NotSupportedException("Filter operator " + filter.Operator);
            }
        }

        /// <summary>Gives the filter value the type of the member it is compared with.</summary>
        private static object ConvertTo(object value, Type type)
        {
            if (value == null || type == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return value is string name ? Enum.Parse(type, name, true) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(DateTime) && value is string date)
            {
                return DateTime.Parse(date, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Reads a property (or a dotted path of properties) by name, ignoring case.</summary>
        private static object ReadMember(object item, string member)
        {
            object current = item;
            foreach (string name in member.Split('.'))
            {
                if (current == null)
                {
                    return null;
                }
                PropertyInfo property = current.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new ArgumentException("No member " + member + " on " + item.GetType().Name);
                current = property.GetValue(current);
            }
            return current;
        }
    }
}
