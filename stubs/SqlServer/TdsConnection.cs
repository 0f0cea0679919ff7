// SQL Server stand-in: one client connection on the wire. Pre-login (no encryption), LOGIN7, MARS (SMP)
// sessions, SQL batches, RPC requests (sp_executesql, procedures by name, table-valued parameters),
// transaction manager requests, attention and bulk loads (BulkLoad.cs); the statements go to Engine.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>A parameter of an RPC request, its value as SQLite stores it.</summary>
public class Param
{
	public string Name;
	public ColType Type;
	public object Value;
	public Tvp Table;
	public byte[] RawType;
}

/// <summary>The rows of a table-valued parameter.</summary>
public class Tvp
{
	public string TypeName;
	public List<ColType> Types = new();
	public List<object[]> Rows = new();
}

public partial class TdsConnection
{
	/// <summary>
	/// Packets always go out at this size. The packet size a client asks for in LOGIN7 is not read
	/// and no packet-size change is reported, whereas SQL Server settles on a size during login.
	/// </summary>
	const int PacketSize = 4096;
	readonly NetworkStream stream;
	readonly Engine engine;
	bool mars;
	readonly Dictionary<int, MemoryStream> pending = new();
	readonly Dictionary<int, uint> sendSeq = new();
	readonly Dictionary<int, uint> recvSeq = new();

	public TdsConnection(TcpClient client, string dbPath)
	{
		client.NoDelay = true;
		stream = client.GetStream();
		engine = new Engine(dbPath);
	}

	public void Run()
	{
		try
		{
			// Pre-login and LOGIN7 come as plain TDS packets.
			var (type, msg) = ReadMessage();
			if (type == 0x12) { SendPrelogin(msg); (type, msg) = ReadMessage(); }
			if (type != 0x10) return;
			SendLoginAck(msg, -1);
			if (!mars)
			{
				while (true) { (type, msg) = ReadMessage(); Handle(type, msg, -1); }
			}
			var head = new byte[16];
			while (true)
			{
				ReadExact(head, 16);
				int flags = head[1], sid = BinaryPrimitives.ReadUInt16LittleEndian(head.AsSpan(2));
				int length = BinaryPrimitives.ReadInt32LittleEndian(head.AsSpan(4));
				uint seq = BinaryPrimitives.ReadUInt32LittleEndian(head.AsSpan(8));
				if ((flags & 0x08) == 0) continue;   // SYN, ACK, FIN carry no data
				var packet = new byte[length - 16];
				ReadExact(packet, packet.Length);
				recvSeq[sid] = seq;
				WriteSmp(0x02, sid, Array.Empty<byte>());
				if (!pending.TryGetValue(sid, out var buf)) pending[sid] = buf = new MemoryStream();
				buf.Write(packet, 8, packet.Length - 8);
				if ((packet[1] & 0x01) != 0)
				{
					pending.Remove(sid);
					Handle(packet[0], buf.ToArray(), sid);
				}
			}
		}
		catch (Exception e) when (e is IOException or EndOfStreamException or SocketException or ObjectDisposedException) { }
		finally { engine.Dispose(); stream.Dispose(); }
	}

	void ReadExact(byte[] b, int n)
	{
		int off = 0;
		while (off < n) { int r = stream.Read(b, off, n - off); if (r <= 0) throw new EndOfStreamException(); off += r; }
	}

	(byte type, byte[] data) ReadMessage()
	{
		var ms = new MemoryStream(); var h = new byte[8]; byte type;
		while (true)
		{
			ReadExact(h, 8); type = h[0];
			int len = BinaryPrimitives.ReadUInt16BigEndian(h.AsSpan(2));
			var body = new byte[len - 8]; ReadExact(body, body.Length); ms.Write(body);
			if ((h[1] & 0x01) != 0) return (type, ms.ToArray());
		}
	}

