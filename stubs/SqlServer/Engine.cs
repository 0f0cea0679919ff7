// SQL Server stand-in: runs T-SQL batches, procedures and sp_executesql on an SQLite database file.
// Control flow (DECLARE, SET, IF, BEGIN … END, EXEC, RETURN, transactions, cursors) is run here; every other
// statement is rewritten to SQLite (Rewriter.cs) and its results are sent back as TDS tokens with the
// column types declared in the schema. What cannot be run comes back as an SQL error.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public class Var
{
	public ColType Type;
	public object Value = DBNull.Value;
	public string Table;   // table variables and table-valued parameters: the temp table holding the rows
}

public class Scope
{
	public readonly Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
	public bool InProc;
	public string ProcName = "";
	public readonly Dictionary<string, Cursor> Cursors = new(StringComparer.OrdinalIgnoreCase);
}

/// <summary>A cursor: its query, and once opened its rows (read at OPEN) and the next row to fetch.</summary>
public class Cursor
{
	public List<Tok> Query;
	public List<object[]> Rows;
	public int Pos;
}

public partial class Engine : IDisposable
{
	readonly SqliteConnection db;
	int tranCount;
	long rowCount;
	bool noCount;
	static long tempCounter;
	static int ddlVersion;
	int catalogVersion = -1;
	readonly Dictionary<string, Dictionary<string, string>> catalog = new(StringComparer.OrdinalIgnoreCase);
	public readonly List<string> Errors = new();

	class ReturnSignal : Exception { public object Value; }

