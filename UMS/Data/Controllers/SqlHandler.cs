using System.Data;
using Microsoft.Data.SqlClient;

namespace UMS.Data.Controllers
{
    /// <summary>Reads query results on an open connection into data sets and model lists.</summary>
    public static class SqlHandler
    {
        /// <summary>Runs the query with its parameters and returns all its result sets.</summary>
        public static DataSet ReadSqlDataset(SqlConnection connection, string sql, List<SqlParameter>? parameters)
        {
            using var command = new SqlCommand(sql, connection);
            if (parameters != null)
            {
                command.Parameters.AddRange(parameters.ToArray());
            }
            var dataSet = new DataSet();
            using var adapter = new SqlDataAdapter(command);
            adapter.Fill(dataSet);
            command.Parameters.Clear();
            return dataSet;
        }

        /// <summary>Runs the query and turns each row of its first result set into a model.</summary>
        public static List<T> ReadToModelList<T>(SqlConnection connection, string sql, List<SqlParameter>? parameters, Func<DataRow, T> map)
        {
            DataSet dataSet = ReadSqlDataset(connection, sql, parameters);
            if (dataSet.Tables.Count == 0)
            {
                return new List<T>();
            }
            return dataSet.Tables[0].Rows.Cast<DataRow>().Select(map).ToList();
        }

        /// <summary>The column's text, or "" when it is NULL.</summary>
        public static string SafeGetString(this DataRow row, string columnName)
        {
            return row.IsNull(columnName) ? "" : row[columnName].ToString();
        }

        public static bool IsDBNull(DataRow row, int columnIndex)
        {
            return row.IsNull(columnIndex);
        }
    }
}
