// SQL Server stand-in: T-SQL tokens and statements. Splits a batch into the statements that the
// engine runs one by one (DECLARE, SET, IF … ELSE, BEGIN … END, EXEC, RETURN, transactions,
// CREATE PROCEDURE/TYPE, and plain statements that go to SQLite after rewriting).
using System.Text;

namespace SqlServerStandIn;

public enum TK { Word, Var, Str, Num, Op, Ident }

public class Tok
{
	public TK K;
	public string S;
	public Tok(TK k, string s) { K = k; S = s; }
	public bool Is(string w) => (K == TK.Word) && S.Equals(w, StringComparison.OrdinalIgnoreCase);
	public bool IsOp(string o) => K == TK.Op && S == o;
	public bool IsName => K is TK.Word or TK.Ident;
	public string Upper => S.ToUpperInvariant();
	public string Sql => K switch
	{
		TK.Str => "'" + S.Replace("'", "''") + "'",
		TK.Ident => "\"" + S.Replace("\"", "\"\"") + "\"",
		_ => S
	};
	public override string ToString() => Sql;
}

public class SqlError : Exception
{
	public int Number; public byte Class;
	public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
}

public abstract class Stmt { }
public class SqlStmt : Stmt { public List<Tok> T; }
public class BlockStmt : Stmt { public List<Stmt> Body = new(); }
public class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
public class WhileStmt : Stmt { public List<Tok> Cond; public Stmt Body; }
public class DeclareStmt : Stmt { public List<(string Name, string Type, List<Tok> Init, List<Tok> TableDef)> Vars = new(); }
public class SetStmt : Stmt { public string Var; public string Op; public List<Tok> Expr; public List<Tok> Option; }
public class ReturnStmt : Stmt { public List<Tok> Expr; }
public class ExecStmt : Stmt { public string Proc; public string ResultVar; public List<(string Name, List<Tok> Expr)> Args = new(); public List<Tok> Dynamic; }
public class TranStmt : Stmt { public string Kind; }
public class PrintStmt : Stmt { public List<Tok> Expr; }
public class RaiseStmt : Stmt { public List<List<Tok>> Args; public bool Throw; }
public class TryStmt : Stmt { public BlockStmt Try, Catch; }
public class CreateProcStmt : Stmt { public string Name; public List<(string Name, string Type, List<Tok> Default, bool Output)> Params = new(); public List<Stmt> Body; public string Text; }
public class CreateTypeStmt : Stmt { public string Name; public List<Tok> Columns; }
public class NoOpStmt : Stmt { }
public class CursorStmt : Stmt { public string Kind, Name; public List<Tok> Query; public List<string> Into = new(); }

