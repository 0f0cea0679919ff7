/*
 * Holds SQL Server connection settings in static fields that must be assigned before Connect is
 * called. Connect builds a connection string from them and returns an open connection, which the
 * caller owns and disposes. GetLanguageString returns Danish and English text for an id, caching
 * the results in one process-wide list and filling misses from LanguageWebPageObjects through
 * GetLanguageStringFromDB.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Data.SqlClient;
using GuardianWebCore.Utils;

namespace GuardianWebCore.Providers;

public static class SQLFunctions
{
	public static int ConnectionTimeOut = 30;
	public static int CommandTimeOut = 1800;
	public static string SQLServer = "";
	public static string SQLServerDataBaseName = "";
	public static string SQLServerUser = "";
	public static string SQLServerPassword = "";
	public static bool SQLConnectionEncryption = false;
	public static bool SQLConnectionTrustServerCertificate = false;

	static IMemoryCache _cache = new MemoryCache(new MemoryCacheOptions{});

	public static async Task<SqlConnection> Connect()
	{
		SqlConnection localSQLConnection = new SqlConnection();
		// The tcp: prefix forces TCP to the server, and MARS lets several readers stay open on one
		// connection.
		string connstring = $"Server=tcp:{SQLServer};Database={SQLServerDataBaseName};Connection Timeout={ConnectionTimeOut};TrustServerCertificate={SQLConnectionTrustServerCertificate};MultipleActiveResultSets=True;Encrypt={SQLConnectionEncryption};Application Name={"\"Guardian\""}";
		// An empty user name selects Windows integrated login; otherwise quotes are doubled so a
		// value stays inside its quoted field, e.g. a'b becomes 'a''b'.
		if (SQLServerUser != "")
		{
			connstring += $";UID='{SQLServerUser.Replace("'","''")}';PWD='{SQLServerPassword.Replace("'", "''")}'";
		}
		else
		{
			connstring += ";Trusted_Connection=Yes";
		}
		localSQLConnection.ConnectionString = connstring;
		try
		{
			await localSQLConnection.OpenAsync();
		}
		catch
		{
			// The caller never receives a connection that failed to open, so it is disposed here
			// before rethrowing.
			localSQLConnection.Dispose();
			throw;
		}
		return localSQLConnection;
	}

	public static async Task<LanguageString> GetLanguageString(int id)
	{
		// All strings share one cache entry holding a mutable List, which is locked around each
		// read and add because concurrent requests share it.
		string cacheKey = "Language";
		bool ok = _cache.TryGetValue(cacheKey, out List<LanguageString> languageString);
		if (!ok)
		{
			languageString = new List<LanguageString>();
			_cache.Set(cacheKey, languageString);
		}
		LanguageString li;
		lock (languageString)
		{
			li = languageString.FirstOrDefault(p => p.id == id);
		}
		if (li == null)
		{
			// Only strings that are found get added; an id with no row goes to the database again
			// on every call.
			li =  await GetLanguageStringFromDB(id);
			if (li != null)
			{
				lock (languageString)
				{
					languageString.Add(li);
				}
				_cache.Set(cacheKey, languageString);
			}
		}
		return li;
	}

	public static async Task<LanguageString> GetLanguageStringFromDB(int id)
    {
		string sqlq = $@"  
       Select Danish, English  
       From LanguageWebPageObjects  
       Where  
       objectid = @objid  
       ";
       var con = (await SqlUtil.ReadSql(sqlq, new { objid = id}, myReader =>
        {
            // Only the first row is read, and null is returned when the query finds no rows.
            if (myReader.HasRows)
            {
                myReader.Read();
                LanguageString li = new LanguageString
				{
					id = id,
					da = myReader["Danish"].ToString(),
					en = myReader["English"].ToString()
                };
                return li;
            }

            return null;
        }));
		return con;
	}

	public class LanguageString
	{
		public int id;
		public string da;
		public string en;
    }
}
