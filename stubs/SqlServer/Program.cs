// SQL Server stand-in (no SQL Server runs here): a console program that listens on 127.0.0.1 and speaks
// enough TDS for Microsoft.Data.SqlClient as the project uses it, running the statements on an SQLite
// database file. It loads the schema scripts given on its command line (batches split on GO) into a fresh
// database first.
//
//   SqlServer --port 14330 [--db /path/file.db] [--schema Schema.sql]... [Schema2.sql ...]
//
// Prints "Listening on 127.0.0.1:<port>" once it accepts connections. Any login and password are accepted.
using System.Net;
using System.Net.Sockets;
using SqlServerStandIn;

int port = 14330;
string dbPath = null;
var schemas = new List<string>();
for (int i = 0; i < args.Length; i++)
{
	switch (args[i])
	{
		case "--port": port = int.Parse(args[++i]); break;
		case "--db": dbPath = args[++i]; break;
		case "--schema": schemas.Add(args[++i]); break;
		default: schemas.Add(args[i]); break;
	}
}
dbPath ??= Path.Combine(Path.GetTempPath(), $"sqlserver-standin-{Environment.ProcessId}.db");
foreach (var f in new[] { dbPath, dbPath + "-wal", dbPath + "-shm" }) File.Delete(f);

using (var engine = new Engine(dbPath))
{
	foreach (var file in schemas)
	{
		foreach (var batch in TSql.SplitGo(File.ReadAllText(file)))
		{
			engine.RunBatch(batch, new TokenWriter());
			if (engine.Errors.Count > 0)
			{
				Console.Error.WriteLine($"{file}: {string.Join("; ", engine.Errors)}\n{batch}");
				return 1;
			}
		}
	}
}

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"Listening on 127.0.0.1:{port} (database {dbPath})");
while (true)
{
	var client = listener.AcceptTcpClient();
	new Thread(() => new TdsConnection(client, dbPath).Run()) { IsBackground = true }.Start();
}
