using System.Data;
using Microsoft.Data.SqlClient;

namespace UMS.Data.Controllers
{
    public static class SQL
    {
        /// <summary>
        /// A table-valued parameter of type dbo.UMSIntID (one int column, ID) holding the ids,
        /// for queries such as "Where X In (Select ID From @IDs)".
        /// </summary>
        public static SqlParameter ConvertToSQLParameter(List<int> ids, string parameterName)
        {
            var table = new DataTable();
            table.Columns.Add("ID", typeof(int));
            foreach (int id in ids)
            {
                table.Rows.Add(id);
            }
            return new SqlParameter(parameterName, SqlDbType.Structured)
            {
                TypeName = "dbo.UMSIntID",
                Value = table
            };
        }
    }
}
