// SQL Server stand-in: T-SQL built-in functions registered as SQLite functions (GETDATE, CONVERT with
// date styles, DATEADD, DATEDIFF, FORMAT, SWITCHOFFSET, CHARINDEX, LEFT, …), and the catalog views
// (sys.tables, sys.columns, sys.objects, sys.indexes, sys.sysobjects/syscolumns, INFORMATION_SCHEMA.TABLES/COLUMNS/
// TABLE_CONSTRAINTS) built on SQLite's own; sys.stats is empty, as SQLite keeps no statistics objects.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public static class Functions
{
	/// <summary>
	/// These views use underscore names such as sys_objects and put every object in schema dbo.
	/// Unlike SQL Server, sys_indexes lists only indexes that have SQL text, each as nonclustered
	/// with is_primary_key 0, and it has no heap or clustered rows. The table-constraints view
	/// gives only foreign keys, one row per key, and never primary-key, unique or check
	/// constraints.
	/// </summary>
	public const string CatalogViews = """
		CREATE TEMP VIEW IF NOT EXISTS sys_objects AS
		  SELECT rowid AS object_id, name, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type, 1 AS schema_id,
		         CASE type WHEN 'table' THEN 'USER_TABLE' ELSE 'VIEW' END AS type_desc
		  FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name NOT LIKE '!_stub!_%' ESCAPE '!'
		  UNION ALL SELECT 1000000 + rowid, name, 'P', 1, 'SQL_STORED_PROCEDURE' FROM main._stub_procedures;
		CREATE TEMP VIEW IF NOT EXISTS sys_tables AS SELECT object_id, name, schema_id, type, type_desc, 0 AS is_ms_shipped,
		  (SELECT c.create_date FROM main._stub_created c WHERE c.name = sys_objects.name) AS create_date FROM sys_objects WHERE type = 'U';
		CREATE TEMP VIEW IF NOT EXISTS sys_views AS SELECT object_id, name, schema_id, type, type_desc FROM sys_objects WHERE type = 'V';
		CREATE TEMP VIEW IF NOT EXISTS sys_procedures AS SELECT object_id, name, schema_id, type, type_desc FROM sys_objects WHERE type = 'P';
		CREATE TEMP VIEW IF NOT EXISTS sys_schemas AS SELECT 1 AS schema_id, 'dbo' AS name;
		CREATE TEMP VIEW IF NOT EXISTS sys_columns AS
		  SELECT o.object_id, p.name, p.cid + 1 AS column_id, CASE WHEN p."notnull" THEN 0 ELSE 1 END AS is_nullable, p.type AS type_name,
		         CASE WHEN p.pk = 1 AND upper(p.type) = 'INTEGER' AND (SELECT m.sql FROM main.sqlite_master m WHERE m.name = o.name) LIKE '%AUTOINCREMENT%' THEN 1 ELSE 0 END AS is_identity
		  FROM sys_objects o JOIN pragma_table_info(o.name) p WHERE o.type IN ('U', 'V');
		CREATE TEMP VIEW IF NOT EXISTS sys_sysobjects AS SELECT object_id AS id, name, type AS xtype, type FROM sys_objects;
		CREATE TEMP VIEW IF NOT EXISTS sys_syscolumns AS SELECT object_id AS id, name, column_id AS colid FROM sys_columns;
		CREATE TEMP VIEW IF NOT EXISTS sys_indexes AS
		  SELECT t.object_id, i.name, 2 AS type, 'NONCLUSTERED' AS type_desc, 0 AS is_primary_key, CASE WHEN i.sql LIKE 'CREATE UNIQUE%' THEN 1 ELSE 0 END AS is_unique
		  FROM main.sqlite_master i JOIN sys_objects t ON t.name = i.tbl_name AND t.type = 'U' WHERE i.type = 'index' AND i.sql IS NOT NULL;
		CREATE TEMP VIEW IF NOT EXISTS sys_stats AS SELECT 0 AS object_id, 0 AS stats_id, '' AS name WHERE 0;
		CREATE TEMP VIEW IF NOT EXISTS sys_stats_columns AS SELECT 0 AS object_id, 0 AS stats_id, 0 AS column_id WHERE 0;
		CREATE TEMP VIEW IF NOT EXISTS information_schema_table_constraints AS
		  SELECT 'main' AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, 'FK_' || o.name || '_' || f.id AS CONSTRAINT_NAME, 'dbo' AS TABLE_SCHEMA, o.name AS TABLE_NAME, 'FOREIGN KEY' AS CONSTRAINT_TYPE
		  FROM sys_objects o JOIN pragma_foreign_key_list(o.name) f WHERE o.type = 'U' AND f.seq = 0;
		CREATE TEMP VIEW IF NOT EXISTS information_schema_tables AS
		  SELECT 'main' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, CASE type WHEN 'U' THEN 'BASE TABLE' ELSE 'VIEW' END AS TABLE_TYPE
		  FROM sys_objects WHERE type IN ('U', 'V');
		CREATE TEMP VIEW IF NOT EXISTS information_schema_columns AS
		  SELECT 'main' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, o.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION,
		         p.dflt_value AS COLUMN_DEFAULT, CASE WHEN p."notnull" THEN 'NO' ELSE 'YES' END AS IS_NULLABLE,
		         lower(CASE WHEN instr(p.type, '(') > 0 THEN substr(p.type, 1, instr(p.type, '(') - 1) ELSE p.type END) AS DATA_TYPE,
		         CASE WHEN instr(p.type, '(') > 0 THEN CAST(substr(p.type, instr(p.type, '(') + 1) AS INTEGER) END AS CHARACTER_MAXIMUM_LENGTH
		  FROM sys_objects o JOIN pragma_table_info(o.name) p WHERE o.type IN ('U', 'V');
		""";

	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	static bool Null(object[] a) => a.Any(x => x == null || x is DBNull);

	public static void Register(SqliteConnection db)
	{
		void F(string name, Func<object[], object> f, bool deterministic = true) =>
			db.CreateFunction<object>(name, args => f(args) ?? DBNull.Value, deterministic);

		// getdate and the other clock functions here return formatted text, whereas SQL Server
		// returns datetime, datetime2 or datetimeoffset values.
		F("getdate", _ => DateTime.Now.ToString(Values.DateFormat, Inv), false);
		F("getutcdate", _ => DateTime.UtcNow.ToString(Values.DateFormat, Inv), false);
		F("sysdatetime", _ => DateTime.Now.ToString(Values.DateTime2Format, Inv), false);
		F("sysutcdatetime", _ => DateTime.UtcNow.ToString(Values.DateTime2Format, Inv), false);
		F("sysdatetimeoffset", _ => DateTimeOffset.Now.ToString(Values.DtoFormat, Inv), false);
		F("newid", _ => Guid.NewGuid().ToString().ToUpperInvariant(), false);
		// db_name always gives the fixed name main and ignores any argument, whereas SQL Server
		// returns the name of the current or the named database.
		F("db_name", _ => "main");
		F("tsql_objname", a => Null(a) ? null : a[0].ToString().Replace("[", "").Replace("]", "").Split('.').Last());
		F("tsql_convert", a => Convert(a, false));
		F("tsql_tryconvert", a => Convert(a, true));
		F("tsql_left", a => Null(a) ? null : Left(Values.ToText(a[0]), ToInt(a[1])));
		F("tsql_right", a => { if (Null(a)) return null; var s = Values.ToText(a[0]); int n = Math.Min(s.Length, Math.Max(0, ToInt(a[1]))); return s.Substring(s.Length - n); });
		F("tsql_len", a => Null(a) ? null : (long)Values.ToText(a[0]).TrimEnd(' ').Length);
		// Every string counts as two bytes per character, as SQL Server does for nvarchar but not
		// for varchar. Every value that is neither binary nor a string gives a fixed 8, whereas
		// SQL Server's size follows the type, for example 4 for int.
		F("datalength", a => Null(a) ? null : a[0] is byte[] b ? b.Length : a[0] is string s ? s.Length * 2L : 8L);
		F("charindex", a =>
		{
			if (Null(a)) return null;
			int start = a.Length > 2 ? Math.Max(1, ToInt(a[2])) : 1;
			string s = Values.ToText(a[1]);
			if (start > s.Length) return 0L;
			return (long)(s.IndexOf(Values.ToText(a[0]), start - 1, StringComparison.OrdinalIgnoreCase) + 1);
		});
		F("replicate", a => Null(a) ? null : string.Concat(Enumerable.Repeat(Values.ToText(a[0]), Math.Max(0, ToInt(a[1])))));
		F("space", a => Null(a) ? null : new string(' ', Math.Max(0, ToInt(a[0]))));
		F("reverse", a => Null(a) ? null : new string(Values.ToText(a[0]).Reverse().ToArray()));
		F("stuff", a =>
		{
			if (Null(a)) return null;
			string s = Values.ToText(a[0]); int st = ToInt(a[1]) - 1, len = ToInt(a[2]);
			if (st < 0 || st > s.Length) return null;
			return s.Substring(0, st) + Values.ToText(a[3]) + s.Substring(Math.Min(s.Length, st + len));
		});
		F("isnumeric", a => Null(a) ? 0L : a[0] is long or double || double.TryParse(Values.ToText(a[0]), NumberStyles.Float, Inv, out _) ? 1L : 0L);
		F("ceiling", a => Null(a) ? null : a[0] is long l ? l : Math.Ceiling(System.Convert.ToDouble(a[0], Inv)));
		F("floor", a => Null(a) ? null : a[0] is long l ? l : Math.Floor(System.Convert.ToDouble(a[0], Inv)));
		F("year", a => Null(a) ? null : (long)Values.ToDateTime(a[0]).Year);
		F("month", a => Null(a) ? null : (long)Values.ToDateTime(a[0]).Month);
		F("day", a => Null(a) ? null : (long)Values.ToDateTime(a[0]).Day);
		F("eomonth", a =>
		{
			if (Null(a)) return null;
			var d = Values.ToDateTime(a[0]).AddMonths(a.Length > 1 ? ToInt(a[1]) : 0);
			return new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month)).ToString("yyyy-MM-dd", Inv);
		});
		F("dateadd", a =>
		{
			if (Null(a)) return null;
			string part = Part(a[0]); double n = System.Convert.ToDouble(a[1], Inv); int k = (int)n;
			string s = Values.ToText(a[2]);
			bool dto = HasOffset(s);
			var d = dto ? Values.ToDateTimeOffset(s) : new DateTimeOffset(Values.ToDateTime(s), TimeSpan.Zero);
			d = part switch
			{
				"year" => d.AddYears(k), "quarter" => d.AddMonths(3 * k), "month" => d.AddMonths(k), "week" => d.AddDays(7 * k),
				"day" or "dayofyear" or "weekday" => d.AddDays(k), "hour" => d.AddHours(k), "minute" => d.AddMinutes(k),
				"second" => d.AddSeconds(k), "millisecond" => d.AddMilliseconds(k),
				_ => throw new SqlError(155, $"'{a[0]}' is not a recognized dateadd option.")
			};
			if (dto) return d.ToString(Values.DtoFormat, Inv);
			return s.Length <= 10 ? d.DateTime.ToString("yyyy-MM-dd", Inv) : d.DateTime.ToString(Values.DateFormat, Inv);
		});
		F("datediff", a =>
		{
			if (Null(a)) return null;
			var x = Values.ToDateTime(a[1]); var y = Values.ToDateTime(a[2]);
			return Part(a[0]) switch
			{
				"year" => (long)(y.Year - x.Year),
				"quarter" => (long)((y.Year - x.Year) * 4 + (y.Month - 1) / 3 - (x.Month - 1) / 3),
				"month" => (long)((y.Year - x.Year) * 12 + y.Month - x.Month),
				"week" => (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).Days / 7),
				"day" or "dayofyear" or "weekday" => (long)(y.Date - x.Date).Days,
				"hour" => (long)Math.Floor((Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)).TotalHours),
				"minute" => (long)Math.Floor((Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)).TotalMinutes),
				"second" => (long)Math.Floor((Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)).TotalSeconds),
				"millisecond" => (long)(y - x).TotalMilliseconds,
				var p => throw new SqlError(155, $"'{p}' is not a recognized datediff option.")
			};
		});
		F("datepart", a => Null(a) ? null : DatePart(Part(a[0]), Values.ToDateTime(a[1])));
		F("datename", a =>
		{
			if (Null(a)) return null;
			var d = Values.ToDateTime(a[1]); string p = Part(a[0]);
			return p == "month" ? d.ToString("MMMM", Inv) : p == "weekday" ? d.DayOfWeek.ToString() : System.Convert.ToString(DatePart(p, d), Inv);
		});
		F("switchoffset", a =>
		{
			if (Null(a)) return null;
			return Values.ToDateTimeOffset(Values.ToText(a[0])).ToOffset(Offset(a[1])).ToString(Values.DtoFormat, Inv);
		});
		F("todatetimeoffset", a =>
		{
			if (Null(a)) return null;
			return new DateTimeOffset(DateTime.SpecifyKind(Values.ToDateTime(a[0]), DateTimeKind.Unspecified), Offset(a[1])).ToString(Values.DtoFormat, Inv);
		});
		F("format", a =>
		{
			if (a[0] == null || a[0] is DBNull || a.Length < 2) return null;
			var culture = a.Length > 2 && a[2] is string c ? CultureInfo.GetCultureInfo(c) : CultureInfo.GetCultureInfo("en-US");
			string fmt = Values.ToText(a[1]);
			return a[0] switch
			{
				long l => l.ToString(fmt, culture),
				double d => d.ToString(fmt, culture),
				string s when HasOffset(s) => Values.ToDateTimeOffset(s).ToString(fmt, culture),
				string s when DateTime.TryParse(s, Inv, DateTimeStyles.None, out var dt) => dt.ToString(fmt, culture),
				string s when double.TryParse(s, NumberStyles.Float, Inv, out var n) => n.ToString(fmt, culture),
				_ => null
			};
		});
	}

	static DateTime Trunc(DateTime d, long unit) => new(d.Ticks - d.Ticks % unit);

	static object DatePart(string p, DateTime d) => p switch
	{
		"year" => (long)d.Year, "quarter" => (long)((d.Month - 1) / 3 + 1), "month" => (long)d.Month, "dayofyear" => (long)d.DayOfYear,
		"day" => (long)d.Day, "week" => (long)((d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1),
		"weekday" => (long)d.DayOfWeek + 1, "hour" => (long)d.Hour, "minute" => (long)d.Minute, "second" => (long)d.Second,
		"millisecond" => (long)d.Millisecond, "iso_week" => (long)ISOWeek.GetWeekOfYear(d),
		_ => throw new SqlError(155, $"'{p}' is not a recognized datepart option.")
	};

	static string Part(object o) => o.ToString().ToLowerInvariant() switch
	{
		"yy" or "yyyy" or "year" => "year", "qq" or "q" or "quarter" => "quarter", "mm" or "m" or "month" => "month",
		"dy" or "y" or "dayofyear" => "dayofyear", "dd" or "d" or "day" => "day", "wk" or "ww" or "week" => "week",
		"dw" or "w" or "weekday" => "weekday", "hh" or "hour" => "hour", "mi" or "n" or "minute" => "minute",
		"ss" or "s" or "second" => "second", "ms" or "millisecond" => "millisecond", "isowk" or "isoww" or "iso_week" => "iso_week",
		var x => x
	};

	static TimeSpan Offset(object o)
	{
		if (o is long l) return TimeSpan.FromMinutes(l);
		string s = o.ToString().Trim();
		var ts = TimeSpan.Parse(s.TrimStart('+', '-'), Inv);
		return s.StartsWith('-') ? -ts : ts;
	}

	static bool HasOffset(string s) => s != null && s.Length > 16 && System.Text.RegularExpressions.Regex.IsMatch(s, @"([+-]\d\d:\d\d|Z)$");
	static int ToInt(object o) => (int)System.Convert.ToInt64(o is string s ? double.Parse(s, Inv) : o, Inv);
	static string Left(string s, int n) => s.Substring(0, Math.Min(s.Length, Math.Max(0, n)));

	static string StyleFormat(int style) => style switch
	{
		1 => "MM/dd/yy", 3 => "dd/MM/yy", 4 => "dd.MM.yy", 5 => "dd-MM-yy", 23 => "yyyy-MM-dd",
		101 => "MM/dd/yyyy", 102 => "yyyy.MM.dd", 103 => "dd/MM/yyyy", 104 => "dd.MM.yyyy", 105 => "dd-MM-yyyy",
		106 => "dd MMM yyyy", 107 => "MMM dd, yyyy", 108 or 8 or 24 => "HH:mm:ss", 110 => "MM-dd-yyyy", 111 => "yyyy/MM/dd", 112 => "yyyyMMdd",
		114 => "HH:mm:ss:fff", 20 or 120 => "yyyy-MM-dd HH:mm:ss", 21 or 121 => "yyyy-MM-dd HH:mm:ss.fff", 126 or 127 => "yyyy-MM-ddTHH:mm:ss.fff",
		0 or 100 => "MMM dd yyyy hh:mmtt",
		_ => throw new SqlError(281, $"{style} is not a valid style number when converting.")
	};

	static object Convert(object[] a, bool tryOnly)
	{
		var t = ColType.Parse(a[0]?.ToString()) ?? throw new SqlError(243, $"Type {a[0]} is not a defined system type.");
		object v = a[1];
		if (v == null || v is DBNull) return null;
		int style = a.Length > 2 && a[2] != null && a[2] is not DBNull ? ToInt(a[2]) : -1;
		try
		{
			if (t.Kind == Kind.String && style >= 0 && v is string ds && System.Text.RegularExpressions.Regex.IsMatch(ds, @"^\d{4}-\d\d-\d\d"))
			{
				var o = Values.ToDateTimeOffset(ds);
				string r = (HasOffset(ds) ? o.DateTime : Values.ToDateTime(ds)).ToString(StyleFormat(style), Inv);
				return t.Size > 0 && r.Length > t.Size ? r.Substring(0, t.Size) : r;
			}
			if (t.Kind is Kind.DateTime or Kind.DateTime2 or Kind.Date or Kind.DateTimeOffset && v is string s && style >= 0
				&& DateTime.TryParseExact(s.Trim(), [StyleFormat(style), StyleFormat(style) + " HH:mm:ss", StyleFormat(style) + " HH:mm:ss.fff"], Inv, DateTimeStyles.None, out var parsed))
				v = parsed;
			if (t.Kind == Kind.Time) return Values.ToDateTime(v is string ts && TimeSpan.TryParse(ts, Inv, out var tp) ? DateTime.MinValue.Add(tp) : v).ToString("HH:mm:ss.fffffff", Inv);
			var c = Engine.Coerce(v, t);
			if (t.Kind == Kind.Decimal && c is double d) return Math.Round(d, t.Scale);
			if (t.Kind == Kind.Binary && c is string bs) return System.Text.Encoding.UTF8.GetBytes(bs);
			return c;
		}
		catch (Exception) when (tryOnly) { return null; }
	}
}