public static class TSql
{
	public static List<Tok> Tokenize(string s)
	{
		var list = new List<Tok>();
		int i = 0, n = s.Length;
		while (i < n)
		{
			char c = s[i];
			if (char.IsWhiteSpace(c)) { i++; continue; }
			if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
			// A block comment that is never closed runs silently to the end of the text. SQL
			// Server reports a missing end comment mark instead.
			if (c == '/' && i + 1 < n && s[i + 1] == '*')
			{
				int depth = 0;
				do
				{
					if (i + 1 < n && s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
					else if (i + 1 < n && s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; }
					else i++;
				} while (depth > 0 && i < n);
				continue;
			}
			// The N prefix is dropped, so N'x' and 'x' give the same Str token. SQL Server types
			// the first as nvarchar and the second as varchar.
			if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
			{
				if (c != '\'') i++;
				var sb = new StringBuilder(); i++;
				while (true)
				{
					if (i >= n) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
					if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
					sb.Append(s[i++]);
				}
				list.Add(new Tok(TK.Str, sb.ToString()));
				continue;
			}
			// Double quotes always delimit an identifier here, as with QUOTED_IDENTIFIER ON; SQL
			// Server reads them as string delimiters when that option is OFF. An identifier whose
			// closing ] or " is missing simply ends at the end of the text, without the
			// unclosed-quotation error SQL Server raises.
			if (c == '[' || c == '"')
			{
				char close = c == '[' ? ']' : '"';
				var sb = new StringBuilder(); i++;
				while (i < n) { if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } break; } sb.Append(s[i++]); }
				i++;
				list.Add(new Tok(TK.Ident, sb.ToString()));
				continue;
			}
			if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
			{
				int st = i; i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
				list.Add(new Tok(TK.Num, s.Substring(st, i - st))); continue;
			}
			if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
			{
				int st = i;
				while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
				if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+')) { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
				list.Add(new Tok(TK.Num, s.Substring(st, i - st))); continue;
			}
			if (c == '@' || c == '#' || c == '_' || c == '$' || char.IsLetter(c))
			{
				int st = i; i++;
				while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
				string w = s.Substring(st, i - st);
				list.Add(new Tok(c == '@' ? TK.Var : TK.Word, w)); continue;
			}
			string two = i + 1 < n ? s.Substring(i, 2) : "";
			if (two is "<>" or "!=" or "<=" or ">=" or "||" or "+=" or "-=" or "!<" or "!>") { list.Add(new Tok(TK.Op, two)); i += 2; continue; }
			list.Add(new Tok(TK.Op, c.ToString())); i++;
		}
		return list;
	}

	public static string Join(IEnumerable<Tok> t) => string.Join(" ", t.Select(x => x.Sql));

	/// <summary>Splits a script on lines holding only GO.</summary>
	public static List<string> SplitGo(string script)
	{
		var batches = new List<string>(); var cur = new StringBuilder();
		foreach (var line in script.Replace("\r\n", "\n").Split('\n'))
		{
			// Only a line holding GO by itself ends a batch. sqlcmd and Management Studio also
			// accept a repeat count such as GO 3 and run the batch that many times; here such a
			// line stays inside the batch.
			if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) { batches.Add(cur.ToString()); cur.Clear(); }
			else cur.AppendLine(line);
		}
		batches.Add(cur.ToString());
		return batches.Where(b => b.Trim() != "").ToList();
	}
}

public class Parser
{
	static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
	{
		"SELECT", "INSERT", "UPDATE", "DELETE", "MERGE", "WITH", "DECLARE", "SET", "IF", "ELSE", "BEGIN", "END", "RETURN", "EXEC", "EXECUTE",
		"CREATE", "ALTER", "DROP", "TRUNCATE", "PRINT", "RAISERROR", "THROW", "WHILE", "BREAK", "CONTINUE", "USE", "COMMIT", "ROLLBACK", "SAVE", "GRANT", "GO",
		"OPEN", "FETCH", "CLOSE", "DEALLOCATE"
	};

	readonly List<Tok> t;
	int i;
	public Parser(List<Tok> tokens) { t = tokens; }

	Tok Peek(int k = 0) => i + k < t.Count ? t[i + k] : null;
	bool AtEnd => i >= t.Count;
	static bool IsStarter(Tok x) => x != null && x.K == TK.Word && Starters.Contains(x.S);

	public List<Stmt> ParseAll()
	{
		var list = new List<Stmt>();
		while (!AtEnd) { var s = Statement(); if (s != null) list.Add(s); }
		return list;
	}

	SqlError Syntax() => new(102, "Incorrect syntax near '" + (Peek()?.S ?? "end of batch") + "'.");

