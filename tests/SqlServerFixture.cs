// Test fixture: starts the SQL Server stand-in (stubs/SqlServer) as a child process on a free port of
// 127.0.0.1, with the program's schema script (002_GuardianWebCore/Database/Schema.sql) loaded into a
// temp database file, and stops it at dispose. Use it as a class fixture (a database per test class) or
// through the "SqlServer" collection.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.SqlClient;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public sealed class SqlServerFixture : IDisposable
    {
        private readonly Process process;
        private readonly List<string> output = new();

        /// <summary>Server as the programs' settings name it (SQLFunctions.SQLServer, UserManagement.ini SQLServer).</summary>
        public string Server => $"127.0.0.1,{Port}";
        public int Port { get; }
        public string Database => "Guardian";
        public string User => "sa";
        public string Password => "stand-in";
        public string DatabaseFile { get; }
        public string ConnectionString => $"Server=tcp:{Server};Database={Database};UID={User};PWD={Password};Encrypt=False;MultipleActiveResultSets=True";

        public SqlServerFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            DatabaseFile = Path.Combine(Path.GetTempPath(), $"sqlserver-standin-{Guid.NewGuid():N}.db");

            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "SqlServer.dll"), "--port", Port.ToString(), "--db", DatabaseFile,
                "--schema", Path.Combine(AppContext.BaseDirectory, "Database", "Schema.sql") })
            {
                start.ArgumentList.Add(arg);
            }
            var listening = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            process = new Process { StartInfo = start, EnableRaisingEvents = true };
            process.OutputDataReceived += (_, e) => { Record(e.Data); if (e.Data?.StartsWith("Listening on") == true) listening.TrySetResult(true); };
            process.ErrorDataReceived += (_, e) => Record(e.Data);
            process.Exited += (_, _) => listening.TrySetResult(false);
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!listening.Task.Wait(TimeSpan.FromSeconds(60)) || !listening.Task.Result)
            {
                Dispose();
                throw new InvalidOperationException("The SQL Server stand-in did not start:\n" + string.Join("\n", output));
            }
        }

        private void Record(string line)
        {
            if (line != null) lock (output) output.Add(line);
        }

        /// <summary>Runs a statement (seed data), values given as parameters @p0, @p1, ….</summary>
        public int Execute(string sql, params object[] values) => Run(sql, values, command => command.ExecuteNonQuery());

        /// <summary>The first column of the first row a query gives, values as in <see cref="Execute"/>.</summary>
        public object Scalar(string sql, params object[] values) => Run(sql, values, command => command.ExecuteScalar());

        private T Run<T>(string sql, object[] values, Func<SqlCommand, T> run)
        {
            using var connection = new SqlConnection(ConnectionString);
            connection.Open();
            using var command = new SqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return run(command);
        }

        /// <summary>Starts UserManagement as a program does: an ini file naming this server beside the program, then Init.</summary>
        public async Task<UserManagement.UserManagement> StartUserManagementAsync(string iniName)
        {
            File.WriteAllLines(Path.Combine(AppContext.BaseDirectory, iniName),
                [$"SQLServer = {Server}", $"DatabaseName = {Database}", $"SQLUser = {User}", $"SQLPassword = {Password}"]);
            var um = new UserManagement.UserManagement();
            await um.Init(iniName);
            return um;
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill(true);
                    process.WaitForExit(10000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
            SqlConnection.ClearAllPools();
            foreach (var file in new[] { DatabaseFile, DatabaseFile + "-wal", DatabaseFile + "-shm" })
            {
                File.Delete(file);
            }
        }
    }

    [CollectionDefinition("SqlServer")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}
