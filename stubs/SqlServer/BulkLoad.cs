// SQL Server stand-in: bulk load (SqlBulkCopy). The client first asks for the destination table's columns
// (a batch of SELECT @@TRANCOUNT, the table's columns under FMTONLY and sp_tablecollations_…), then sends
// "insert bulk <table> (<columns>) [with (…)]", then a BULK LOAD message (TDS type 0x07): COLMETADATA,
// ROW tokens and DONE. The rows go into the SQLite table; columns left NULL take their default unless
// KEEP_NULLS is asked for.
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public partial class TdsConnection
{
	string bulkTable;
	bool bulkKeepNulls;

	/// <summary>Answers the two batches of a bulk copy; false for any other batch.</summary>
	bool BulkBatch(string text, TokenWriter w)
	{
		var m = Regex.Match(text, @"^\s*insert\s+bulk\s+(.+?)\s*\(", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		if (m.Success)
		{
			bulkTable = TableName(m.Groups[1].Value);
			bulkKeepNulls = Regex.IsMatch(text, @"\)\s*with\s*\(.*KEEP_NULLS", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			w.Done(0xFD, 0, 0xC1, 0);
			return true;
		}
		m = Regex.Match(text, @"sp_tablecollations_\w+\s+N'((?:[^']|'')*)'", RegexOptions.IgnoreCase);
		if (!m.Success) return false;
		engine.BulkTarget(TableName(m.Groups[1].Value.Replace("''", "'")), text.Contains("#Column_Aliases"), w);
		return true;
	}

	static string TableName(string multipart)
	{
		var parts = Regex.Matches(multipart, @"\[((?:[^\]]|\]\])*)\]|[^.\[\]\s]+").Select(p => p.Groups[1].Success ? p.Groups[1].Value.Replace("]]", "]") : p.Value).ToList();
		return parts.Count == 0 ? multipart : parts[^1];
	}

	/// <summary>A BULK LOAD message: the rows of the table named by the last "insert bulk".</summary>
	void BulkLoad(byte[] msg, TokenWriter w)
	{
		var r = new Reader(msg);
		var names = new List<string>();
		var raw = new List<byte[]>();
		var rows = new List<object[]>();
		string table = bulkTable;
		bulkTable = null;   // the next bulk load needs its own insert bulk
		try
		{
			if (table == null) throw new SqlError(4861, "A bulk load was sent without an insert bulk statement before it.");
			if (r.Byte() != 0x81) throw new SqlError(4861, "The bulk load data does not start with column metadata.");
			int n = r.U16();
			for (int i = 0; i < n; i++)
			{
				r.I32(); r.U16();
				var c = new Param();
				ReadTypeInfoOnly(r, c);
				raw.Add(c.RawType);
				names.Add(r.Str(r.Byte()));
			}
			while (r.Pos < msg.Length && msg[r.Pos] == 0xD1)
			{
				r.Byte();
				var row = new object[n];
				for (int i = 0; i < n; i++) row[i] = ReadValueOfType(r, raw[i]);
				rows.Add(row);
			}
			if (r.Pos >= msg.Length || msg[r.Pos] != 0xFD) throw new SqlError(4861, "The bulk load data holds a token the stand-in does not read.");
		}
		catch (Exception e)
		{
			w.Message(true, 4861, 1, 16, e is SqlError ? e.Message : "The bulk load data could not be read: " + e.Message, "", 1);
			w.Done(0xFD, 0x02, 0xF0, 0);
			return;
		}
		engine.BulkInsert(table, names, rows, bulkKeepNulls, w);
	}
}

public partial class Engine
{
	/// <summary>The answer to SqlBulkCopy's first batch: transaction count, the table's columns (no rows), their collations[, column aliases].</summary>
	public void BulkTarget(string table, bool aliases, TokenWriter w)
	{
		var cols = TableColumns(table);
		if (cols.Count == 0)
		{
			w.Message(true, 208, 1, 16, $"Invalid object name '{table}'.", "", 1);
			w.Done(0xFD, 0x02, 0xC1, 0);
			return;
		}
		w.ColMetadata(new[] { "" }, new[] { ColType.Of(Kind.Int) });
		w.Row(new[] { ColType.Of(Kind.Int) }, new object[] { (long)tranCount });
		w.Done(0xFD, 0x11, 0xC1, 1);
		w.ColMetadata(cols.Select(c => c.Name).ToList(), cols.Select(c => c.Type).ToList(), cols.Select(c => c.Identity).ToList());
		w.Done(0xFD, 0x11, 0xC1, 0);
		var types = new[] { ColType.Of(Kind.Int), ColType.Of(Kind.String, 128), ColType.Of(Kind.Binary, 5), ColType.Of(Kind.String, 128) };
		w.ColMetadata(new[] { "colid", "name", "tds_collation", "collation" }, types);
		for (int i = 0; i < cols.Count; i++) w.Row(types, new object[] { (long)(i + 1), cols[i].Name, DBNull.Value, DBNull.Value });
		w.Done(0xFD, aliases ? 0x11 : 0x10, 0xC1, cols.Count);
		if (aliases)
		{
			w.ColMetadata(new[] { "Canonical_Column_Name", "Aliased_Column_Name" }, new[] { ColType.Of(Kind.String, 128), ColType.Of(Kind.String, 128) });
			w.Done(0xFD, 0x10, 0xC1, 0);
		}
	}

	/// <summary>Inserts the bulk-loaded rows in one go; a failing row leaves the table as it was.</summary>
	public void BulkInsert(string table, List<string> names, List<object[]> rows, bool keepNulls, TokenWriter w)
	{
		var cols = TableColumns(table).ToDictionary(c => c.Name, StringComparer.OrdinalIgnoreCase);
		try
		{
			Exec("SAVEPOINT bulk_load");
			try
			{
				foreach (var row in rows)
				{
					var use = Enumerable.Range(0, names.Count).Where(i => keepNulls || !(row[i] == null || row[i] is DBNull) || !cols.TryGetValue(names[i], out var c) || c.Default == null).ToList();
					using var cmd = db.CreateCommand();
					cmd.CommandText = use.Count == 0 ? $"INSERT INTO \"{table}\" DEFAULT VALUES"
						: $"INSERT INTO \"{table}\" ({string.Join(", ", use.Select(i => "\"" + names[i] + "\""))}) VALUES ({string.Join(", ", use.Select(i => "$p" + i))})";
					foreach (int i in use) cmd.Parameters.AddWithValue("$p" + i, Coerce(row[i] ?? DBNull.Value, cols.TryGetValue(names[i], out var c) ? c.Type : null));
					cmd.ExecuteNonQuery();
				}
				Exec("RELEASE bulk_load");
			}
			catch
			{
				Exec("ROLLBACK TO bulk_load"); Exec("RELEASE bulk_load");
				throw;
			}
			rowCount = rows.Count;
			w.Done(0xFD, 0x10, 0xF0, rows.Count);
		}
		catch (Exception e)
		{
			Error(w, e, new Scope());
			w.Done(0xFD, 0x02, 0xF0, 0);
		}
	}

	record BulkColumn(string Name, ColType Type, bool Identity, string Default);

	List<BulkColumn> TableColumns(string table)
	{
		using var c = db.CreateCommand();
		c.CommandText = "SELECT p.name, p.type, p.pk = 1 AND m.sql LIKE '%AUTOINCREMENT%', p.dflt_value FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name = $t COLLATE NOCASE ORDER BY p.cid";
		c.Parameters.AddWithValue("$t", table);
		using var r = c.ExecuteReader();
		var cols = new List<BulkColumn>();
		while (r.Read()) cols.Add(new BulkColumn(r.GetString(0), ColType.Parse(r.GetString(1)) ?? ColType.Of(Kind.String, -1), r.GetInt64(2) != 0, r.IsDBNull(3) ? null : r.GetString(3)));
		return cols;
	}
}
