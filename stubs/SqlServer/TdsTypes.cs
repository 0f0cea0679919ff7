// SQL Server stand-in: TDS data types. Maps the declared T-SQL column types (kept by SQLite) to TDS
// type info, writes result values and the server's tokens, and reads typed RPC parameter values.
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Maps declared T-SQL type names to a kind and size, writes TDS tokens (done, error and info
/// messages, environment changes, column metadata and rows) into a memory buffer, and converts
/// between values as SQLite stores them and typed values. ColType.Parse picks the type,
/// TokenWriter.ColMetadata describes it, and TokenWriter.Row writes each value in the matching wire
/// form through the Values conversions, while ToStored turns typed values back into stored text or
/// numbers.
/// </summary>
public enum Kind { Int, Bit, Float, Decimal, Money, DateTime, DateTime2, Date, Time, DateTimeOffset, Guid, String, Binary }

/// <summary>The type of one result column or variable.</summary>
public class ColType
{
	public Kind Kind;
	public int Size = 4;          // Int: 1/2/4/8; String/Binary: max chars/bytes, -1 = max
	public byte Precision = 38, Scale;

	public static ColType Of(Kind k, int size = 4) => new ColType { Kind = k, Size = size };

	/// <summary>Parses a T-SQL type name such as "nvarchar(50)", "decimal(18,2)", "int", "varchar(max)".</summary>
	public static ColType Parse(string decl)
	{
		if (string.IsNullOrWhiteSpace(decl)) return null;
		string d = decl.Trim().ToLowerInvariant().Replace("[", "").Replace("]", "");
		if (d.StartsWith("dbo.")) d = d.Substring(4);
		string name = d, args = "";
		int p = d.IndexOf('(');
		if (p >= 0) { name = d.Substring(0, p).Trim(); args = d.Substring(p + 1).TrimEnd(')', ' '); }
		string[] a = args.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
		int Arg(int i, int def) => i < a.Length ? (a[i] == "max" ? -1 : int.TryParse(a[i], out int v) ? v : def) : def;
		switch (name)
		{
			case "int": case "integer": return Of(Kind.Int, 4);
			case "bigint": return Of(Kind.Int, 8);
			case "smallint": return Of(Kind.Int, 2);
			case "tinyint": return Of(Kind.Int, 1);
			case "bit": case "boolean": return Of(Kind.Bit, 1);
			// Here real becomes the same 8-byte float as float, whereas SQL Server's real is a
			// 4-byte float.
			case "float": case "real": case "double": return Of(Kind.Float, 8);
			case "decimal": case "numeric": return new ColType { Kind = Kind.Decimal, Size = 17, Precision = (byte)Arg(0, 18), Scale = (byte)Arg(1, 0) };
			// smallmoney is sent as 8-byte money here, whereas SQL Server's smallmoney is 4 bytes;
			// likewise smalldatetime below is sent as an 8-byte datetime, though SQL Server's
			// takes 4 bytes.
			case "money": case "smallmoney": return Of(Kind.Money, 8);
			case "datetime": case "smalldatetime": return Of(Kind.DateTime, 8);
			case "datetime2": return Of(Kind.DateTime2, 8);
			case "date": return Of(Kind.Date, 3);
			case "time": return Of(Kind.Time, 5);
			case "datetimeoffset": return Of(Kind.DateTimeOffset, 10);
			case "uniqueidentifier": return Of(Kind.Guid, 16);
			// All of these become the Unicode nvarchar wire type (0xE7 in TypeInfo), whereas SQL
			// Server sends varchar and char as non-Unicode types, and char and nchar as
			// fixed-length ones.
			case "nvarchar": case "varchar": case "nchar": case "char": case "sysname": case "text": case "ntext": case "xml":
				return Of(Kind.String, name is "text" or "ntext" or "xml" ? -1 : Arg(0, name == "sysname" ? 128 : 30));
			// rowversion and timestamp default to 30 bytes here, whereas in SQL Server they are
			// always 8 bytes.
			case "varbinary": case "binary": case "image": case "blob": case "rowversion": case "timestamp":
				return Of(Kind.Binary, name == "image" ? -1 : Arg(0, 30));
		}
		return null;
	}

	public bool IsStringLike => Kind is Kind.String or Kind.Guid or Kind.DateTime or Kind.DateTime2 or Kind.Date or Kind.Time or Kind.DateTimeOffset;
}

/// <summary>Builds a TDS token stream.</summary>
public class TokenWriter
{
	public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
	public readonly MemoryStream Buf = new();

	public void Byte(byte b) => Buf.WriteByte(b);
	public void Bytes(byte[] b) => Buf.Write(b, 0, b.Length);
	public void U16(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)v); Buf.Write(s); }
	public void I32(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); Buf.Write(s); }
	public void I64(long v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(s, v); Buf.Write(s); }
	public void BVarChar(string s) { s ??= ""; Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
	public void UsVarChar(string s) { s ??= ""; U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

	public void Done(byte token, int status, int curCmd, long count)
	{
		Byte(token); U16(status); U16(curCmd); I64(count);
	}

	/// <summary>ERROR (0xAA) or INFO (0xAB) token.</summary>
	public void Message(bool error, int number, byte state, byte cls, string text, string proc, int line)
	{
		var t = new TokenWriter();
		t.I32(number); t.Byte(state); t.Byte(cls); t.UsVarChar(text); t.BVarChar("SQLSTANDIN"); t.BVarChar(proc ?? ""); t.I32(line);
		Byte(error ? (byte)0xAA : (byte)0xAB); U16((int)t.Buf.Length); Bytes(t.Buf.ToArray());
	}

	public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
	{
		Byte(0xE3); U16(3 + newValue.Length + oldValue.Length); Byte(type);
		Byte((byte)newValue.Length); Bytes(newValue); Byte((byte)oldValue.Length); Bytes(oldValue);
	}

	public void EnvChangeString(byte type, string newValue, string oldValue)
	{
		var t = new TokenWriter(); t.Byte(type); t.BVarChar(newValue); t.BVarChar(oldValue);
		Byte(0xE3); U16((int)t.Buf.Length); Bytes(t.Buf.ToArray());
	}

	public void ColMetadata(IList<string> names, IList<ColType> types, IList<bool> identity = null)
	{
		Byte(0x81); U16(names.Count);
		for (int i = 0; i < names.Count; i++)
		{
			I32(0); U16(identity != null && identity[i] ? 0x0010 : 0x0001);
			TypeInfo(types[i]);
			BVarChar(names[i]);
		}
	}

	void TypeInfo(ColType t)
	{
		switch (t.Kind)
		{
			case Kind.Int: Byte(0x26); Byte((byte)t.Size); break;
			case Kind.Bit: Byte(0x68); Byte(1); break;
			case Kind.Float: Byte(0x6D); Byte(8); break;
			case Kind.Money: Byte(0x6E); Byte(8); break;
			case Kind.Decimal: Byte(0x6A); Byte(17); Byte(t.Precision); Byte(t.Scale); break;
			case Kind.DateTime: Byte(0x6F); Byte(8); break;
			case Kind.DateTime2: Byte(0x2A); Byte(7); break;
			case Kind.Date: Byte(0x28); break;
			case Kind.Time: Byte(0x29); Byte(7); break;
			case Kind.DateTimeOffset: Byte(0x2B); Byte(7); break;
			case Kind.Guid: Byte(0x24); Byte(16); break;
			case Kind.String: Byte(0xE7); U16(t.Size < 0 || t.Size > 4000 ? 0xFFFF : t.Size * 2); Bytes(Collation); break;
			case Kind.Binary: Byte(0xA5); U16(t.Size < 0 || t.Size > 8000 ? 0xFFFF : t.Size); break;
		}
	}

	public void Row(IList<ColType> types, object[] values)
	{
		Byte(0xD1);
		for (int i = 0; i < types.Count; i++) Value(types[i], values[i]);
	}

	static readonly DateTime Base1900 = new(1900, 1, 1), Base0001 = new(1, 1, 1);

	void Value(ColType t, object v)
	{
		bool plp = (t.Kind == Kind.String && (t.Size < 0 || t.Size > 4000)) || (t.Kind == Kind.Binary && (t.Size < 0 || t.Size > 8000));
		if (v == null || v is DBNull)
		{
			if (plp) I64(-1);
			else if (t.Kind is Kind.String or Kind.Binary) U16(0xFFFF);
			else Byte(0);
			return;
		}
		switch (t.Kind)
		{
			case Kind.Int:
				long l = Convert.ToInt64(v, CultureInfo.InvariantCulture);
				Byte((byte)t.Size);
				if (t.Size == 1) Byte((byte)l); else if (t.Size == 2) U16((int)l); else if (t.Size == 4) I32((int)l); else I64(l);
				break;
			case Kind.Bit: Byte(1); Byte(Values.ToBool(v) ? (byte)1 : (byte)0); break;
			case Kind.Float: Byte(8); I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, CultureInfo.InvariantCulture))); break;
			case Kind.Money:
				long m = (long)Math.Round(Values.ToDecimal(v) * 10000m);
				Byte(8); I32((int)(m >> 32)); I32((int)(m & 0xFFFFFFFF)); break;
			case Kind.Decimal:
				decimal dv = Math.Round(Values.ToDecimal(v), t.Scale);
				var bi = new BigInteger(Math.Abs(dv) * Pow10(t.Scale));
				byte[] mag = new byte[16]; bi.TryWriteBytes(mag, out _, isUnsigned: true);
				Byte(17); Byte(dv < 0 ? (byte)0 : (byte)1); Bytes(mag); break;
			case Kind.DateTime:
				var dt = Values.ToDateTime(v);
				Byte(8); I32((dt.Date - Base1900).Days); I32((int)Math.Round((dt - dt.Date).Ticks / (TimeSpan.TicksPerSecond / 300.0))); break;
			case Kind.DateTime2:
				var d2 = Values.ToDateTime(v);
				Byte(8); Time5((d2 - d2.Date).Ticks); Date3(d2); break;
			case Kind.Date: Byte(3); Date3(Values.ToDateTime(v)); break;
			case Kind.Time: Byte(5); Time5(v is TimeSpan ts ? ts.Ticks : TimeSpan.TryParse(v.ToString(), CultureInfo.InvariantCulture, out var tp) ? tp.Ticks : Values.ToDateTime(v).TimeOfDay.Ticks); break;
			case Kind.DateTimeOffset:
				var dto = Values.ToDateTimeOffset(v); var u = dto.UtcDateTime;
				Byte(10); Time5((u - u.Date).Ticks); Date3(u); U16((short)dto.Offset.TotalMinutes); break;
			case Kind.Guid: Byte(16); Bytes((v is Guid g ? g : Guid.Parse(v.ToString())).ToByteArray()); break;
			case Kind.String:
			case Kind.Binary:
				byte[] data = t.Kind == Kind.String ? Encoding.Unicode.GetBytes(Values.ToText(v)) : v is byte[] b ? b : Encoding.UTF8.GetBytes(v.ToString());
				if (plp) { I64(data.Length); if (data.Length > 0) { I32(data.Length); Bytes(data); } I32(0); }
				else { U16(data.Length); Bytes(data); }
				break;
		}
	}

	static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }
	void Time5(long ticks) { for (int i = 0; i < 5; i++) Byte((byte)(ticks >> (8 * i))); }
	void Date3(DateTime d) { int days = (d.Date - Base0001).Days; Byte((byte)days); Byte((byte)(days >> 8)); Byte((byte)(days >> 16)); }
}

