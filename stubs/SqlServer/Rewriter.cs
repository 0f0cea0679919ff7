// SQL Server stand-in: rewrites the T-SQL forms the project's statements use into SQLite: [names],
// N'…', dbo./sys./INFORMATION_SCHEMA. names, TOP n, OFFSET … FETCH, OUTPUT INSERTED, string +,
// 'True'/'False' against bit columns, CONVERT/CAST, ISNULL, DATEADD …, @variables, @@ROWCOUNT,
// SCOPE_IDENTITY(), table hints, CREATE TABLE/INDEX, ALTER TABLE ADD, SELECT … INTO, simple MERGE.
namespace SqlServerStandIn;

public class RewriteCtx
{
	public readonly Scope Scope;
	public readonly List<(string, object)> Params = new();
	public bool Ddl;
	public RewriteCtx(Scope s) { Scope = s; }
}

public partial class Engine
{
	static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
	{ "NOLOCK", "HOLDLOCK", "ROWLOCK", "UPDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "XLOCK", "PAGLOCK", "NOWAIT", "READCOMMITTED", "READUNCOMMITTED", "SERIALIZABLE", "REPEATABLEREAD", "FORCESEEK", "INDEX" };

	static readonly HashSet<string> StringFuncs = new(StringComparer.OrdinalIgnoreCase)
	{ "FORMAT", "LEFT", "RIGHT", "SUBSTRING", "LTRIM", "RTRIM", "TRIM", "UPPER", "LOWER", "REPLACE", "CONCAT", "STUFF", "REPLICATE", "SPACE", "STR", "NEWID", "REVERSE", "DATENAME", "QUOTENAME", "CHAR", "NCHAR" };

	static readonly Dictionary<string, string> Renamed = new(StringComparer.OrdinalIgnoreCase)
	{ ["ISNULL"] = "ifnull", ["LEFT"] = "tsql_left", ["RIGHT"] = "tsql_right", ["SUBSTRING"] = "substr", ["SCOPE_IDENTITY"] = "last_insert_rowid", ["STRING_AGG"] = "group_concat", ["COUNT_BIG"] = "count", ["LEN"] = "tsql_len", ["CHAR"] = "char", ["NCHAR"] = "char" };

	/// <summary>A whole statement: DDL forms first, then the expression rewrite.</summary>
	string RewriteStatement(List<Tok> t, RewriteCtx ctx)
	{
		string a = t[0].K == TK.Word ? t[0].Upper : "", b = t.Count > 1 ? t[1].Upper : "";
		if (a == "CREATE" && b == "TABLE")
		{
			ctx.Ddl = true;
			int open = t.FindIndex(x => x.IsOp("("));
			string name = TableName(t.GetRange(2, open - 2), out bool temp);
			int close = Close(t, open);
			string created = temp ? "" : $"; INSERT OR REPLACE INTO _stub_created (name, create_date) VALUES ('{name[1..^1].Replace("\"\"", "\"").Replace("'", "''")}', getdate())";
			return $"CREATE {(temp ? "TEMP " : "")}TABLE {name} ({ColumnDefs(t.GetRange(open + 1, close - open - 1), out _)}){created}";
		}
		if (a == "CREATE" && t.Any(x => x.Is("INDEX")))
		{
			ctx.Ddl = true;
			bool unique = t.Take(4).Any(x => x.Is("UNIQUE"));
			int ix = t.FindIndex(x => x.Is("INDEX")), on = t.FindIndex(x => x.Is("ON")), open = t.FindIndex(on, x => x.IsOp("("));
			string cols = TSql.Join(t.GetRange(open + 1, Close(t, open) - open - 1));
			// IF NOT EXISTS makes a second CREATE INDEX with an existing name do nothing here,
			// while SQL Server raises an error when the table already has an index of that name.
			return $"CREATE {(unique ? "UNIQUE " : "")}INDEX IF NOT EXISTS {t[ix + 1].Sql} ON {TableName(t.GetRange(on + 1, open - on - 1), out _)} ({cols})";
		}
		if (a == "ALTER" && b == "TABLE")
		{
			ctx.Ddl = true;
			int add = t.FindIndex(x => x.Is("ADD"));
			// Only ALTER TABLE … ADD of plain columns passes. ALTER COLUMN, DROP COLUMN and ADD
			// CONSTRAINT/PRIMARY/FOREIGN/UNIQUE all raise error 40000 here, though SQL Server
			// accepts them.
			if (add < 0 || (add + 1 < t.Count && (t[add + 1].Is("CONSTRAINT") || t[add + 1].Is("PRIMARY") || t[add + 1].Is("FOREIGN") || t[add + 1].Is("UNIQUE"))))
				throw new SqlError(40000, "Only ALTER TABLE … ADD column is supported by the stand-in.");
			string name = TableName(t.GetRange(2, add - 2), out _);
			var defs = Parser.SplitComma(t.Skip(add + 1).ToList());
			return string.Join("; ", defs.Select(d => $"ALTER TABLE {name} ADD COLUMN {ColumnDefs(d, out _)}"));
		}
		if (a == "DROP" && (b == "PROCEDURE" || b == "PROC"))
		{
			ctx.Params.Add(("$n", t.Last().S));
			return "DELETE FROM _stub_procedures WHERE name = $n";
		}
		// Only the index name is kept, and the ON table part is dropped. SQL Server needs the
		// table to tell indexes apart, because its index names are per table.
		if (a == "DROP" && b == "INDEX") { ctx.Ddl = true; return "DROP INDEX " + t[2].Sql; }   // DROP INDEX name ON table
		if (a == "DROP") ctx.Ddl = true;
		// TRUNCATE becomes a plain DELETE. SQL Server's TRUNCATE TABLE also resets the identity
		// counter to its seed, but here the AUTOINCREMENT counter keeps counting from where it
		// was.
		if (a == "TRUNCATE") return "DELETE FROM " + TableName(t.Skip(2).ToList(), out _);
		if (a == "CREATE" && b == "VIEW")
		{
			ctx.Ddl = true;
			int asI = t.FindIndex(x => x.Is("AS"));
			return $"CREATE VIEW {TableName(t.GetRange(2, asI - 2), out _)} AS {Rewrite(t.Skip(asI + 1).ToList(), ctx)}";
		}
		if (a == "CREATE" || a == "ALTER") throw new SqlError(40000, $"CREATE/ALTER {b} is not supported by the stand-in.");
		int into = IntoIndex(t);
		if (a == "SELECT" && into > 0)
		{
			// SELECT … INTO #t FROM … → CREATE TABLE … AS SELECT …
			int from = t.FindIndex(into, x => x.Is("FROM"));
			var sel = t.Take(into).Concat(from > 0 ? t.Skip(from) : Enumerable.Empty<Tok>()).ToList();
			var target = t.GetRange(into + 1, (from > 0 ? from : t.Count) - into - 1);
			ctx.Ddl = true;
			string name = TableName(target, out bool temp);
			return $"CREATE {(temp ? "TEMP " : "")}TABLE {name} AS {Rewrite(sel, ctx)}";
		}
		return Rewrite(t, ctx);
	}

	static int IntoIndex(List<Tok> t)
	{
		int depth = 0;
		for (int i = 1; i < t.Count; i++)
		{
			if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
			else if (depth == 0 && t[i].Is("INTO")) return i;
			else if (depth == 0 && t[i].Is("FROM")) return -1;
		}
		return -1;
	}

	static int Close(List<Tok> t, int open)
	{
		int depth = 0;
		for (int i = open; i < t.Count; i++)
		{
			if (t[i].IsOp("(")) depth++;
			else if (t[i].IsOp(")") && --depth == 0) return i;
		}
		throw new SqlError(102, "Incorrect syntax: missing ')'.");
	}

	static string TableName(List<Tok> name, out bool temp)
	{
		var parts = name.Where(x => !x.IsOp(".")).ToList();
		string n = parts.Last().S;
		temp = n.StartsWith('#');
		return "\"" + n.Replace("\"", "\"\"") + "\"";
	}

	/// <summary>Column definitions of CREATE TABLE / DECLARE … TABLE / ALTER TABLE ADD, for SQLite.</summary>
	string ColumnDefs(List<Tok> body, out List<string> names)
	{
		names = new List<string>();
		var items = Parser.SplitComma(body);
		string identity = null;
		foreach (var it in items)
			if (it.Count > 0 && !IsConstraint(it[0]) && it.Any(x => x.Is("IDENTITY"))) identity = it[0].S;
		var outItems = new List<string>();
		foreach (var it in items)
		{
			if (it.Count == 0) continue;
			var x = it.Where(z => !z.Is("CLUSTERED") && !z.Is("NONCLUSTERED") && !z.Is("ROWGUIDCOL") && !z.Is("SPARSE")).ToList();
			x = StripWith(x);
			if (IsConstraint(x[0]))
			{
				if (identity != null && x.Any(z => z.Is("PRIMARY")) && x.Count(z => z.IsName && z.S.Equals(identity, StringComparison.OrdinalIgnoreCase)) == 1
					&& x.Count(z => z.IsName && !z.Is("CONSTRAINT") && !z.Is("PRIMARY") && !z.Is("KEY") && !z.Is("ASC") && !z.Is("DESC")) <= 2) continue;
				if (x[0].Is("INDEX")) continue;
				outItems.Add(TSql.Join(x));
				continue;
			}
			names.Add(x[0].S);
			var sb = new List<string> { "\"" + x[0].S + "\"" };
			int i = 1;
			// type: word [ ( args ) ]
			string type = "";
			if (i < x.Count && x[i].IsName) { type = x[i].S; i++; if (type.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i < x.Count && x[i].IsOp(".")) { type = x[i + 1].S; i += 2; } }
			if (i < x.Count && x[i].IsOp("("))
			{
				int c = Close(x, i);
				type += "(" + string.Join(",", x.GetRange(i + 1, c - i - 1).Where(z => !z.IsOp(",")).Select(z => z.Is("max") ? "-1" : z.S)) + ")";
				i = c + 1;
			}
			bool isIdentity = x[0].S == identity;
			var ct = ColType.Parse(type);
			sb.Add(isIdentity ? "INTEGER PRIMARY KEY AUTOINCREMENT" : type);
			bool collate = false;
			for (; i < x.Count; i++)
			{
				if (x[i].Is("IDENTITY")) { if (i + 1 < x.Count && x[i + 1].IsOp("(")) i = Close(x, i + 1); continue; }
				if (isIdentity && x[i].Is("PRIMARY")) { i++; continue; }
				if (x[i].Is("COLLATE")) { sb.Add("COLLATE NOCASE"); i++; collate = true; continue; }
				if (x[i].Is("NOT") && i + 2 < x.Count && x[i + 1].Is("FOR") && x[i + 2].Is("REPLICATION")) { i += 2; continue; }
				if (x[i].Is("DEFAULT"))
				{
					// DEFAULT expr: one token, a signed number, or a parenthesised group
					var expr = new List<Tok>();
					int j = i + 1;
					if (x[j].IsOp("(")) { int c = Close(x, j); expr = x.GetRange(j, c - j + 1); j = c; }
					else if (x[j].IsOp("-")) { expr = x.GetRange(j, 2); j++; }
					else if (j + 1 < x.Count && x[j + 1].IsOp("(")) { int c = Close(x, j + 1); expr = x.GetRange(j, c - j + 1); j = c; }
					else expr.Add(x[j]);
					var ctx = new RewriteCtx(new Scope());
					sb.Add("DEFAULT (" + Rewrite(expr, ctx) + ")");
					i = j;
					continue;
				}
				sb.Add(x[i].Sql);
			}
			if (!collate && ct != null && ct.Kind is Kind.String or Kind.Guid) sb.Add("COLLATE NOCASE");
			outItems.Add(string.Join(" ", sb));
		}
		return string.Join(", ", outItems);
	}

	static bool IsConstraint(Tok t) => t.Is("CONSTRAINT") || t.Is("PRIMARY") || t.Is("UNIQUE") || t.Is("FOREIGN") || t.Is("CHECK") || t.Is("INDEX");

	static List<Tok> StripWith(List<Tok> x)
	{
		var r = new List<Tok>();
		for (int i = 0; i < x.Count; i++)
		{
			if (x[i].Is("WITH") && i + 1 < x.Count && x[i + 1].IsOp("(")) { i = Close(x, i + 1); continue; }
			if (x[i].Is("ON") && i + 1 < x.Count && x[i + 1].S.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase)) { i++; continue; }
			r.Add(x[i]);
		}
		return r;
	}

	// ---- expressions and queries ----------------------------------------------------------------

	string Rewrite(List<Tok> input, RewriteCtx ctx)
	{
		var t = new List<Tok>(input);
		// names: dbo., sys., INFORMATION_SCHEMA., #temp
		for (int i = 0; i < t.Count; i++)
		{
			if (i + 1 < t.Count && t[i].IsName && t[i + 1].IsOp(".") && t[i].S.Equals("dbo", StringComparison.OrdinalIgnoreCase) && (i == 0 || !t[i - 1].IsOp(".")))
			{ t.RemoveRange(i, 2); i--; continue; }
			if (i + 2 < t.Count && t[i].IsName && t[i + 1].IsOp(".") && t[i + 2].IsName && (t[i].S.Equals("sys", StringComparison.OrdinalIgnoreCase) || t[i].S.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase)))
			{ t[i] = new Tok(TK.Word, t[i].S.ToLowerInvariant() + "_" + t[i + 2].S.ToLowerInvariant()); t.RemoveRange(i + 1, 2); continue; }
			if (t[i].K == TK.Word && t[i].S.StartsWith('#')) t[i] = new Tok(TK.Ident, t[i].S);
		}
		// table hints
		for (int i = 0; i < t.Count; i++)
		{
			if (t[i].Is("WITH") && i + 2 < t.Count && t[i + 1].IsOp("(") && Hints.Contains(t[i + 2].S)) { t.RemoveRange(i, Close(t, i + 1) - i + 1); i--; }
			else if (t[i].IsOp("(") && i + 2 < t.Count && Hints.Contains(t[i + 1].S) && t[i + 2].IsOp(")") && i > 0 && t[i - 1].IsName && !Renamed.ContainsKey(t[i - 1].S)) { t.RemoveRange(i, 3); i--; }
		}
		// DELETE t WHERE → DELETE FROM t; INSERT t → INSERT INTO t
		if (t.Count > 1 && t[0].Is("DELETE") && !t[1].Is("FROM")) t.Insert(1, new Tok(TK.Word, "FROM"));
		if (t.Count > 1 && t[0].Is("INSERT") && !t[1].Is("INTO")) t.Insert(1, new Tok(TK.Word, "INTO"));
		UpdateFrom(t);
		Top(t);
		OffsetFetch(t);
		SelectAliases(t);
		Output(t);
		Functions(t);
		Plus(t, ctx.Scope);
		BitLiterals(t);
		var sb = new System.Text.StringBuilder();
		for (int i = 0; i < t.Count; i++)
		{
			var x = t[i];
			if (x.K == TK.Var && i >= 2 && t[i - 1].IsOp("=") && t[i - 2].IsName && ColumnType(t[i - 2].S)?.Kind == Kind.Bit)
				sb.Append($"(CASE lower({VarSql(x.S, ctx)}) WHEN 'true' THEN 1 WHEN 'false' THEN 0 ELSE {VarSql(x.S, ctx)} END)");   // 'True'/'False' values against bit columns
			else if (x.K == TK.Var) sb.Append(VarSql(x.S, ctx));
			else if (x.K == TK.Num && x.S.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) sb.Append("X'").Append(x.S.Substring(2)).Append('\'');
			else if (x.Is("COLLATE") && i + 1 < t.Count) { sb.Append("COLLATE NOCASE"); i++; }
			else sb.Append(x.Sql);
			sb.Append(' ');
		}
		return sb.ToString();
	}

	string VarSql(string name, RewriteCtx ctx)
	{
		switch (name.ToUpperInvariant())
		{
			case "@@ROWCOUNT": return rowCount.ToString();
			case "@@IDENTITY": return "last_insert_rowid()";
			case "@@TRANCOUNT": return tranCount.ToString();
			// @@ERROR is always 0 here. SQL Server gives the error number of the last statement,
			// or 0 when it succeeded.
			case "@@ERROR": return "0";
			// @@SPID is the same fixed number on every connection. SQL Server gives each session
			// its own id.
			case "@@SPID": return "51";
			case "@@VERSION": return "'Microsoft SQL Server stand-in (SQLite)'";
			case "@@SERVERNAME": return "'SQLSTANDIN'";
		}
		// A @@ name not in the switch above, and not declared in the scope, raises error 40000
		// here. SQL Server would answer it.
		if (name.StartsWith("@@") && !ctx.Scope.Vars.ContainsKey(name)) throw new SqlError(40000, $"{name} is not supported by the stand-in.");
		var v = GetVar(ctx.Scope, name);
		if (v.Table != null) return $"temp.\"{v.Table}\"";
		string p = "@v_" + name.TrimStart('@').ToLowerInvariant();
		if (!ctx.Params.Any(x => x.Item1 == p)) ctx.Params.Add((p, v.Value));
		return p;
	}

	static void Top(List<Tok> t)
	{
		for (int i = 0; i < t.Count; i++)
		{
			if (!t[i].Is("SELECT")) continue;
			int k = i + 1;
			if (k < t.Count && (t[k].Is("DISTINCT") || t[k].Is("ALL"))) k++;
			if (k >= t.Count || !t[k].Is("TOP")) continue;
			List<Tok> n;
			int after;
			if (t[k + 1].IsOp("(")) { int c = Close(t, k + 1); n = t.GetRange(k + 2, c - k - 2); after = c + 1; }
			else { n = new List<Tok> { t[k + 1] }; after = k + 2; }
			// TOP … PERCENT raises error 40000. WITH TIES is skipped by the next line, so tied
			// rows past n are not returned, unlike SQL Server.
			if (after < t.Count && t[after].Is("PERCENT")) throw new SqlError(40000, "TOP … PERCENT is not supported by the stand-in.");
			if (after < t.Count && t[after].Is("WITH")) after += 2;
			t.RemoveRange(k, after - k);
			// end of this SELECT: closing parenthesis of its level, UNION at its level, or the end
			int depth = 0, j = k;
			for (; j < t.Count; j++)
			{
				if (t[j].IsOp("(")) depth++;
				else if (t[j].IsOp(")")) { if (depth == 0) break; depth--; }
				else if (depth == 0 && (t[j].Is("UNION") || t[j].Is("EXCEPT") || t[j].Is("INTERSECT") || t[j].IsOp(";"))) break;
			}
			t.InsertRange(j, new[] { new Tok(TK.Word, "LIMIT"), new Tok(TK.Op, "(") }.Concat(n).Append(new Tok(TK.Op, ")")));
		}
	}

	static void OffsetFetch(List<Tok> t)
	{
		int o = t.FindIndex(x => x.Is("OFFSET"));
		if (o < 0 || o + 2 >= t.Count || !(t[o + 2].Is("ROWS") || t[o + 2].Is("ROW"))) return;
		var offset = t[o + 1];
		int end = o + 3; Tok fetch = null;
		if (end + 4 < t.Count && t[end].Is("FETCH")) { fetch = t[end + 2]; end += 5; }
		t.RemoveRange(o, end - o);
		t.InsertRange(o, new[] { new Tok(TK.Word, "LIMIT"), fetch ?? new Tok(TK.Num, "-1"), new Tok(TK.Word, "OFFSET"), offset });
	}

	static void Output(List<Tok> t)
	{
		int o = -1, depth = 0;
		for (int i = 0; i < t.Count; i++)
		{
			if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
			else if (depth == 0 && t[i].Is("OUTPUT")) { o = i; break; }
		}
		if (o < 0) return;
		int end = o + 1; depth = 0;
		for (; end < t.Count; end++)
		{
			if (t[end].IsOp("(")) depth++; else if (t[end].IsOp(")")) depth--;
			else if (depth == 0 && (t[end].Is("VALUES") || t[end].Is("SELECT") || t[end].Is("FROM") || t[end].Is("WHERE") || t[end].Is("DEFAULT"))) break;
			else if (depth == 0 && t[end].Is("INTO")) throw new SqlError(40000, "OUTPUT … INTO is not supported by the stand-in.");
		}
		var cols = t.GetRange(o + 1, end - o - 1);
		t.RemoveRange(o, end - o);
		var ret = new List<Tok> { new(TK.Word, "RETURNING") };
		for (int i = 0; i < cols.Count; i++)
		{
			// Dropping the INSERTED./DELETED. prefixes turns OUTPUT into RETURNING. SQLite's
			// RETURNING on UPDATE reports the new values, so DELETED.col in an UPDATE yields the
			// changed value, where SQL Server gives the old one.
			if ((cols[i].Is("INSERTED") || cols[i].Is("DELETED")) && i + 1 < cols.Count && cols[i + 1].IsOp(".")) { i++; continue; }
			ret.Add(cols[i]);
		}
		t.AddRange(ret);
	}

	static void Functions(List<Tok> t)
	{
		for (int i = 0; i < t.Count - 1; i++)
		{
			if (t[i].K != TK.Word || !t[i + 1].IsOp("(")) continue;
			string f = t[i].Upper;
			if (i > 0 && t[i - 1].IsOp(".")) continue;
			if (f is "CONVERT" or "TRY_CONVERT" or "CAST" or "TRY_CAST")
			{
				int c = Close(t, i + 1);
				var args = Parser.SplitComma(t.GetRange(i + 2, c - i - 2));
				List<Tok> type, expr, style = null;
				if (f.EndsWith("CAST"))
				{
					var inner = t.GetRange(i + 2, c - i - 2);
					int asI = inner.FindLastIndex(x => x.Is("AS"));
					expr = inner.Take(asI).ToList(); type = inner.Skip(asI + 1).ToList();
				}
				else { type = args[0]; expr = args[1]; style = args.Count > 2 ? args[2] : null; }
				var repl = new List<Tok> { new(TK.Word, f.StartsWith("TRY") ? "tsql_tryconvert" : "tsql_convert"), new(TK.Op, "("), new(TK.Str, string.Join("", type.Select(x => x.S))), new(TK.Op, ",") };
				repl.AddRange(expr);
				if (style != null) { repl.Add(new Tok(TK.Op, ",")); repl.AddRange(style); }
				repl.Add(new Tok(TK.Op, ")"));
				t.RemoveRange(i, c - i + 1);
				t.InsertRange(i, repl);
				continue;
			}
			if (f is "DATEADD" or "DATEDIFF" or "DATEPART" or "DATENAME" or "DATEDIFF_BIG" && i + 2 < t.Count && t[i + 2].K == TK.Word)
				t[i + 2] = new Tok(TK.Str, t[i + 2].S.ToLowerInvariant());
			if (f == "OBJECT_ID")
			{
				int c = Close(t, i + 1);
				var args = Parser.SplitComma(t.GetRange(i + 2, c - i - 2));
				var repl = TSql.Tokenize("(SELECT object_id FROM sys_objects WHERE name = tsql_objname(").Concat(args[0]).ToList();
				repl.AddRange(TSql.Tokenize(") COLLATE NOCASE"));
				if (args.Count > 1) { repl.AddRange(TSql.Tokenize("AND type = trim(")); repl.AddRange(args[1]); repl.Add(new Tok(TK.Op, ")")); }
				repl.Add(new Tok(TK.Op, ")"));
				t.RemoveRange(i, c - i + 1);
				t.InsertRange(i, repl);
				continue;
			}
			if (f is "COLUMNPROPERTY" or "OBJECTPROPERTY" or "IDENT_SEED")
			{
				// answered from the catalog views; only the properties the project asks for
				int c = Close(t, i + 1);
				var args = Parser.SplitComma(t.GetRange(i + 2, c - i - 2));
				string prop = f != "IDENT_SEED" && args[^1].Count == 1 && args[^1][0].K == TK.Str ? args[^1][0].S.ToLowerInvariant() : "";
				List<Tok> Q(string a, List<Tok> x, string b, List<Tok> y = null, string z = "") =>
					TSql.Tokenize(a).Concat(x).Concat(TSql.Tokenize(b)).Concat(y ?? new List<Tok>()).Concat(TSql.Tokenize(z)).ToList();
				var repl = f switch
				{
					"COLUMNPROPERTY" when prop == "isidentity" => Q("(SELECT is_identity FROM sys_columns WHERE object_id = (", args[0], ") AND name = (", args[1], ") COLLATE NOCASE)"),
					"OBJECTPROPERTY" when prop == "istable" => Q("(SELECT CASE WHEN type = 'U' THEN 1 ELSE 0 END FROM sys_objects WHERE object_id = (", args[0], "))"),
					"IDENT_SEED" => Q("(SELECT CASE WHEN max(c.is_identity) = 1 THEN 1 END FROM sys_columns c JOIN sys_objects o ON o.object_id = c.object_id WHERE o.name = tsql_objname(", args[0], ") COLLATE NOCASE)"),
					_ => throw new SqlError(40000, $"{f} with this property is not supported by the stand-in.")
				};
				t.RemoveRange(i, c - i + 1);
				t.InsertRange(i, repl);
				continue;
			}
			if (f is "GETDATE" or "GETUTCDATE" && i + 4 < t.Count && t[i + 2].IsOp(")") && (t[i + 3].IsOp("-") || t[i + 3].IsOp("+")) && (t[i + 4].K == TK.Num || t[i + 4].IsName))
			{
				// GETDATE() - n: a number (or a column, t.column) added to a datetime counts days
				int n = t[i + 4].IsName && i + 6 < t.Count && t[i + 5].IsOp(".") && t[i + 6].IsName ? 3 : 1;
				var repl = TSql.Tokenize($"dateadd('day', {(t[i + 3].S == "-" ? "-" : "")}({string.Join("", t.GetRange(i + 4, n).Select(x => x.Sql))}), {f.ToLowerInvariant()}())");
				t.RemoveRange(i, 4 + n);
				t.InsertRange(i, repl);
				continue;
			}
			if (Renamed.TryGetValue(f, out var nn)) t[i] = new Tok(TK.Word, nn);
		}
	}

	/// <summary>T-SQL + between strings is concatenation: || in SQLite.</summary>
	void Plus(List<Tok> t, Scope scope)
	{
		var plus = new List<int>();
		for (int i = 0; i < t.Count; i++) if (t[i].IsOp("+")) plus.Add(i);
		if (plus.Count == 0) return;
		var stringy = new HashSet<int>();
		foreach (int p in plus)
			if (Stringy(t, p - 1, false, scope) || Stringy(t, p + 1, true, scope)) stringy.Add(p);
		// a chain a + b + c at one depth is all concatenation once one of them is
		bool changed = true;
		while (changed)
		{
			changed = false;
			foreach (int p in plus)
			{
				if (stringy.Contains(p)) continue;
				int next = NextPlusInChain(t, p), prev = plus.Where(q => q < p && NextPlusInChain(t, q) == p).DefaultIfEmpty(-1).First();
				if ((next >= 0 && stringy.Contains(next)) || (prev >= 0 && stringy.Contains(prev))) { stringy.Add(p); changed = true; }
			}
		}
		foreach (int p in stringy) t[p] = new Tok(TK.Op, "||");
	}

	static int NextPlusInChain(List<Tok> t, int p)
	{
		int depth = 0;
		for (int i = p + 1; i < t.Count; i++)
		{
			var x = t[i];
			if (x.IsOp("(")) depth++;
			else if (x.IsOp(")")) { if (depth == 0) return -1; depth--; }
			else if (depth == 0)
			{
				if (x.IsOp("+")) return i;
				if (x.K == TK.Op && !x.IsOp(".")) return -1;
				if (x.K == TK.Word && !(i + 1 < t.Count && t[i + 1].IsOp("(")) && !(i > 0 && t[i - 1].IsOp(".")) && !(i + 1 < t.Count && t[i + 1].IsOp("."))) return -1;
			}
		}
		return -1;
	}

	bool Stringy(List<Tok> t, int i, bool forward, Scope scope)
	{
		if (i < 0 || i >= t.Count) return false;
		var x = t[i];
		if (x.K == TK.Str) return true;
		if (x.K == TK.Var) return scope.Vars.TryGetValue(x.S, out var v) && ((v.Type != null && v.Type.IsStringLike) || v.Value is string);
		if (x.IsOp(")") && !forward)
		{
			int depth = 0, j = i;
			for (; j >= 0; j--) { if (t[j].IsOp(")")) depth++; else if (t[j].IsOp("(") && --depth == 0) break; }
			if (j > 0 && t[j - 1].K == TK.Word) return FuncStringy(t, j - 1, scope);
			return t.Skip(j).Take(i - j).Any(z => z.K == TK.Str || z.IsOp("||"));
		}
		if (x.IsOp("(") && forward)
		{
			int c = Close(t, i);
			return t.Skip(i).Take(c - i).Any(z => z.K == TK.Str || z.IsOp("||"));
		}
		if (x.K == TK.Word && forward && i + 1 < t.Count && t[i + 1].IsOp("(")) return FuncStringy(t, i, scope);
		if (x.IsName)
		{
			// a column: forward a.b, backward b (after a .)
			string col = x.S;
			if (forward && i + 2 < t.Count && t[i + 1].IsOp(".")) col = t[i + 2].S;
			var ct = ColumnType(col);
			return ct != null && ct.Kind is Kind.String or Kind.Guid;
		}
		return false;
	}

	bool FuncStringy(List<Tok> t, int f, Scope scope)
	{
		string name = t[f].S;
		if (StringFuncs.Contains(name) || name.Equals("tsql_left", StringComparison.OrdinalIgnoreCase) || name.Equals("tsql_right", StringComparison.OrdinalIgnoreCase) || name.Equals("substr", StringComparison.OrdinalIgnoreCase)) return true;
		if (name is "tsql_convert" or "tsql_tryconvert") { var ct = ColType.Parse(t[f + 2].S); return ct != null && ct.Kind == Kind.String; }
		if (name.Equals("ifnull", StringComparison.OrdinalIgnoreCase) || name.Equals("COALESCE", StringComparison.OrdinalIgnoreCase)) return Stringy(t, f + 2, true, scope);
		return false;
	}

	/// <summary>UPDATE t SET … FROM t [INNER] JOIN a ON c … [WHERE w]: SQLite's UPDATE … FROM takes neither the target
	/// nor join conditions on it, so UPDATE t SET … FROM a, … WHERE (c) AND … AND (w). Other joins stay as written.</summary>
	static void UpdateFrom(List<Tok> t)
	{
		if (t.Count < 4 || !t[0].Is("UPDATE") || !t[1].IsName) return;
		int depth = 0, from = -1, where = t.Count;
		for (int i = 2; i < t.Count; i++)
		{
			if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
			else if (depth == 0 && from < 0 && t[i].Is("FROM")) from = i;
			else if (depth == 0 && from > 0 && t[i].Is("WHERE")) { where = i; break; }
		}
		if (from < 0 || from + 1 >= t.Count || !t[from + 1].S.Equals(t[1].S, StringComparison.OrdinalIgnoreCase)) return;
		var items = new List<List<Tok>>(); var conds = new List<List<Tok>>();
		List<Tok> cur = null;
		depth = 0;
		for (int i = from + 2; i < where; i++)
		{
			if (depth == 0 && (t[i].Is("LEFT") || t[i].Is("RIGHT") || t[i].Is("FULL") || t[i].Is("CROSS") || t[i].Is("OUTER") || t[i].IsOp(",") || (cur == null && !t[i].Is("JOIN") && !t[i].Is("INNER")))) return;
			if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
			if (depth == 0 && t[i].Is("INNER")) continue;
			if (depth == 0 && t[i].Is("JOIN")) { items.Add(cur = new List<Tok>()); continue; }
			if (depth == 0 && t[i].Is("ON")) { conds.Add(cur = new List<Tok>()); continue; }
			cur.Add(t[i]);
		}
		if (where < t.Count) conds.Add(t.GetRange(where + 1, t.Count - where - 1));
		var r = t.GetRange(0, from);
		for (int i = 0; i < items.Count; i++) { r.Add(i == 0 ? new Tok(TK.Word, "FROM") : new Tok(TK.Op, ",")); r.AddRange(items[i]); }
		for (int i = 0; i < conds.Count; i++) { r.Add(new Tok(TK.Word, i == 0 ? "WHERE" : "AND")); r.Add(new Tok(TK.Op, "(")); r.AddRange(conds[i]); r.Add(new Tok(TK.Op, ")")); }
		t.Clear(); t.AddRange(r);
	}

	/// <summary>Select items written "alias = expression": expression AS alias.</summary>
	static void SelectAliases(List<Tok> t)
	{
		for (int s = 0; s < t.Count; s++)
		{
			if (!t[s].Is("SELECT")) continue;
			int depth = 0, start = s + 1 < t.Count && t[s + 1].Is("DISTINCT") ? s + 2 : s + 1;
			for (int i = start; i <= t.Count; i++)
			{
				bool end = i == t.Count || (depth == 0 && (t[i].Is("FROM") || t[i].Is("INTO") || t[i].Is("WHERE") || t[i].Is("UNION") || t[i].Is("ORDER") || t[i].Is("GROUP") || t[i].IsOp(")") || t[i].IsOp(";")));
				if (!end && t[i].IsOp("(")) { depth++; continue; }
				if (!end && t[i].IsOp(")")) { depth--; continue; }
				if (!end && (depth > 0 || !t[i].IsOp(","))) continue;
				if (i - start > 2 && t[start].IsName && t[start + 1].IsOp("="))
				{
					var alias = new Tok(TK.Ident, t[start].S);
					t.RemoveRange(start, 2);
					i -= 2;
					t.InsertRange(i, new[] { new Tok(TK.Word, "AS"), alias });
					i += 2;
				}
				if (end) break;
				start = i + 1;
			}
		}
	}

	/// <summary>'True'/'False' literals: 1/0, as SQL Server converts them for bit columns.</summary>
	static void BitLiterals(List<Tok> t)
	{
		for (int i = 0; i < t.Count; i++)
		{
			if (t[i].K != TK.Str) continue;
			// Every string literal equal to 'true' or 'false', ignoring case, becomes 1 or 0
			// anywhere in the statement, not only against bit columns. So WHERE name = 'True' on a
			// string column compares with 1 here, where SQL Server compares the text.
			if (t[i].S.Equals("true", StringComparison.OrdinalIgnoreCase)) t[i] = new Tok(TK.Num, "1");
			else if (t[i].S.Equals("false", StringComparison.OrdinalIgnoreCase)) t[i] = new Tok(TK.Num, "0");
		}
	}

	/// <summary>Result column types named by the select list: CONVERT/CAST, COUNT, ISNULL(col …), variables.</summary>
	Dictionary<string, ColType> SelectHints(List<Tok> t, Scope scope)
	{
		var hints = new Dictionary<string, ColType>(StringComparer.OrdinalIgnoreCase);
		int s = -1, depth = 0;
		for (int i = 0; i < t.Count; i++)
		{
			if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
			else if (depth == 0 && t[i].Is("SELECT")) { s = i; break; }
		}
		if (s < 0) return hints;
		int k = s + 1;
		if (k < t.Count && t[k].Is("DISTINCT")) k++;
		if (k < t.Count && t[k].Is("TOP")) k += t[k + 1].IsOp("(") ? Close(t, k + 1) - k + 1 : 2;
		int e = k; depth = 0;
		for (; e < t.Count; e++)
		{
			if (t[e].IsOp("(")) depth++; else if (t[e].IsOp(")")) depth--;
			else if (depth == 0 && (t[e].Is("FROM") || t[e].Is("INTO") || t[e].Is("WHERE") || t[e].Is("UNION") || t[e].Is("ORDER") || t[e].Is("GROUP"))) break;
		}
		foreach (var item in Parser.SplitComma(t.GetRange(k, e - k)))
		{
			if (item.Count < 2) { if (item.Count == 1 && item[0].K == TK.Var) Hint(hints, item[0].S.TrimStart('@'), item, scope); continue; }
			string alias; List<Tok> expr;
			if (item.Count > 2 && item[^2].Is("AS")) { alias = item[^1].S; expr = item.Take(item.Count - 2).ToList(); }
			else if (item[0].IsName && item[1].IsOp("=")) { alias = item[0].S; expr = item.Skip(2).ToList(); }
			else if (item[^1].IsName && !item[^2].IsOp(".") && (item[^2].IsOp(")") || item[^2].IsName || item[^2].K is TK.Var or TK.Str or TK.Num)) { alias = item[^1].S; expr = item.Take(item.Count - 1).ToList(); }
			else continue;
			Hint(hints, alias, expr, scope);
		}
		return hints;
	}

	void Hint(Dictionary<string, ColType> hints, string alias, List<Tok> expr, Scope scope)
	{
		if (expr.Count == 0) return;
		var f = expr[0];
		ColType h = null;
		if (expr.Count == 1 && f.K == TK.Var && scope.Vars.TryGetValue(f.S, out var v)) h = v.Type;
		else if (f.K == TK.Word && expr.Count > 2 && expr[1].IsOp("(") && Close(expr, 1) == expr.Count - 1)
		{
			string n = f.Upper;
			var inner = expr.GetRange(2, expr.Count - 3);
			if (n is "CONVERT" or "TRY_CONVERT") h = ColType.Parse(string.Join("", Parser.SplitComma(inner)[0].Select(x => x.S)));
			else if (n is "CAST" or "TRY_CAST") { int a = inner.FindLastIndex(x => x.Is("AS")); h = ColType.Parse(string.Join("", inner.Skip(a + 1).Select(x => x.S))); }
			else if (n is "COUNT") h = ColType.Of(Kind.Int);
			else if (n is "COUNT_BIG") h = ColType.Of(Kind.Int, 8);
			else if (n is "SCOPE_IDENTITY") h = new ColType { Kind = Kind.Decimal, Size = 17, Precision = 38, Scale = 0 };
			else if (n is "GETDATE" or "GETUTCDATE") h = ColType.Of(Kind.DateTime, 8);
			else if (n is "SYSDATETIME" or "SYSUTCDATETIME") h = ColType.Of(Kind.DateTime2, 8);
			else if (n is "SYSDATETIMEOFFSET" or "SWITCHOFFSET" or "TODATETIMEOFFSET") h = ColType.Of(Kind.DateTimeOffset, 10);
			else if (n is "EOMONTH") h = ColType.Of(Kind.Date, 3);
			else if (n is "ISNULL" or "COALESCE" or "MAX" or "MIN" or "SUM" or "DATEADD")
			{
				var args = Parser.SplitComma(inner);
				var first = (n == "DATEADD" ? args.ElementAtOrDefault(2) : args.FirstOrDefault()) ?? new List<Tok>();
				if (n == "DATEADD") h = ColType.Of(Kind.DateTime, 8);
				if (first.Count > 0 && first[^1].IsName && first.All(x => x.IsName || x.IsOp("."))) h = ColumnType(first[^1].S) ?? h;
				else if (first.Count > 0) { var sub = new Dictionary<string, ColType>(); Hint(sub, "x", first, scope); if (sub.TryGetValue("x", out var sh)) h = sh; }
			}
		}
		if (h != null) hints[alias] = h;
	}

	// ---- MERGE ----------------------------------------------------------------------------------

	long Merge(List<Tok> t, Scope scope)
	{
		var ctes = new Dictionary<string, (List<Tok> Table, List<Tok> Where)>(StringComparer.OrdinalIgnoreCase);
		int i = 0;
		if (t[0].Is("WITH"))
		{
			i = 1;
			while (true)
			{
				string name = t[i].S;
				if (!t[i + 1].Is("AS") || !t[i + 2].IsOp("(")) throw new SqlError(102, "Incorrect syntax near WITH.");
				int c = Close(t, i + 2);
				var body = t.GetRange(i + 3, c - i - 3);
				int from = body.FindIndex(x => x.Is("FROM")), where = body.FindIndex(x => x.Is("WHERE"));
				// A CTE used as a MERGE target must be SELECT * FROM one table with an optional
				// WHERE, or error 40000 is raised. SQL Server allows other updatable CTE forms.
				if (from < 0 || !body[1].IsOp("*")) throw new SqlError(40000, "MERGE into a CTE needs SELECT * FROM table [WHERE …] in the stand-in.");
				ctes[name] = (body.GetRange(from + 1, (where < 0 ? body.Count : where) - from - 1), where < 0 ? null : body.Skip(where + 1).ToList());
				i = c + 1;
				if (t[i].IsOp(",")) { i++; continue; }
				break;
			}
		}
		if (!t[i].Is("MERGE")) throw new SqlError(102, "Incorrect syntax near MERGE.");
		i++;
		if (t[i].Is("INTO")) i++;
		var target = new List<Tok>();
		while (!t[i].Is("USING") && !t[i].Is("AS") && !(t[i].Is("WITH") && t[i + 1].IsOp("(")) && !(target.Count > 0 && !target[^1].IsOp(".") && !t[i].IsOp(".")))
			target.Add(t[i++]);
		if (t[i].Is("WITH")) i = Close(t, i + 1) + 1;
		string alias = target[^1].S;
		if (t[i].Is("AS")) i++;
		if (!t[i].Is("USING")) { alias = t[i].S; i++; }
		i++; // USING
		List<Tok> source;
		if (t[i].IsOp("(")) { int c = Close(t, i); source = t.GetRange(i + 1, c - i - 1); i = c + 1; }
		else { source = TSql.Tokenize("SELECT * FROM"); while (!t[i].Is("AS") && !t[i].Is("ON") && !(t[i + 1].Is("ON"))) source.Add(t[i++]); source.Add(t[i++]); }
		if (t[i].Is("AS")) i++;
		string srcAlias = t[i++].S;
		if (!t[i].Is("ON")) throw new SqlError(102, "Incorrect syntax near MERGE … USING.");
		i++;
		int w0 = t.FindIndex(i, x => x.Is("WHEN"));
		var on = t.GetRange(i, w0 - i);
		var (baseTable, filter) = target.Count == 1 && ctes.TryGetValue(target[0].S, out var cte) ? cte : (target, null);

		var ctx = new RewriteCtx(scope);
		string T = Rewrite(baseTable, ctx), A = $"\"{alias}\"", S = $"\"{srcAlias}\"";
		string src = "ms_" + Interlocked.Increment(ref tempCounter);
		string F = filter == null ? "1" : Rewrite(filter, ctx);
		// The target rows as they stand before any action, so that one clause's change does not decide another's match.
		string inTarget = $"{A}.rowid IN (SELECT r FROM \"{src}_t\")";
		string onSql = Rewrite(on, ctx);
		var sqls = new List<string> { $"CREATE TEMP TABLE \"{src}\" AS {RewriteStatement(source, ctx)}", $"CREATE TEMP TABLE \"{src}_t\" AS SELECT rowid AS r FROM {T} WHERE {F}" };
		long count = 0;
		var counted = new List<int>();
		i = w0;
		while (i < t.Count && t[i].Is("WHEN"))
		{
			int next = t.FindIndex(i + 1, x => x.Is("WHEN"));
			if (next < 0) next = t.Count;
			var clause = t.GetRange(i, next - i);
			i = next;
			int then = clause.FindIndex(x => x.Is("THEN"));
			bool not = clause[1].Is("NOT");
			bool bySource = clause.Take(then).Any(x => x.Is("SOURCE"));
			int andI = clause.FindIndex(x => x.Is("AND"));
			string extra = andI > 0 && andI < then ? " AND (" + Rewrite(clause.GetRange(andI + 1, then - andI - 1), ctx) + ")" : "";
			var action = clause.Skip(then + 1).Where(x => !x.IsOp(";")).ToList();
			if (action[0].Is("UPDATE"))
			{
				var sets = Parser.SplitComma(action.Skip(2).ToList()).Select(a =>
				{
					int eq = a.FindIndex(x => x.IsOp("="));
					return $"\"{a[eq - 1].S}\" = {Rewrite(a.Skip(eq + 1).ToList(), ctx)}";
				});
				string where = not
					? $"NOT EXISTS (SELECT 1 FROM \"{src}\" AS {S} WHERE {onSql}) AND {inTarget}{extra}"
					: $"({onSql}) AND {inTarget}{extra}";
				sqls.Add(not ? $"UPDATE {T} AS {A} SET {string.Join(", ", sets)} WHERE {where}"
					: $"UPDATE {T} AS {A} SET {string.Join(", ", sets)} FROM \"{src}\" AS {S} WHERE {where}");
			}
			else if (action[0].Is("DELETE"))
			{
				sqls.Add(not
					? $"DELETE FROM {T} AS {A} WHERE NOT EXISTS (SELECT 1 FROM \"{src}\" AS {S} WHERE {onSql}) AND {inTarget}{extra}"
					: $"DELETE FROM {T} AS {A} WHERE EXISTS (SELECT 1 FROM \"{src}\" AS {S} WHERE ({onSql}){extra}) AND {inTarget}");
			}
			else if (action[0].Is("INSERT") && not && !bySource)
			{
				int v = action.FindIndex(x => x.Is("VALUES"));
				string cols = action[1].IsOp("(") ? "(" + Rewrite(action.GetRange(2, Close(action, 1) - 2), ctx) + ")" : "";
				int open = action.FindIndex(v, x => x.IsOp("("));
				string vals = Rewrite(action.GetRange(open + 1, Close(action, open) - open - 1), ctx);
				sqls.Add($"INSERT INTO {T} {cols} SELECT {vals} FROM \"{src}\" AS {S} WHERE NOT EXISTS (SELECT 1 FROM {T} AS {A} WHERE ({onSql}) AND {inTarget}){extra}");
			}
			else throw new SqlError(40000, "This MERGE clause is not supported by the stand-in.");
			counted.Add(sqls.Count - 1);
		}
		try
		{
			for (int k = 0; k < sqls.Count; k++)
			{
				using var c = Command(sqls[k], ctx);
				int n = c.ExecuteNonQuery();
				if (counted.Contains(k)) count += n;
			}
		}
		finally { Exec($"DROP TABLE IF EXISTS temp.\"{src}\""); Exec($"DROP TABLE IF EXISTS temp.\"{src}_t\""); }
		return count;
	}
}