	public Engine(string path)
	{
		db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false, DefaultTimeout = 60 }.ToString());
		db.Open();
		SqlServerStandIn.Functions.Register(db);
		Exec("PRAGMA journal_mode=WAL; PRAGMA busy_timeout=30000;");
		Exec("CREATE TABLE IF NOT EXISTS _stub_procedures (name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT)");
		Exec("CREATE TABLE IF NOT EXISTS _stub_types (name TEXT PRIMARY KEY COLLATE NOCASE, columns TEXT)");
		Exec("CREATE TABLE IF NOT EXISTS _stub_created (name TEXT PRIMARY KEY COLLATE NOCASE, create_date datetime)");
		Exec(SqlServerStandIn.Functions.CatalogViews);
	}

	public void Dispose() { try { db.Dispose(); } catch { } }

	void Exec(string sql)
	{
		using var c = db.CreateCommand(); c.CommandText = sql; c.ExecuteNonQuery();
	}

	// ---- requests -------------------------------------------------------------------------------

	public void RunBatch(string text, TokenWriter w)
	{
		var scope = new Scope();
		Run(() => Block(new Parser(TSql.Tokenize(text)).ParseAll(), scope, w), scope, w, false);
		w.Done(0xFD, 0, 0xC1, 0);
	}

	public void RunRpc(string proc, List<Param> ps, TokenWriter w)
	{
		var scope = new Scope { InProc = true };
		int status = 0;
		bool ok = Run(() =>
		{
			if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
			{
				string stmt = ps.Count > 0 ? (string)ps[0].Value : "";
				foreach (var p in ps.Skip(2)) Bind(scope, p);
				Block(new Parser(TSql.Tokenize(stmt)).ParseAll(), scope, w);
			}
			else
			{
				var def = LoadProc(proc);
				var args = new List<(string, object, Param)>();
				foreach (var p in ps) args.Add((p.Name == "" ? null : p.Name, p.Value, p));
				status = CallProc(def, args, w);
			}
		}, scope, w, true);
		// Output parameters of an RPC call are not sent back. The answer carries only the return
		// status, whereas SQL Server also sends a RETURNVALUE token with the value of each OUTPUT
		// parameter.
		if (ok) { w.Byte(0x79); w.I32(status); }
		w.Done(0xFE, ok ? 0 : 0x02, 0xE0, 0);
	}

	public void TransactionRequest(string kind, TokenWriter w)
	{
		try { Transaction(kind, w); }
		catch (Exception e) { Error(w, e, new Scope()); }
	}

	bool Run(Action a, Scope scope, TokenWriter w, bool rpc)
	{
		try { a(); return true; }
		catch (ReturnSignal) { return true; }
		catch (Exception e)
		{
			Error(w, e, scope);
			if (!rpc) w.Done(0xFD, 0x02 | 0x01, 0xC1, 0);
			return false;
		}
		finally
		{
			foreach (var v in scope.Vars.Values.Where(v => v.Table != null)) try { Exec($"DROP TABLE IF EXISTS temp.\"{v.Table}\""); } catch { }
		}
	}

	void Error(TokenWriter w, Exception e, Scope scope)
	{
		var (number, cls, msg) = MapError(e);
		Errors.Add($"Msg {number}: {msg}");
		w.Message(true, number, 1, cls, msg, scope.ProcName, 1);
	}

	static (int, byte, string) MapError(Exception e)
	{
		if (e is SqlError se) return (se.Number, se.Class, se.Message);
		string m = e is SqliteException sq ? sq.Message.Replace("SQLite Error " + sq.SqliteErrorCode + ": ", "").Trim('\'', ' ', '.') : e.Message;
		string After(string p) => m.Substring(m.IndexOf(p, StringComparison.Ordinal) + p.Length).Trim();
		if (m.Contains("UNIQUE constraint failed:"))
		{
			string col = After("UNIQUE constraint failed:"); string table = col.Split('.')[0];
			// Every UNIQUE failure is reported as 2627, with no constraint name and no duplicate
			// key value. SQL Server reports a violated unique index as 2601 and names the
			// constraint or index and the key.
			return (2627, 14, $"Violation of UNIQUE KEY constraint on {col}. Cannot insert duplicate key in object 'dbo.{table}'.");
		}
		if (m.Contains("NOT NULL constraint failed:"))
		{
			var parts = After("NOT NULL constraint failed:").Split('.');
			return (515, 16, $"Cannot insert the value NULL into column '{parts[^1]}', table 'dbo.{parts[0]}'; column does not allow nulls. INSERT fails.");
		}
		if (m.Contains("FOREIGN KEY constraint failed")) return (547, 16, "The statement conflicted with a FOREIGN KEY constraint.");
		if (m.Contains("no such table:")) return (208, 16, $"Invalid object name '{After("no such table:").Replace("main.", "")}'.");
		if (m.Contains("no such column:")) return (207, 16, $"Invalid column name '{After("no such column:")}'.");
		if (m.Contains("no such function:")) return (195, 16, $"'{After("no such function:")}' is not a recognized built-in function name.");
		if (m.Contains("already exists")) return (2714, 16, $"There is already an object named {m}.");
		if (m.Contains("syntax error")) return (102, 15, "Incorrect syntax: " + m + ".");
		if (e is FormatException or InvalidCastException or OverflowException) return (245, 16, "Conversion failed: " + m);
		return (40000, 16, "The SQL Server stand-in could not run this statement: " + m);
	}

	void Bind(Scope scope, Param p)
	{
		var v = new Var { Type = p.Type ?? ColType.Of(Kind.String, -1), Value = Values.ToStored(p.Value) };
		if (p.Table != null) v.Table = TvpTable(p.Table);
		scope.Vars[p.Name] = v;
	}

	string TvpTable(Tvp tvp)
	{
		string table = "tv_" + Interlocked.Increment(ref tempCounter);
		var cols = TypeColumns(tvp.TypeName);
		var names = new List<string>();
		for (int i = 0; i < tvp.Types.Count; i++) names.Add(i < cols.Count ? cols[i] : "C" + (i + 1));
		Exec($"CREATE TEMP TABLE \"{table}\" ({string.Join(", ", names.Select((n, i) => $"\"{n}\" {DeclOf(tvp.Types[i])}"))})");
		using var c = db.CreateCommand();
		c.CommandText = $"INSERT INTO temp.\"{table}\" VALUES ({string.Join(", ", names.Select((_, i) => "$p" + i))})";
		foreach (var row in tvp.Rows)
		{
			c.Parameters.Clear();
			for (int i = 0; i < row.Length; i++) c.Parameters.AddWithValue("$p" + i, row[i] ?? DBNull.Value);
			c.ExecuteNonQuery();
		}
		return table;
	}

	static string DeclOf(ColType t) => t.Kind switch
	{
		Kind.Int => t.Size == 8 ? "bigint" : "int",
		Kind.Bit => "bit", Kind.Float => "float", Kind.Decimal => $"decimal({t.Precision},{t.Scale})", Kind.Money => "money",
		Kind.DateTime => "datetime", Kind.DateTime2 => "datetime2", Kind.Date => "date", Kind.Time => "time", Kind.DateTimeOffset => "datetimeoffset",
		Kind.Guid => "uniqueidentifier COLLATE NOCASE", Kind.Binary => "varbinary(-1)", _ => "nvarchar(-1) COLLATE NOCASE"
	};

	List<string> TypeColumns(string typeName)
	{
		using var c = db.CreateCommand();
		c.CommandText = "SELECT columns FROM _stub_types WHERE name = $n";
		c.Parameters.AddWithValue("$n", typeName.Replace("dbo.", "", StringComparison.OrdinalIgnoreCase));
		return (c.ExecuteScalar() as string)?.Split(',').ToList() ?? new List<string>();
	}

	// ---- statements -----------------------------------------------------------------------------

	void Block(List<Stmt> body, Scope scope, TokenWriter w)
	{
		foreach (var s in body) Statement(s, scope, w);
	}

	void Statement(Stmt s, Scope scope, TokenWriter w)
	{
		switch (s)
		{
			case null: break;
			case NoOpStmt: break;
			case BlockStmt b: Block(b.Body, scope, w); break;
			case SqlStmt q: RunSql(q.T, scope, w); break;
			case IfStmt f:
				if (Truth(f.Cond, scope)) Statement(f.Then, scope, w);
				else Statement(f.Else, scope, w);
				break;
			case WhileStmt wh:
				for (int guard = 0; Truth(wh.Cond, scope); guard++)
				{
					// SQL Server sets no limit on WHILE iterations. This stub stops a loop with
					// error 40000 once its body has run 100001 times, so a loop that SQL Server
					// would finish after more iterations fails here.
					if (guard > 100000) throw new SqlError(40000, "WHILE loop ran too long in the stand-in.");
					Statement(wh.Body, scope, w);
				}
				break;
			case DeclareStmt d:
				foreach (var (name, type, init, tableDef) in d.Vars)
				{
					var v = new Var();
					if (tableDef != null)
					{
						v.Table = "tv_" + Interlocked.Increment(ref tempCounter);
						Exec($"CREATE TEMP TABLE \"{v.Table}\" ({ColumnDefs(tableDef, out _)})");
					}
					else
					{
						v.Type = ColType.Parse(type) ?? throw new SqlError(2715, $"Column, parameter, or variable: cannot find data type {type}.");
						if (init != null) v.Value = Coerce(Eval(init, scope), v.Type);
					}
					scope.Vars[name] = v;
				}
				break;
			case SetStmt set:
				if (set.Option != null)
				{
					// Of the SET options, only NOCOUNT has an effect in this stub. Every other
					// option, such as XACT_ABORT or ANSI_NULLS, is accepted and ignored, while SQL
					// Server applies it.
					if (set.Option.Count >= 2 && set.Option[0].Is("NOCOUNT")) noCount = set.Option[1].Is("ON");
					break;
				}
				{
					var v = GetVar(scope, set.Var);
					var expr = set.Op switch
					{
						"=" => set.Expr,
						"+=" => new List<Tok> { new(TK.Var, set.Var), new(TK.Op, "+") }.Concat(set.Expr).ToList(),
						"-=" => new List<Tok> { new(TK.Var, set.Var), new(TK.Op, "-") }.Concat(set.Expr).ToList(),
						_ => throw new SqlError(102, $"Incorrect syntax near '{set.Op}'.")
					};
					v.Value = Coerce(Eval(expr, scope), v.Type);
				}
				break;
			case ReturnStmt r:
				throw new ReturnSignal { Value = r.Expr.Count > 0 ? Eval(r.Expr, scope) : 0L };
			case ExecStmt e: RunExec(e, scope, w); break;
			case TranStmt tr: Transaction(tr.Kind, w); break;
			case PrintStmt p: w.Message(false, 0, 1, 0, Values.ToText(Eval(p.Expr, scope)) ?? "", scope.ProcName, 1); break;
			case RaiseStmt r:
			{
				var vals = r.Args.Select(a => Eval(a, scope)).ToList();
				if (r.Throw)
				{
					if (vals.Count == 0 && scope.Vars.TryGetValue("@@error_message", out var caught)) throw new SqlError(Convert.ToInt32(scope.Vars["@@error_number"].Value), Values.ToText(caught.Value));
					if (vals.Count < 2) throw new SqlError(40000, "THROW without arguments is not supported by the stand-in.");
					throw new SqlError(Convert.ToInt32(vals[0]), Values.ToText(vals[1]));
				}
				string msg = Values.ToText(vals[0]);
				int sev = vals.Count > 1 ? Convert.ToInt32(vals[1]) : 16;
				if (vals.Count > 3 && msg != null)
				{
					var args = vals.Skip(3).ToArray(); int ai = 0;
					// Only %s, %d and %i, with their flags and width, are substituted. SQL
					// Server's RAISERROR also takes precision, * widths and the types o, u, x and
					// X, which this stub leaves in the text as written. The state argument, the
					// third value, is ignored.
					msg = System.Text.RegularExpressions.Regex.Replace(msg, "%[-+ 0#]*\\d*[sdi]", _ => ai < args.Length ? Values.ToText(args[ai++]) : "");
				}
				w.Message(sev > 10, 50000, 1, (byte)sev, msg, scope.ProcName, 1);
				// In SQL Server, RAISERROR of severity 11 to 19 inside TRY passes control to the
				// CATCH block. This stub throws nothing here: the error goes to the client as a
				// message and the next statement runs, whether inside TRY or not.
				if (sev > 10) { w.Done(scope.InProc ? (byte)0xFF : (byte)0xFD, 0x03, 0xC1, 0); }
				break;
			}
			case TryStmt t:
				try { Statement(t.Try, scope, w); }
				catch (Exception ex) when (ex is not ReturnSignal)
				{
					var (n, _, m) = MapError(ex);
					scope.Vars["@@error_number"] = new Var { Type = ColType.Of(Kind.Int), Value = (long)n };
					scope.Vars["@@error_message"] = new Var { Type = ColType.Of(Kind.String, -1), Value = m };
					Statement(t.Catch, scope, w);
				}
				break;
			case CreateProcStmt cp:
			{
				using var c = db.CreateCommand();
				c.CommandText = "INSERT OR REPLACE INTO _stub_procedures (name, definition) VALUES ($n, $d)";
				c.Parameters.AddWithValue("$n", cp.Name); c.Parameters.AddWithValue("$d", cp.Text);
				c.ExecuteNonQuery();
				break;
			}
			case CursorStmt cs: RunCursor(cs, scope); break;
			case CreateTypeStmt ct:
			{
				var cols = Parser.SplitComma(ct.Columns).Where(x => x.Count > 0 && !x[0].Is("PRIMARY") && !x[0].Is("UNIQUE") && !x[0].Is("INDEX")).Select(x => x[0].S);
				using var c = db.CreateCommand();
				c.CommandText = "INSERT OR REPLACE INTO _stub_types (name, columns) VALUES ($n, $c)";
				c.Parameters.AddWithValue("$n", ct.Name); c.Parameters.AddWithValue("$c", string.Join(",", cols));
				c.ExecuteNonQuery();
				break;
			}
		}
	}

	void RunCursor(CursorStmt cs, Scope scope)
	{
		if (cs.Kind == "DECLARE") { scope.Cursors[cs.Name] = new Cursor { Query = cs.Query }; return; }
		if (!scope.Cursors.TryGetValue(cs.Name, out var cur)) throw new SqlError(16916, $"A cursor with the name '{cs.Name}' does not exist.");
		switch (cs.Kind)
		{
			case "OPEN":
			{
				var ctx = new RewriteCtx(scope);
				using var c = Command(RewriteStatement(cur.Query, ctx), ctx);
				using var r = c.ExecuteReader();
				cur.Rows = new List<object[]>(); cur.Pos = 0;
				while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); cur.Rows.Add(row); }
				break;
			}
			case "FETCH":
			{
				if (cur.Rows == null) throw new SqlError(16917, $"Cursor '{cs.Name}' is not open.");
				bool found = cur.Pos < cur.Rows.Count;
				if (found)
				{
					var row = cur.Rows[cur.Pos++];
					for (int i = 0; i < cs.Into.Count; i++) { var v = GetVar(scope, cs.Into[i]); v.Value = Coerce(i < row.Length ? row[i] : DBNull.Value, v.Type); }
				}
				scope.Vars["@@FETCH_STATUS"] = new Var { Type = ColType.Of(Kind.Int), Value = found ? 0L : -1L };
				break;
			}
			case "CLOSE": cur.Rows = null; break;
			case "DEALLOCATE": scope.Cursors.Remove(cs.Name); break;
		}
	}

	Var GetVar(Scope scope, string name) =>
		scope.Vars.TryGetValue(name, out var v) ? v : throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");

	void Transaction(string kind, TokenWriter w)
	{
		byte[] desc = BitConverter.GetBytes(1L);
		switch (kind)
		{
			case "BEGIN":
				if (tranCount++ == 0) { Exec("BEGIN"); w.EnvChange(8, desc, Array.Empty<byte>()); }
				break;
			case "COMMIT":
				if (tranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
				if (--tranCount == 0) { Exec("COMMIT"); w.EnvChange(9, Array.Empty<byte>(), desc); }
				break;
			case "ROLLBACK":
				if (tranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
				tranCount = 0; Exec("ROLLBACK"); w.EnvChange(10, Array.Empty<byte>(), desc);
				break;
			default: throw new SqlError(40000, "This transaction request is not supported by the stand-in.");
		}
	}

	// ---- procedures -----------------------------------------------------------------------------

	CreateProcStmt LoadProc(string name)
	{
		name = name.Trim('[', ']');
		if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name.Substring(4);
		using var c = db.CreateCommand();
		c.CommandText = "SELECT definition FROM _stub_procedures WHERE name = $n";
		c.Parameters.AddWithValue("$n", name.Replace("[", "").Replace("]", ""));
		string text = c.ExecuteScalar() as string ?? throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
		return (CreateProcStmt)new Parser(TSql.Tokenize(text)).ParseAll().Single();
	}

	int CallProc(CreateProcStmt def, List<(string Name, object Value, Param P)> args, TokenWriter w)
	{
		var scope = new Scope { InProc = true, ProcName = def.Name };
		for (int i = 0; i < def.Params.Count; i++)
		{
			var (pname, type, dflt, _) = def.Params[i];
			var ct = ColType.Parse(type);
			var found = args.FirstOrDefault(a => a.Name != null && a.Name.Equals(pname, StringComparison.OrdinalIgnoreCase));
			if (found.Name == null && i < args.Count && args[i].Name == null) found = args[i];
			var v = new Var { Type = ct ?? ColType.Of(Kind.String, -1) };
			if (found.P?.Table != null) v.Table = TvpTable(found.P.Table);
			else if (found.Name != null || (i < args.Count && args[i].Name == null)) v.Value = Coerce(Values.ToStored(found.Value), v.Type);
			else if (dflt != null) v.Value = Coerce(Eval(dflt, new Scope()), v.Type);
			else if (ct != null || v.Table == null)
				throw new SqlError(201, $"Procedure or function '{def.Name}' expects parameter '{pname}', which was not supplied.");
			scope.Vars[pname] = v;
		}
		object ret = 0L;
		try { Block(def.Body, scope, w); }
		catch (ReturnSignal r) { ret = r.Value; }
		finally
		{
			foreach (var v in scope.Vars.Values.Where(v => v.Table != null)) try { Exec($"DROP TABLE IF EXISTS temp.\"{v.Table}\""); } catch { }
		}
		return ret == null || ret is DBNull ? 0 : Convert.ToInt32(ret, CultureInfo.InvariantCulture);
	}

	void RunExec(ExecStmt e, Scope scope, TokenWriter w)
	{
		if (e.Dynamic != null)
		{
			string text = Values.ToText(Eval(e.Dynamic, scope));
			Block(new Parser(TSql.Tokenize(text)).ParseAll(), new Scope { InProc = scope.InProc }, w);
			return;
		}
		if (e.Proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
		{
			var inner = new Scope { InProc = true };
			string stmt = Values.ToText(Eval(e.Args[0].Expr, scope));
			string defs = e.Args.Count > 1 ? Values.ToText(Eval(e.Args[1].Expr, scope)) : "";
			var declared = Parser.SplitComma(TSql.Tokenize(defs ?? ""));
			for (int i = 2; i < e.Args.Count; i++)
			{
				var d = declared[i - 2];
				string name = e.Args[i].Name ?? d[0].S;
				var dd = declared.FirstOrDefault(x => x[0].S.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? d;
				var ct = ColType.Parse(string.Join("", dd.Skip(1).Where(x => !x.Is("OUTPUT")).Select(x => x.S))) ?? ColType.Of(Kind.String, -1);
				inner.Vars[name] = new Var { Type = ct, Value = Coerce(Eval(e.Args[i].Expr, scope), ct) };
			}
			Block(new Parser(TSql.Tokenize(stmt)).ParseAll(), inner, w);
			return;
		}
		var def = LoadProc(e.Proc);
		var args = e.Args.Select(a =>
		{
			if (a.Expr.Count == 1 && a.Expr[0].K == TK.Var && scope.Vars.TryGetValue(a.Expr[0].S, out var tv) && tv.Table != null)
				return (a.Name, (object)null, new Param { Table = CopyTable(tv.Table) });
			return (a.Name, Eval(a.Expr, scope), (Param)null);
		}).ToList();
		int status = CallProc(def, args, w);
		if (e.ResultVar != null) GetVar(scope, e.ResultVar).Value = (long)status;
		w.Byte(0x79); w.I32(status);
		w.Done(0xFE, 0x01, 0xE0, 0);
	}

	Tvp CopyTable(string table)
	{
		var tvp = new Tvp();
		using var c = db.CreateCommand(); c.CommandText = $"SELECT * FROM temp.\"{table}\"";
		using var r = c.ExecuteReader();
		for (int i = 0; i < r.FieldCount; i++) tvp.Types.Add(ColType.Parse(r.GetDataTypeName(i)) ?? ColType.Of(Kind.String, -1));
		while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); tvp.Rows.Add(row); }
		return tvp;
	}

	// ---- values ---------------------------------------------------------------------------------

	object Eval(List<Tok> expr, Scope scope)
	{
		if (expr.Count == 0) return DBNull.Value;
		var ctx = new RewriteCtx(scope);
		string sql = "SELECT " + Rewrite(expr, ctx);
		using var c = Command(sql, ctx);
		var v = c.ExecuteScalar();
		return v ?? DBNull.Value;
	}

	bool Truth(List<Tok> cond, Scope scope)
	{
		var ctx = new RewriteCtx(scope);
		using var c = Command("SELECT CASE WHEN " + Rewrite(cond, ctx) + " THEN 1 ELSE 0 END", ctx);
		return Convert.ToInt64(c.ExecuteScalar()) == 1;
	}

	SqliteCommand Command(string sql, RewriteCtx ctx)
	{
		var c = db.CreateCommand();
		c.CommandText = sql;
		c.CommandTimeout = 60;
		foreach (var (name, value) in ctx.Params) c.Parameters.AddWithValue(name, value ?? DBNull.Value);
		return c;
	}

	public static object Coerce(object v, ColType t)
	{
		if (v == null || v is DBNull || t == null) return v ?? DBNull.Value;
		try
		{
			switch (t.Kind)
			{
				// A string goes through decimal parsing and is cut to a whole number, so '1.5'
				// becomes 1 where SQL Server's conversion to int fails. The column size is not
				// checked either, so a value beyond the int or smallint range is kept as a long
				// instead of raising SQL Server's arithmetic overflow.
				case Kind.Int: return v is string s ? (long)decimal.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture) : Convert.ToInt64(v is double d ? Math.Truncate(d) : v, CultureInfo.InvariantCulture);
				case Kind.Bit: return Values.ToBool(v) ? 1L : 0L;
				// Decimal and money values become a double here, so they lose SQL Server's exact
				// digits and the declared scale is not applied. For example, SET @m = 1.239 on a
				// decimal(10,2) keeps 1.239, where SQL Server rounds to 1.24.
				case Kind.Float: case Kind.Decimal: case Kind.Money: return v is string s2 ? double.Parse(s2, NumberStyles.Float, CultureInfo.InvariantCulture) : Convert.ToDouble(v, CultureInfo.InvariantCulture);
				case Kind.String: { var s3 = Values.ToText(v); return t.Size > 0 && s3.Length > t.Size ? s3.Substring(0, t.Size) : s3; }
				case Kind.DateTime: case Kind.DateTime2: return Values.ToStored(Values.ToDateTime(v));
				case Kind.Date: return Values.ToDateTime(v).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
				case Kind.DateTimeOffset: return Values.ToStored(Values.ToDateTimeOffset(v));
				case Kind.Guid: return v is byte[] g ? new Guid(g).ToString().ToUpperInvariant() : Guid.Parse(v.ToString()).ToString().ToUpperInvariant();
				default: return v;
			}
		}
		catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
		{
			throw new SqlError(245, $"Conversion failed when converting the value '{v}' to data type {t.Kind.ToString().ToLowerInvariant()}.");
		}
	}

	// ---- plain statements -----------------------------------------------------------------------

	void RunSql(List<Tok> t, Scope scope, TokenWriter w)
	{
		if (t.Count == 0) return;
		string first = t[0].K == TK.Word ? t[0].Upper : "";
		int curCmd = CurCmd(t);
		byte done = scope.InProc ? (byte)0xFF : (byte)0xFD;
		if (first == "SELECT" && AssignStart(t) > 0)
		{
			AssignSelect(t, scope);
			return;
		}
		if (t.Any(x => x.Is("MERGE")) && (first == "MERGE" || first == "WITH"))
		{
			long n = Merge(t, scope);
			rowCount = n;
			w.Done(done, noCount ? 0x01 : 0x11, 0x117, n);
			return;
		}
		var ctx = new RewriteCtx(scope);
		string sql = RewriteStatement(t, ctx);
		if (sql == null) return;
		var hints = SelectHints(t, scope);
		using var c = Command(sql, ctx);
		using var r = c.ExecuteReader();
		if (r.FieldCount > 0)
		{
			var res = new TokenWriter();
			long n = Result(r, hints, res);
			w.Bytes(res.Buf.ToArray());
			rowCount = n;
			w.Done(done, noCount ? 0x01 : 0x11, curCmd, n);
		}
		else
		{
			while (r.NextResult()) { }
			long n = Math.Max(0, r.RecordsAffected);
			rowCount = curCmd is 0xC3 or 0xC4 or 0xC5 ? n : 0;
			if (ctx.Ddl) Interlocked.Increment(ref ddlVersion);
			w.Done(done, noCount || curCmd == 0xC1 ? 0x01 : 0x11, curCmd, rowCount);
		}
	}

	static int CurCmd(List<Tok> t)
	{
		foreach (var x in t)
		{
			if (x.Is("INSERT")) return 0xC3;
			if (x.Is("UPDATE")) return 0xC5;
			if (x.Is("DELETE")) return 0xC4;
			if (x.Is("SELECT")) return 0xC1;
			if (x.Is("CREATE") || x.Is("ALTER") || x.Is("DROP")) return 0xC6;
		}
		return 0xC1;
	}

	/// <summary>Where the variables of SELECT [TOP n] @a = … begin; -1 when it is no assignment.</summary>
	static int AssignStart(List<Tok> t)
	{
		int k = 1;
		if (t.Count > 2 && t[1].Is("TOP")) k = t[2].IsOp("(") ? Close(t, 2) + 1 : 3;
		return k + 1 < t.Count && t[k].K == TK.Var && !t[k].S.StartsWith("@@") && (t[k + 1].IsOp("=") || t[k + 1].IsOp("+=")) ? k : -1;
	}

	void AssignSelect(List<Tok> t, Scope scope)
	{
		// SELECT @a = expr, @b = expr FROM … : the last row's values go into the variables.
		int start = AssignStart(t), end = start, depth = 0;
		for (; end < t.Count; end++)
		{
			if (t[end].IsOp("(")) depth++; else if (t[end].IsOp(")")) depth--;
			else if (depth == 0 && (t[end].Is("FROM") || t[end].Is("WHERE") || t[end].Is("ORDER") || t[end].Is("GROUP"))) break;
		}
		var items = Parser.SplitComma(t.GetRange(start, end - start));
		var vars = items.Select(i => GetVar(scope, i[0].S)).ToList();
		var sel = t.Take(start).ToList();
		for (int i = 0; i < items.Count; i++)
		{
			if (i > 0) sel.Add(new Tok(TK.Op, ","));
			if (items[i][1].IsOp("+=")) sel.AddRange(new[] { items[i][0], new Tok(TK.Op, "+") });
			sel.AddRange(items[i].Skip(2));
		}
		sel.AddRange(t.Skip(end));
		if (items.Any(i => i[1].IsOp("+=") || i.Skip(2).Any(x => x.K == TK.Var && scope.Vars.TryGetValue(x.S, out var xv) && vars.Contains(xv))))
		{
			// SELECT @v = @v + … FROM …: each row sees the value the row before left, so the rows are read one at a time.
			long k = 0;
			while (true)
			{
				var cx = new RewriteCtx(scope);
				using var c1 = Command($"SELECT * FROM ({RewriteStatement(sel, cx)}) LIMIT 1 OFFSET {k}", cx);
				using var r1 = c1.ExecuteReader();
				if (!r1.Read()) break;
				for (int i = 0; i < vars.Count; i++) vars[i].Value = Coerce(r1.GetValue(i), vars[i].Type);
				k++;
			}
			rowCount = k;
			return;
		}
		var ctx = new RewriteCtx(scope);
		using var c = Command(RewriteStatement(sel, ctx), ctx);
		using var r = c.ExecuteReader();
		long n = 0;
		while (r.Read())
		{
			n++;
			for (int i = 0; i < vars.Count; i++) vars[i].Value = Coerce(r.GetValue(i), vars[i].Type);
		}
		rowCount = n;
	}

	long Result(SqliteDataReader r, Dictionary<string, ColType> hints, TokenWriter w)
	{
		int n = r.FieldCount;
		var names = new List<string>(); var types = new ColType[n];
		var schema = r.GetSchemaTable();
		for (int i = 0; i < n; i++)
		{
			names.Add(r.GetName(i));
			var row = schema.Rows[i];
			string table = row["BaseTableName"] as string, column = row["BaseColumnName"] as string;
			if (!string.IsNullOrEmpty(table) && !string.IsNullOrEmpty(column)) types[i] = ColType.Parse(DeclaredType(table, column));
			if (types[i] == null && hints.TryGetValue(names[i], out var h)) types[i] = h;
		}
		var rows = new List<object[]>();
		while (r.Read()) { var v = new object[n]; r.GetValues(v); rows.Add(v); }
		for (int i = 0; i < n; i++)
		{
			types[i] ??= Infer(rows, i);
			if (types[i].Kind is Kind.String or Kind.Binary && types[i].Size >= 0)
			{
				int max = rows.Select(x => x[i] is string s ? s.Length : x[i] is byte[] b ? b.Length : 0).DefaultIfEmpty(0).Max();
				if (max > types[i].Size) types[i] = ColType.Of(types[i].Kind, max > (types[i].Kind == Kind.String ? 4000 : 8000) ? -1 : types[i].Kind == Kind.String ? 4000 : 8000);
			}
		}
		w.ColMetadata(names, types);
		foreach (var row in rows) w.Row(types, row);
		return rows.Count;
	}

	static ColType Infer(List<object[]> rows, int i)
	{
		bool str = false, dbl = false, blob = false, big = false, any = false;
		foreach (var row in rows)
		{
			switch (row[i])
			{
				case string: str = true; break;
				case double: dbl = true; break;
				case byte[]: blob = true; break;
				case long l: any = true; if (l > int.MaxValue || l < int.MinValue) big = true; break;
			}
		}
		if (str) return ColType.Of(Kind.String, 4000);
		if (blob) return ColType.Of(Kind.Binary, 8000);
		if (dbl) return ColType.Of(Kind.Float, 8);
		if (any) return ColType.Of(Kind.Int, big ? 8 : 4);
		return ColType.Of(Kind.String, 4000);
	}

	string DeclaredType(string table, string column)
	{
		if (catalogVersion != ddlVersion) { catalog.Clear(); catalogVersion = ddlVersion; }
		if (!catalog.TryGetValue(table, out var cols))
		{
			cols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			using var c = db.CreateCommand();
			c.CommandText = $"SELECT name, type FROM pragma_table_info('{table.Replace("'", "''")}')";
			using var r = c.ExecuteReader();
			while (r.Read()) cols[r.GetString(0)] = r.GetString(1);
			catalog[table] = cols;
		}
		return cols.TryGetValue(column, out var t) ? t : null;
	}

	/// <summary>Declared types of a column name over all tables, for expressions over it.</summary>
	ColType ColumnType(string column)
	{
		using var c = db.CreateCommand();
		c.CommandText = "SELECT DISTINCT p.type FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND p.name = $c COLLATE NOCASE";
		c.Parameters.AddWithValue("$c", column);
		using var r = c.ExecuteReader();
		var types = new List<ColType>();
		while (r.Read()) types.Add(ColType.Parse(r.GetString(0)));
		if (types.Count == 0 || types.Any(x => x == null) || types.Select(x => x.Kind).Distinct().Count() > 1) return null;
		return types[0];
	}
}