	Stmt Statement()
	{
		var x = Peek();
		if (x.IsOp(";")) { i++; return null; }
		string k = x.K == TK.Word ? x.Upper : "";
		switch (k)
		{
			case "BEGIN":
			{
				var n = Peek(1);
				if (n != null && (n.Is("TRAN") || n.Is("TRANSACTION"))) { i += 2; SkipName(); return new TranStmt { Kind = "BEGIN" }; }
				if (n != null && n.Is("TRY"))
				{
					i += 2; var tr = new TryStmt { Try = BlockUntil("TRY"), Catch = new BlockStmt() };
					if (Peek() != null && Peek().Is("BEGIN") && Peek(1) != null && Peek(1).Is("CATCH")) { i += 2; tr.Catch = BlockUntil("CATCH"); }
					return tr;
				}
				i++;
				return BlockUntil(null);
			}
			case "IF":
			{
				i++;
				var s = new IfStmt { Cond = Until() };
				if (AtEnd) throw Syntax();
				s.Then = Statement();
				while (Peek() != null && Peek().IsOp(";")) i++;
				if (Peek() != null && Peek().Is("ELSE")) { i++; s.Else = Statement(); }
				return s;
			}
			case "WHILE": { i++; var s = new WhileStmt { Cond = Until() }; s.Body = Statement(); return s; }
			case "DECLARE":
			{
				i++;
				if (Peek() != null && Peek().K == TK.Word && Peek(1) != null && Peek(1).Is("CURSOR"))
				{
					// DECLARE name CURSOR [LOCAL FAST_FORWARD …] FOR SELECT …
					var dc = new CursorStmt { Kind = "DECLARE", Name = Peek().S };
					while (!AtEnd && !Peek().Is("FOR")) i++;
					i++;
					dc.Query = ((SqlStmt)Generic()).T;
					return dc;
				}
				var d = new DeclareStmt();
				while (true)
				{
					var v = Peek(); if (v == null || v.K != TK.Var) throw Syntax();
					i++;
					if (Peek() != null && Peek().Is("AS")) i++;
					if (Peek() != null && Peek().Is("TABLE")) { i++; d.Vars.Add((v.S, "TABLE", null, Group())); }
					else
					{
						string type = TypeName();
						List<Tok> init = null;
						if (Peek() != null && Peek().IsOp("=")) { i++; init = Until(stopAtComma: true); }
						// A variable of type CURSOR is parsed but never added to Vars, so it is
						// not declared at all, whereas SQL Server creates it as a cursor variable.
						if (!type.Equals("CURSOR", StringComparison.OrdinalIgnoreCase)) d.Vars.Add((v.S, type, init, null));
					}
					if (Peek() != null && Peek().IsOp(",")) { i++; continue; }
					break;
				}
				return d;
			}
			case "SET":
			{
				i++;
				var v = Peek();
				if (v != null && v.K == TK.Var && !v.S.StartsWith("@@"))
				{
					i++;
					var op = Peek(); if (op == null || op.K != TK.Op) throw Syntax();
					i++;
					return new SetStmt { Var = v.S, Op = op.S, Expr = Until() };
				}
				return new SetStmt { Option = Until() };
			}
			case "RETURN": { i++; return new ReturnStmt { Expr = Until() }; }
			case "EXEC":
			case "EXECUTE":
			{
				i++;
				var e = new ExecStmt();
				if (Peek() != null && Peek().IsOp("(")) { e.Dynamic = Group(); return e; }
				if (Peek() != null && Peek().K == TK.Var && Peek(1) != null && Peek(1).IsOp("=")) { e.ResultVar = Peek().S; i += 2; }
				e.Proc = QualifiedName();
				var args = Until();
				foreach (var a in SplitComma(args))
				{
					var arg = a.Where(z => !z.Is("OUTPUT") && !z.Is("OUT")).ToList();
					if (arg.Count >= 2 && arg[0].K == TK.Var && arg[1].IsOp("=")) e.Args.Add((arg[0].S, arg.Skip(2).ToList()));
					else if (arg.Count > 0) e.Args.Add((null, arg));
				}
				return e;
			}
			case "COMMIT":
			case "ROLLBACK":
			{
				i++;
				if (Peek() != null && (Peek().Is("TRAN") || Peek().Is("TRANSACTION") || Peek().Is("WORK"))) i++;
				SkipName();
				return new TranStmt { Kind = k };
			}
			case "PRINT": { i++; return new PrintStmt { Expr = Until() }; }
			// OPEN, CLOSE and DEALLOCATE take exactly the next token as the cursor name. Forms SQL
			// Server also accepts, such as CLOSE GLOBAL name, are therefore not read as intended.
			case "OPEN": case "CLOSE": case "DEALLOCATE": { i += 2; return new CursorStmt { Kind = k, Name = t[i - 1].S }; }
			case "FETCH":
			{
				// FETCH NEXT FROM name INTO @a, @b
				if (!Peek(1).Is("NEXT") || !Peek(2).Is("FROM")) throw new SqlError(40000, "Only FETCH NEXT FROM is supported by the stand-in.");
				var f = new CursorStmt { Kind = k, Name = Peek(3).S };
				i += 4;
				if (Peek() != null && Peek().Is("INTO")) { i++; f.Into = SplitComma(Until()).Select(x => x[0].S).ToList(); }
				return f;
			}
			case "RAISERROR": { i++; var g = Group(); return new RaiseStmt { Args = SplitComma(g) }; }
			case "THROW": { i++; return new RaiseStmt { Args = SplitComma(Until()), Throw = true }; }
			// USE is read as the keyword plus one name and then ignored, so the database in use
			// never changes. SQL Server switches to the named database, or fails if it does not
			// exist.
			case "USE": i += 2; return new NoOpStmt();
			case "GO": case "BREAK": case "CONTINUE": i++; return new NoOpStmt();
			case "CREATE":
			case "ALTER":
			{
				int j = i + 1;
				if (t.Count > j + 1 && t[j].Is("OR") && t[j + 1].Is("ALTER")) j += 2;
				if (t.Count > j && (t[j].Is("PROC") || t[j].Is("PROCEDURE"))) { i = j + 1; return CreateProc(); }
				if (k == "CREATE" && t.Count > j && t[j].Is("TYPE"))
				{
					i = j + 1;
					var ct = new CreateTypeStmt { Name = QualifiedName() };
					if (!Peek().Is("AS")) throw Syntax();
					i++;
					if (!Peek().Is("TABLE")) throw new SqlError(40000, "Only table types are supported by the stand-in.");
					i++;
					ct.Columns = Group();
					return ct;
				}
				if (t.Count > j && (t[j].Is("VIEW") || t[j].Is("FUNCTION") || t[j].Is("TRIGGER")))
				{
					var rest = t.Skip(i).ToList(); i = t.Count;   // the rest of the batch is the body
					return new SqlStmt { T = rest };
				}
				return Generic();
			}
			default:
				return Generic();
		}
	}

