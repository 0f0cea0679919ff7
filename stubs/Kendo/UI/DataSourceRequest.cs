// Stand-in for the Kendo UI server library (not served here): a data source's request (page, page size,
// sort and filter, as the widgets' "aspnetmvc-ajax" transport sends them) and the binder that reads it.
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Kendo.Mvc.UI
{
    /// <summary>What a data source asks for: page (from 1), page size (0 = all), sort and filter.</summary>
    public class DataSourceRequest
    {
        public int Page { get; set; } = 1;

        public int PageSize { get; set; }

        public IList<SortDescriptor> Sorts { get; set; } = new List<SortDescriptor>();

        /// <summary>
        /// Filters holds this stub's own FilterDescriptor, which keeps the operator as a lower-case
        /// string and joins and/or groups through its own Filters list. Kendo's list holds
        /// IFilterDescriptor items instead: a FilterDescriptor with a FilterOperator enum, or a
        /// CompositeFilterDescriptor for joined filters.
        /// </summary>
        public IList<FilterDescriptor> Filters { get; set; } = new List<FilterDescriptor>();
    }

    public enum ListSortDirection
    {
        Ascending,
        Descending
    }

    /// <summary>Sort by one member.</summary>
    public class SortDescriptor
    {
        public string Member { get; set; }

        public ListSortDirection SortDirection { get; set; }

        /// <summary>Reads "Member-asc~Other-desc".</summary>
        public static List<SortDescriptor> Parse(string text)
        {
            var sorts = new List<SortDescriptor>();
            foreach (string part in (text ?? "").Split('~', StringSplitOptions.RemoveEmptyEntries))
            {
                int dash = part.LastIndexOf('-');
                string member = dash < 0 ? part : part.Substring(0, dash);
                string direction = dash < 0 ? "asc" : part.Substring(dash + 1);
                sorts.Add(new SortDescriptor
                {
                    Member = member,
                    SortDirection = direction.Equals("desc", StringComparison.OrdinalIgnoreCase) ? ListSortDirection.Descending : ListSortDirection.Ascending
                });
            }
            return sorts;
        }
    }

    /// <summary>
    /// One filter: either Member Operator Value, or, when Filters is set, several filters joined by
    /// LogicalOperator ("and"/"or").
    /// </summary>
    public class FilterDescriptor
    {
        public string Member { get; set; }

        public string Operator { get; set; }

        public object Value { get; set; }

        public string LogicalOperator { get; set; }

        public List<FilterDescriptor> Filters { get; set; }

        private static readonly string[] NoValueOperators = { "isnull", "isnotnull", "isempty", "isnotempty", "isnullorempty", "isnotnullorempty" };

        /// <summary>Reads "Member~op~value~and~(Other~op~value~or~Other~op~value)".</summary>
        public static List<FilterDescriptor> Parse(string text)
        {
            var result = new List<FilterDescriptor>();
            if (string.IsNullOrWhiteSpace(text))
            {
                return result;
            }
            var tokens = Tokenize(text);
            int position = 0;
            FilterDescriptor filter = ParseOr(tokens, ref position);
            if (position != tokens.Count)
            {
                throw new FormatException("Unexpected text in filter: " + text);
            }
            // A top-level "and" is handed on as a list of filters that all must match.
            if (filter.Filters != null && filter.LogicalOperator == "and")
            {
                result.AddRange(filter.Filters);
            }
            else
            {
                result.Add(filter);
            }
            return result;
        }

        private static FilterDescriptor ParseOr(List<object> tokens, ref int position)
        {
            return ParseJoined(tokens, ref position, "or", ParseAnd);
        }

        private static FilterDescriptor ParseAnd(List<object> tokens, ref int position)
        {
            return ParseJoined(tokens, ref position, "and", ParsePrimary);
        }

        private delegate FilterDescriptor Parser(List<object> tokens, ref int position);

        private static FilterDescriptor ParseJoined(List<object> tokens, ref int position, string logical, Parser next)
        {
            var parts = new List<FilterDescriptor> { next(tokens, ref position) };
            while (position < tokens.Count && tokens[position] is string word && word.Equals(logical, StringComparison.OrdinalIgnoreCase))
            {
                position++;
                parts.Add(next(tokens, ref position));
            }
            return parts.Count == 1 ? parts[0] : new FilterDescriptor { LogicalOperator = logical, Filters = parts };
        }

        private static FilterDescriptor ParsePrimary(List<object> tokens, ref int position)
        {
            if (position >= tokens.Count)
            {
                throw new FormatException("Filter ends too early.");
            }
            if (tokens[position] is Paren { Open: true })
            {
                position++;
                FilterDescriptor inner = ParseOr(tokens, ref position);
                if (position >= tokens.Count || tokens[position] is not Paren { Open: false })
                {
                    throw new FormatException("Missing ) in filter.");
                }
                position++;
                return inner;
            }
            if (position + 1 >= tokens.Count)
            {
                throw new FormatException("Filter ends too early.");
            }
            var filter = new FilterDescriptor
            {
                Member = (string)tokens[position],
                Operator = ((string)tokens[position + 1]).ToLowerInvariant()
            };
            position += 2;
            if (!NoValueOperators.Contains(filter.Operator))
            {
                if (position >= tokens.Count)
                {
                    throw new FormatException("Filter value missing.");
                }
                filter.Value = tokens[position] is Literal literal ? literal.Value : ReadBareValue((string)tokens[position]);
                position++;
            }
            return filter;
        }

        private static object ReadBareValue(string word)
        {
            if (word == "null")
            {
                return null;
            }
            if (bool.TryParse(word, out bool flag))
            {
                return flag;
            }
            if (decimal.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal number))
            {
                return number;
            }
            return word;
        }

        private sealed class Paren
        {
            public bool Open;
        }

        private sealed class Literal
        {
            public object Value;
        }

        /// <summary>Splits at "~"; keeps quoted strings ('it''s') and datetime'...' whole; ( and ) are tokens.</summary>
        private static List<object> Tokenize(string text)
        {
            var tokens = new List<object>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '~')
                {
                    i++;
                }
                else if (c == '(' || c == ')')
                {
                    tokens.Add(new Paren { Open = c == '(' });
                    i++;
                }
                else if (c == '\'' || text.AsSpan(i).StartsWith("datetime'"))
                {
                    bool isDate = c != '\'';
                    i += isDate ? "datetime'".Length : 1;
                    var value = new StringBuilder();
                    while (true)
                    {
                        if (i >= text.Length)
                        {
                            throw new FormatException("Unclosed quote in filter.");
                        }
                        if (text[i] == '\'')
                        {
                            if (i + 1 < text.Length && text[i + 1] == '\'')
                            {
                                value.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        value.Append(text[i++]);
                    }
                    tokens.Add(new Literal { Value = isDate ? ReadDate(value.ToString()) : value.ToString() });
                }
                else
                {
                    int start = i;
                    while (i < text.Length && text[i] != '~' && text[i] != ')')
                    {
                        i++;
                    }
                    tokens.Add(text.Substring(start, i - start));
                }
            }
            return tokens;
        }

        /// <summary>Dates come as yyyy-MM-ddTHH-mm-ss (dashes in the time, since ":" is not sent).</summary>
        private static DateTime ReadDate(string text)
        {
            string[] formats = { "yyyy-MM-dd'T'HH-mm-ss", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd" };
            return DateTime.ParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }

    /// <summary>Binds a <see cref="DataSourceRequest"/> from the query or form fields page, pageSize, sort and filter.</summary>
    public class DataSourceRequestAttribute : ModelBinderAttribute
    {
        public DataSourceRequestAttribute() : base(typeof(DataSourceRequestModelBinder))
        {
        }
    }

    public class DataSourceRequestModelBinder : IModelBinder
    {
        /// <summary>
        /// Only page, pageSize, sort and filter are read here. Kendo's binder also reads group and
        /// aggregate into the request's Groups and Aggregates, which this request type does not
        /// have.
        /// </summary>
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            var request = new DataSourceRequest();
            string Read(string key) => bindingContext.ValueProvider.GetValue(key).FirstValue;

            if (int.TryParse(Read("page"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int page) && page > 0)
            {
                request.Page = page;
            }
            if (int.TryParse(Read("pageSize"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int pageSize) && pageSize >= 0)
            {
                request.PageSize = pageSize;
            }
            request.Sorts = SortDescriptor.Parse(Read("sort"));
            try
            {
                request.Filters = FilterDescriptor.Parse(Read("filter"));
            }
            catch (FormatException e)
            {
                bindingContext.ModelState.AddModelError("filter", e.Message);
            }
            bindingContext.Result = ModelBindingResult.Success(request);
            return Task.CompletedTask;
        }
    }
}
