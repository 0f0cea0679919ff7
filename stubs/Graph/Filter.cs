// Part of the Microsoft Graph stand-in: evaluates the OData $filter expressions that Graph clients send
// (eq ne gt ge lt le, and or not, parentheses, endswith/startswith, path/any(x:x eq ...), property paths a/b)
// against stored JSON objects. Property names and string equality compare without case, as Graph does.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GraphStandIn
{
    public sealed class Filter
    {
        private sealed record Scope(JsonNode Item, string Var, JsonNode VarValue);

        private static readonly Regex Token = new(@"'(?:[^']|'')*'|[(),]|[^\s(),]+");
        private readonly List<string> tokens;
        private int p;
        private readonly Func<Scope, bool> predicate;

        public Filter(string text)
        {
            tokens = Token.Matches(text).Select(m => m.Value).ToList();
            predicate = Or();
            if (p != tokens.Count) throw Invalid(text);
        }

        public bool Matches(JsonNode item) => predicate(new Scope(item, null, null));

        public bool UsesFunction(string name) => tokens.Any(t => t.Equals(name, StringComparison.OrdinalIgnoreCase));

        private static GraphError Invalid(string text) =>
            new(400, "BadRequest", "Invalid filter clause: " + text);

        private bool Next(string word)
        {
            if (p < tokens.Count && tokens[p].Equals(word, StringComparison.OrdinalIgnoreCase)) { p++; return true; }
            return false;
        }

        private string Take() => p < tokens.Count ? tokens[p++] : throw Invalid(string.Join(" ", tokens));

        private void Expect(string word)
        {
            if (!Next(word)) throw Invalid(string.Join(" ", tokens));
        }

        private Func<Scope, bool> Or()
        {
            var left = And();
            while (Next("or")) { var a = left; var b = And(); left = s => a(s) || b(s); }
            return left;
        }

        private Func<Scope, bool> And()
        {
            var left = Not();
            while (Next("and")) { var a = left; var b = Not(); left = s => a(s) && b(s); }
            return left;
        }

        private Func<Scope, bool> Not()
        {
            if (Next("not")) { var x = Not(); return s => !x(s); }
            return Atom();
        }

        private Func<Scope, bool> Atom()
        {
            if (Next("(")) { var inner = Or(); Expect(")"); return inner; }
            string name = Take();
            if (Next("("))
            {
                int slash = name.LastIndexOf('/');
                string function = name[(slash + 1)..].ToLowerInvariant();
                if (function is "any" or "all")
                {
                    string path = name[..slash];
                    string lambda = tokens[p];
                    int colon = lambda.IndexOf(':');
                    if (colon < 0) throw Invalid(lambda);
                    string variable = lambda[..colon];
                    tokens[p] = lambda[(colon + 1)..];
                    var body = Or();
                    Expect(")");
                    return s => Resolve(s, path) is JsonArray a && (function == "any"
                        ? a.Any(e => body(s with { Var = variable, VarValue = e }))
                        : a.All(e => body(s with { Var = variable, VarValue = e })));
                }
                var args = new List<Func<Scope, object>> { Operand() };
                while (Next(",")) args.Add(Operand());
                Expect(")");
                return function switch
                {
                    "endswith" => s => Text(args[0](s))?.EndsWith(Text(args[1](s)) ?? "\0", StringComparison.OrdinalIgnoreCase) == true,
                    "startswith" => s => Text(args[0](s))?.StartsWith(Text(args[1](s)) ?? "\0", StringComparison.OrdinalIgnoreCase) == true,
                    _ => throw new GraphError(400, "Request_UnsupportedQuery", "Unsupported Query: " + name)
                };
            }
            var left = Path(name);
            // Only the six comparison operators are read here. The Graph form "id in ('a','b')",
            // which Microsoft Graph accepts, is not parsed: "(" becomes a path operand, tokens are
            // left over, and the constructor throws a 400 Invalid filter clause error.
            string op = Take().ToLowerInvariant();
            var right = Operand();
            return s => Compare(left(s), op, right(s));
        }

        private Func<Scope, object> Operand()
        {
            string t = Take();
            if (t.StartsWith('\'')) { string v = t[1..^1].Replace("''", "'"); return _ => v; }
            if (t.Equals("true", StringComparison.OrdinalIgnoreCase)) return _ => true;
            if (t.Equals("false", StringComparison.OrdinalIgnoreCase)) return _ => false;
            if (t.Equals("null", StringComparison.OrdinalIgnoreCase)) return _ => null;
            if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return _ => d;
            return Path(t);
        }

        private static Func<Scope, object> Path(string path) => s => Primitive(Resolve(s, path));

        private static JsonNode Resolve(Scope s, string path)
        {
            var parts = path.Split('/');
            JsonNode node = s.Item;
            int start = 0;
            if (s.Var != null && parts[0] == s.Var) { node = s.VarValue; start = 1; }
            for (int i = start; i < parts.Length && node != null; i++)
                node = node is JsonObject o ? o[parts[i]] : null;
            return node;
        }

        private static object Primitive(JsonNode node)
        {
            if (node is not JsonValue v) return node;
            if (v.TryGetValue(out string s)) return s;
            if (v.TryGetValue(out bool b)) return b;
            if (v.TryGetValue(out double d)) return d;
            return v.ToString();
        }

        private static string Text(object o) => o as string;

        private static bool Compare(object a, string op, object b)
        {
            int? order = null;
            if (a == null || b == null) order = a == null && b == null ? 0 : null;
            else if (a is string x && b is string y)
            {
                order = DateTime.TryParse(x, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var dx)
                    && DateTime.TryParse(y, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var dy)
                    ? dx.CompareTo(dy) : string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
            }
            else if (a is double m && b is double n) order = m.CompareTo(n);
            else if (a is bool c && b is bool e) order = c == e ? 0 : null;
            return op switch
            {
                "eq" => order == 0,
                "ne" => order != 0,
                "gt" => order > 0,
                "ge" => order >= 0,
                "lt" => order < 0,
                "le" => order <= 0,
                _ => throw new GraphError(400, "BadRequest", "Unknown operator " + op)
            };
        }
    }
}