	BlockStmt BlockUntil(string endWord)
	{
		var b = new BlockStmt();
		while (true)
		{
			if (AtEnd) throw new SqlError(102, "Incorrect syntax near the end of the batch: END expected.");
			if (Peek().Is("END") && (endWord == null || (Peek(1) != null && Peek(1).Is(endWord)))) { i += endWord == null ? 1 : 2; return b; }
			var s = Statement(); if (s != null) b.Body.Add(s);
		}
	}

	Stmt CreateProc()
	{
		int start = i;
		var p = new CreateProcStmt { Name = QualifiedName() };
		bool paren = Peek() != null && Peek().IsOp("(");
		if (paren) i++;
		while (Peek() != null && Peek().K == TK.Var)
		{
			string name = Peek().S; i++;
			if (Peek().Is("AS")) i++;
			string type = TypeName();
			List<Tok> def = null; bool output = false;
			if (Peek() != null && Peek().IsOp("=")) { i++; def = new List<Tok> { t[i++] }; if (def[0].IsOp("-")) def.Add(t[i++]); }
			while (Peek() != null && (Peek().Is("OUTPUT") || Peek().Is("OUT") || Peek().Is("READONLY"))) { output |= !Peek().Is("READONLY"); i++; }
			p.Params.Add((name, type, def, output));
			if (Peek() != null && Peek().IsOp(",")) i++;
		}
		if (paren && Peek() != null && Peek().IsOp(")")) i++;
		// Each WITH skips only the single token after it, which covers WITH RECOMPILE or WITH
		// ENCRYPTION. Longer option forms that SQL Server accepts, such as a comma-separated list
		// or EXECUTE AS OWNER, are not fully consumed before AS is looked for.
		while (Peek() != null && Peek().Is("WITH")) { i++; i++; }
		if (Peek() == null || !Peek().Is("AS")) throw Syntax();
		i++;
		var body = new List<Stmt>();
		while (!AtEnd) { var s = Statement(); if (s != null) body.Add(s); }
		p.Body = body;
		p.Text = "CREATE " + TSql.Join(t.Skip(start - 1));
		return p;
	}

	void SkipName() { if (Peek() != null && (Peek().K == TK.Ident || (Peek().K == TK.Word && !IsStarter(Peek())))) i++; }