	void Send(byte[] tokens, int sid)
	{
		int off = 0;
		do
		{
			int n = Math.Min(PacketSize - 8, tokens.Length - off);
			var p = new byte[n + 8];
			p[0] = 0x04; p[1] = (byte)(off + n >= tokens.Length ? 1 : 0);
			BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(2), (ushort)(n + 8));
			p[6] = 1;
			Array.Copy(tokens, off, p, 8, n);
			if (sid < 0) stream.Write(p); else WriteSmp(0x08, sid, p);
			off += n;
		} while (off < tokens.Length);
		stream.Flush();
	}

	void WriteSmp(byte flags, int sid, byte[] payload)
	{
		sendSeq.TryGetValue(sid, out uint s);
		if (flags == 0x08) sendSeq[sid] = ++s;
		recvSeq.TryGetValue(sid, out uint r);
		var h = new byte[16 + payload.Length];
		h[0] = 0x53; h[1] = flags;
		BinaryPrimitives.WriteUInt16LittleEndian(h.AsSpan(2), (ushort)sid);
		BinaryPrimitives.WriteInt32LittleEndian(h.AsSpan(4), h.Length);
		BinaryPrimitives.WriteUInt32LittleEndian(h.AsSpan(8), s);
		BinaryPrimitives.WriteUInt32LittleEndian(h.AsSpan(12), r + 4);
		payload.CopyTo(h, 16);
		stream.Write(h);
	}

	void SendPrelogin(byte[] msg)
	{
		// Client options: token, offset, length ... 0xFF. Echo the MARS wish, refuse encryption.
		for (int i = 0; msg[i] != 0xFF; i += 5)
		{
			if (msg[i] == 0x04)
			{
				int o = BinaryPrimitives.ReadUInt16BigEndian(msg.AsSpan(i + 1));
				mars = msg[o] == 1;
			}
		}
		byte[][] data = { new byte[] { 16, 0, 0x10, 0x7A, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[] { (byte)(mars ? 1 : 0) } };
		byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
		var t = new MemoryStream(); int offset = tokens.Length * 5 + 1;
		for (int i = 0; i < tokens.Length; i++)
		{
			t.WriteByte(tokens[i]); t.WriteByte((byte)(offset >> 8)); t.WriteByte((byte)offset); t.WriteByte(0); t.WriteByte((byte)data[i].Length);
			offset += data[i].Length;
		}
		t.WriteByte(0xFF);
		foreach (var d in data) t.Write(d);
		Send(t.ToArray(), -1);
	}

	/// <summary>
	/// The user name and password in LOGIN7 are never read, so every login is accepted; SQL Server
	/// checks them and fails a bad login with error 18456. The database name is echoed back without
	/// checking that it exists.
	/// </summary>
	void SendLoginAck(byte[] login, int sid)
	{
		int dbOff = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(68)), dbLen = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(70));
		string db = Encoding.Unicode.GetString(login, dbOff, dbLen * 2);
		var w = new TokenWriter();
		if (db != "") w.EnvChangeString(1, db, "master");
		w.EnvChange(7, TokenWriter.Collation, Array.Empty<byte>());
		var ack = new TokenWriter();
		ack.Byte(1); ack.Byte(0x74); ack.Byte(0); ack.Byte(0); ack.Byte(0x04);
		ack.BVarChar("Microsoft SQL Server"); ack.Byte(16); ack.Byte(0); ack.Byte(0x10); ack.Byte(0x7A);
		w.Byte(0xAD); w.U16((int)ack.Buf.Length); w.Bytes(ack.Buf.ToArray());
		w.Done(0xFD, 0, 0, 0);
		Send(w.Buf.ToArray(), sid);
	}

	void Handle(byte type, byte[] msg, int sid)
	{
		var w = new TokenWriter();
		switch (type)
		{
			case 0x01:
			{
				int skip = BinaryPrimitives.ReadInt32LittleEndian(msg);
				string batch = Encoding.Unicode.GetString(msg, skip, msg.Length - skip);
				if (!BulkBatch(batch, w)) engine.RunBatch(batch, w);
				break;
			}
			case 0x03: Rpc(msg, w); break;
			// Attention is acknowledged at once. Each request is handled to its end before the
			// next message is read, so nothing is stopped, whereas SQL Server cancels the running
			// request.
			case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
			case 0x07: BulkLoad(msg, w); break;
			case 0x0E:
			{
				int skip = BinaryPrimitives.ReadInt32LittleEndian(msg);
				int req = BinaryPrimitives.ReadUInt16LittleEndian(msg.AsSpan(skip));
				engine.TransactionRequest(req == 5 ? "BEGIN" : req == 7 ? "COMMIT" : req == 8 ? "ROLLBACK" : "", w);
				w.Done(0xFD, 0, 0, 0);
				break;
			}
			default:
				w.Message(true, 40000, 1, 16, $"TDS message type {type} is not supported by the stand-in.", "", 1);
				w.Done(0xFD, 0x02, 0, 0);
				break;
		}
		Send(w.Buf.ToArray(), sid);
	}

	void Rpc(byte[] msg, TokenWriter w)
	{
		var r = new Reader(msg);
		r.Pos = r.I32();
		int nameLen = r.U16();
		// Of the procedure IDs a client can send in place of a name, only 10 (sp_executesql) is
		// recognised. Any other, such as those for sp_prepare or sp_execute, becomes "?".
		string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Str(nameLen);
		r.U16();
		var ps = new List<Param>();
		// Reading stops at the first byte of 0x80 or above, so only the first request of an RPC
		// batch is run. SQL Server also runs each request that follows the separator.
		while (r.Pos < msg.Length && msg[r.Pos] < 0x80)
		{
			var p = new Param { Name = r.Str(r.Byte()) };
			// The parameter status byte, which in TDS marks a by-reference (output) parameter, is
			// skipped, so Param carries no output flag.
			r.Byte();
			ReadTyped(r, p);
			ps.Add(p);
		}
		engine.RunRpc(proc, ps, w);
	}

	static void ReadTyped(Reader r, Param p)
	{
		byte t = r.Byte();
		switch (t)
		{
			case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: case 0x3B: case 0x7A:
			{
				r.Byte();
				int len = r.Byte();
				p.Type = ColType.Of(t switch { 0x26 => Kind.Int, 0x68 => Kind.Bit, 0x6D or 0x3B => Kind.Float, 0x6F => Kind.DateTime, 0x24 => Kind.Guid, _ => Kind.Money }, len);
				if (len == 0) return;
				var b = r.Take(len);
				p.Value = t switch
				{
					0x26 => len == 1 ? b[0] : len == 2 ? BinaryPrimitives.ReadInt16LittleEndian(b) : len == 4 ? BinaryPrimitives.ReadInt32LittleEndian(b) : BinaryPrimitives.ReadInt64LittleEndian(b),
					0x68 => b[0] != 0,
					0x6D or 0x3B => len == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
					0x6F => len == 4
						? new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(b)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(2)))
						: new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(b)).AddTicks((long)Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(4)) * (TimeSpan.TicksPerSecond / 300.0))),
					0x24 => new Guid(b),
					_ => len == 4 ? BinaryPrimitives.ReadInt32LittleEndian(b) / 10000m : (((long)BinaryPrimitives.ReadInt32LittleEndian(b) << 32) | BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(4))) / 10000m
				};
				break;
			}
			case 0x38: p.Type = ColType.Of(Kind.Int, 4); p.Value = BinaryPrimitives.ReadInt32LittleEndian(r.Take(4)); break;
			case 0x7F: p.Type = ColType.Of(Kind.Int, 8); p.Value = BinaryPrimitives.ReadInt64LittleEndian(r.Take(8)); break;
			case 0x34: p.Type = ColType.Of(Kind.Int, 2); p.Value = BinaryPrimitives.ReadInt16LittleEndian(r.Take(2)); break;
			case 0x30: p.Type = ColType.Of(Kind.Int, 1); p.Value = r.Byte(); break;
			case 0x32: p.Type = ColType.Of(Kind.Bit, 1); p.Value = r.Byte() != 0; break;
			case 0x3E: p.Type = ColType.Of(Kind.Float, 8); p.Value = BitConverter.ToDouble(r.Take(8)); break;
			case 0x6A: case 0x6C:
			{
				r.Byte(); byte prec = r.Byte(), scale = r.Byte();
				p.Type = new ColType { Kind = Kind.Decimal, Size = 17, Precision = prec, Scale = scale };
				int len = r.Byte();
				if (len == 0) return;
				var b = r.Take(len);
				var mag = new System.Numerics.BigInteger(b.AsSpan(1), isUnsigned: true);
				decimal v = (decimal)mag; for (int i = 0; i < scale; i++) v /= 10;
				p.Value = b[0] == 1 ? v : -v;
				break;
			}
			case 0x28: case 0x29: case 0x2A: case 0x2B:
			{
				int scale = t == 0x28 ? 0 : r.Byte();
				p.Type = ColType.Of(t switch { 0x28 => Kind.Date, 0x29 => Kind.Time, 0x2A => Kind.DateTime2, _ => Kind.DateTimeOffset });
				int len = r.Byte();
				if (len == 0) return;
				var b = r.Take(len);
				int tl = t == 0x28 ? 0 : (scale <= 2 ? 3 : scale <= 4 ? 4 : 5);
				long ticks = 0; for (int i = 0; i < tl; i++) ticks |= (long)b[i] << (8 * i);
				for (int i = scale; i < 7; i++) ticks *= 10;
				int days = t == 0x29 ? 0 : b[tl] | (b[tl + 1] << 8) | (b[tl + 2] << 16);
				var dt = new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks);
				p.Value = t switch
				{
					0x28 => dt.Date,
					0x29 => TimeSpan.FromTicks(ticks),
					0x2A => dt,
					_ => new DateTimeOffset(dt, TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes(BinaryPrimitives.ReadInt16LittleEndian(b.AsSpan(tl + 3))))
				};
				break;
			}
			case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD: case 0xF1:
			{
				bool text = t != 0xA5 && t != 0xAD;
				int max;
				if (t == 0xF1) { max = 0xFFFF; if (r.Byte() == 1) { r.Str(r.Byte()); r.Str(r.Byte()); r.Str(r.U16()); } }
				else { max = r.U16(); if (text) r.Take(5); }
				bool unicode = t is 0xE7 or 0xEF or 0xF1;
				p.Type = ColType.Of(text ? Kind.String : Kind.Binary, max == 0xFFFF ? -1 : unicode ? max / 2 : max);
				byte[] data = max == 0xFFFF ? r.Plp() : r.Short();
				if (data == null) return;
				p.Value = text ? (unicode ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data)) : data;
				break;
			}
			case 0xF3: p.Table = ReadTvp(r); break;
			default: throw new NotSupportedException($"Parameter type 0x{t:X2} is not supported by the stand-in.");
		}
	}

	static Tvp ReadTvp(Reader r)
	{
		var tvp = new Tvp();
		r.Str(r.Byte()); r.Str(r.Byte()); tvp.TypeName = r.Str(r.Byte());
		int n = r.U16();
		if (n == 0xFFFF) n = 0;
		var cols = new List<Param>();
		for (int i = 0; i < n; i++)
		{
			r.I32(); r.U16();
			var c = new Param();
			ReadTypeInfoOnly(r, c);
			r.Str(r.Byte());
			cols.Add(c);
			tvp.Types.Add(c.Type);
		}
		while (true)
		{
			byte tok = r.Byte();
			if (tok == 0x00) break;
			if (tok == 0x10) { int k = r.U16(); r.Take(k * 3); }
			else if (tok == 0x11) { int k = r.U16(); r.Take(k * 2); }
		}
		while (r.Byte() == 0x01)
		{
			var row = new object[n];
			for (int i = 0; i < n; i++) row[i] = Values.ToStored(ReadValueOfType(r, cols[i].RawType));
			tvp.Rows.Add(row);
		}
		return tvp;
	}

	// TVP columns: type info first, values later in the rows.
	static void ReadTypeInfoOnly(Reader r, Param c)
	{
		int start = r.Pos;
		byte t = r.Byte();
		switch (t)
		{
			case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: r.Byte(); break;
			case 0x6A: case 0x6C: r.Take(3); break;
			case 0x29: case 0x2A: case 0x2B: r.Byte(); break;
			case 0x28: break;
			case 0xE7: case 0xA7: case 0xEF: case 0xAF: r.Take(7); break;
			case 0xA5: case 0xAD: r.Take(2); break;
			default: throw new NotSupportedException($"Table-valued parameter column type 0x{t:X2} is not supported by the stand-in.");
		}
		c.RawType = r.Data[start..r.Pos];
		var probe = new Param();
		bool two = t is 0xE7 or 0xA7 or 0xEF or 0xAF or 0xA5 or 0xAD;
		byte[] nul = !two ? new byte[] { 0 } : BinaryPrimitives.ReadUInt16LittleEndian(c.RawType.AsSpan(1)) == 0xFFFF ? Enumerable.Repeat((byte)0xFF, 8).ToArray() : new byte[] { 0xFF, 0xFF };
		var pr = new Reader(c.RawType.Concat(nul).ToArray());
		ReadTyped(pr, probe);
		c.Type = probe.Type;
	}

	static object ReadValueOfType(Reader r, byte[] typeInfo)
	{
		// Re-read the value with the column's type info in front of it.
		int len = ValueLength(r, typeInfo);
		var p = new Param();
		ReadTyped(new Reader(typeInfo.Concat(r.Take(len)).ToArray()), p);
		return p.Value;
	}

	static int ValueLength(Reader r, byte[] ti)
	{
		byte t = ti[0];
		bool twoByte = t is 0xE7 or 0xA7 or 0xEF or 0xAF or 0xA5 or 0xAD;
		if (!twoByte) return 1 + r.Data[r.Pos];
		int max = BinaryPrimitives.ReadUInt16LittleEndian(ti.AsSpan(1));
		if (max != 0xFFFF) { int l = BinaryPrimitives.ReadUInt16LittleEndian(r.Data.AsSpan(r.Pos)); return 2 + (l == 0xFFFF ? 0 : l); }
		int pos = r.Pos;
		long total = BinaryPrimitives.ReadInt64LittleEndian(r.Data.AsSpan(pos)); pos += 8;
		if (total == -1) return 8;
		while (true) { int c = BinaryPrimitives.ReadInt32LittleEndian(r.Data.AsSpan(pos)); pos += 4 + c; if (c == 0) break; }
		return pos - r.Pos;
	}

	public class Reader
	{
		public readonly byte[] Data; public int Pos;
		public Reader(byte[] d) { Data = d; }
		public byte Byte() => Data[Pos++];
		public int U16() { int v = BinaryPrimitives.ReadUInt16LittleEndian(Data.AsSpan(Pos)); Pos += 2; return v; }
		public int I32() { int v = BinaryPrimitives.ReadInt32LittleEndian(Data.AsSpan(Pos)); Pos += 4; return v; }
		public byte[] Take(int n) { var b = Data[Pos..(Pos + n)]; Pos += n; return b; }
		public string Str(int chars) => Encoding.Unicode.GetString(Take(chars * 2));
		public byte[] Short() { int l = U16(); return l == 0xFFFF ? null : Take(l); }
		public byte[] Plp()
		{
			long total = BinaryPrimitives.ReadInt64LittleEndian(Data.AsSpan(Pos)); Pos += 8;
			if (total == -1) return null;
			var ms = new MemoryStream();
			while (true) { int c = I32(); if (c == 0) break; ms.Write(Take(c)); }
			return ms.ToArray();
		}
	}
}
