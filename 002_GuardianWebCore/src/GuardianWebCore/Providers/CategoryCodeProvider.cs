/*
 * Returns the distinct, non-empty Internship_CategoryCode values from Students in ascending order
 * as plain strings, keeping the list in a static cache under a fixed key. The query runs inside
 * the cache factory, and ReaderToCategoryCode pulls the single column from each row.
 */
using System.Data;
using System.Data.Common;
using GuardianWebCore.Models;
using UMS.Data.Controllers;

namespace GuardianWebCore.Providers
{
    public class CategoryCodeProvider
    {
        private const string cacheKey = "CategoryCodes";
        private static readonly SimpleMemoryCache<List<string>> categoryCodesCache = new SimpleMemoryCache<List<string>>();

        public static async Task<List<string>> GetCategoryCodesAsync()
        {
            var data = await categoryCodesCache.GetOrCreate(cacheKey, async () => {
                string sql = @"
    Select Distinct Internship_CategoryCode
    From Students
    Where
    (Internship_CategoryCode Is Not Null)
    And (Internship_CategoryCode <> '')
    Order By Internship_CategoryCode
    ";
                using var conn = await SQLFunctions.Connect();
                return SqlHandler.ReadToModelList<string>(conn, sql, null, ReaderToCategoryCode);
            });
            return data;

        }
        public static string ReaderToCategoryCode(DataRow reader)
        {
            // Reads by the literal column name, which must match the column selected in the query
            // above.
            return SqlHandler.SafeGetString(reader, "Internship_CategoryCode");
        }

    }
}