	string QualifiedName()
	{
		var sb = new StringBuilder();
		while (Peek() != null && (Peek().IsName || Peek().K == TK.Var))
		{
			sb.Append(Peek().S); i++;
			if (Peek() != null && Peek().IsOp(".")) { sb.Append('.'); i++; } else break;
		}
		string n = sb.ToString();
		// Only the dbo schema is stripped, so dbo.p and p name the same procedure or type. Other
		// schema prefixes stay part of the name.
		if (n.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) n = n.Substring(4);
		return n;
	}

	string TypeName()
	{
		var sb = new StringBuilder(QualifiedName());
		if (Peek() != null && Peek().IsOp("(")) sb.Append('(').Append(string.Join(",", Group().Where(x => !x.IsOp(",")).Select(x => x.S))).Append(')');
		return sb.ToString();
	}

	/// <summary>A parenthesised group; returns the tokens inside.</summary>
	List<Tok> Group()
	{
		if (Peek() == null || !Peek().IsOp("(")) throw Syntax();
		int depth = 0, st = i;
		do
		{
			if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
			i++;
		} while (depth > 0 && i < t.Count);
		return t.GetRange(st + 1, i - st - 2);
	}

	/// <summary>Tokens up to the next statement start (or comma) at depth 0.</summary>
	List<Tok> Until(bool stopAtComma = false)
	{
		var r = new List<Tok>(); int depth = 0, cases = 0;
		while (!AtEnd)
		{
			var x = Peek();
			if (depth == 0 && x.IsOp(";")) break;
			if (depth == 0 && stopAtComma && x.IsOp(",")) break;
			if (x.IsOp("(")) depth++;
			else if (x.IsOp(")")) { if (depth == 0) break; depth--; }
			else if (x.Is("CASE")) cases++;
			else if (x.Is("END") && cases > 0) { cases--; r.Add(x); i++; continue; }
			if (depth == 0 && cases == 0 && IsStarter(x)) break;
			r.Add(x); i++;
		}
		return r;
	}

	public static List<List<Tok>> SplitComma(List<Tok> toks)
	{
		var res = new List<List<Tok>>(); var cur = new List<Tok>(); int depth = 0;
		foreach (var x in toks)
		{
			if (x.IsOp("(")) depth++; else if (x.IsOp(")")) depth--;
			if (depth == 0 && x.IsOp(",")) { res.Add(cur); cur = new List<Tok>(); continue; }
			cur.Add(x);
		}
		if (cur.Count > 0) res.Add(cur);
		return res;
	}

	/// <summary>A plain statement that runs on SQLite: up to where the next statement begins.</summary>
	Stmt Generic()
	{
		var r = new List<Tok>();
		string first = Peek().K == TK.Word ? Peek().Upper : "";
		string main = first == "WITH" ? "" : first;
		bool seenSet = false, seenSelect = false, seenValues = false;
		int depth = 0, cases = 0;
		while (!AtEnd)
		{
			var x = Peek();
			if (depth == 0 && x.IsOp(";")) { i++; break; }
			if (x.IsOp("(")) depth++;
			else if (x.IsOp(")")) depth--;
			else if (x.Is("CASE")) cases++;
			else if (x.Is("END") && cases > 0) { cases--; r.Add(x); i++; continue; }
			else if (depth == 0 && x.Is("VALUES")) seenValues = true;
			if (r.Count > 0 && depth == 0 && cases == 0 && IsStarter(x) && main != "MERGE")
			{
				string u = x.Upper; var prev = r[^1];
				bool part = false;
				if (u == "SELECT" && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT"))) part = true;
				else if (u == "SELECT" && main == "INSERT" && !seenSelect && !seenValues) { part = true; seenSelect = true; }
				else if (main == "" && u is "SELECT" or "INSERT" or "UPDATE" or "DELETE" or "MERGE") { part = true; main = u; }
				else if (u == "SET" && main == "UPDATE" && !seenSet) { part = true; seenSet = true; }
				else if (u == "WITH" && Peek(1) != null && Peek(1).IsOp("(")) part = true;
				else if (u == "FETCH" && (prev.Is("ROWS") || prev.Is("ROW"))) part = true;   // OFFSET n ROWS FETCH NEXT m ROWS ONLY
				if (!part) break;
			}
			r.Add(x); i++;
		}
		return new SqlStmt { T = r };
	}
}