/// <summary>Conversions between stored SQLite values and typed values.</summary>
public static class Values
{
	public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff", DateTime2Format = "yyyy-MM-dd HH:mm:ss.fffffff", DtoFormat = "yyyy-MM-dd HH:mm:ss.fffffff zzz";

	public static bool ToBool(object v) => v switch
	{
		bool b => b,
		long l => l != 0,
		double d => d != 0,
		string s => s.Equals("true", StringComparison.OrdinalIgnoreCase) || (long.TryParse(s, out long x) && x != 0),
		_ => Convert.ToBoolean(v, CultureInfo.InvariantCulture)
	};

	public static decimal ToDecimal(object v) => v is string s ? decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture) : Convert.ToDecimal(v, CultureInfo.InvariantCulture);

	public static DateTime ToDateTime(object v) => v switch
	{
		DateTime d => d,
		DateTimeOffset o => o.DateTime,
		string s when DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var o) && HasOffset(s) => o.DateTime,
		string s => DateTime.Parse(s, CultureInfo.InvariantCulture),
		double d => new DateTime(1900, 1, 1).AddDays(d),
		long l => new DateTime(1900, 1, 1).AddDays(l),
		_ => throw new FormatException("Conversion failed when converting date and/or time from character string.")
	};

	public static DateTimeOffset ToDateTimeOffset(object v) => v switch
	{
		DateTimeOffset o => o,
		DateTime d => new DateTimeOffset(DateTime.SpecifyKind(d, DateTimeKind.Unspecified), TimeSpan.Zero),
		string s => DateTimeOffset.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal),
		_ => new DateTimeOffset(ToDateTime(v), TimeSpan.Zero)
	};

	static bool HasOffset(string s) => s.Length > 10 && (s.EndsWith("Z") || System.Text.RegularExpressions.Regex.IsMatch(s, @"[+-]\d\d:\d\d$"));

	public static string ToText(object v) => v switch
	{
		null => null,
		DBNull => null,
		double d => d.ToString("R", CultureInfo.InvariantCulture),
		byte[] b => Encoding.UTF8.GetString(b),
		_ => Convert.ToString(v, CultureInfo.InvariantCulture)
	};

	/// <summary>A typed .NET value turned into what SQLite stores.</summary>
	public static object ToStored(object v) => v switch
	{
		null or DBNull => DBNull.Value,
		bool b => b ? 1L : 0L,
		byte or short or int or long => Convert.ToInt64(v),
		decimal m => (double)m,
		float f => (double)f,
		DateTime d => d.TimeOfDay.Ticks % TimeSpan.TicksPerMillisecond == 0 ? d.ToString(DateFormat, CultureInfo.InvariantCulture) : d.ToString(DateTime2Format, CultureInfo.InvariantCulture),
		DateTimeOffset o => o.ToString(DtoFormat, CultureInfo.InvariantCulture),
		TimeSpan t => t.ToString("c", CultureInfo.InvariantCulture),
		Guid g => g.ToString().ToUpperInvariant(),
		_ => v
	};
}
