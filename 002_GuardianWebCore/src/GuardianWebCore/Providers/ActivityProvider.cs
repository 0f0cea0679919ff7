/*
 * Supplies the distinct, non-empty ActivityType values from the Students table as
 * ActivityTypeModel objects in ascending order, holding the list in a static cache under one fixed
 * key. GetActivityTypesAsync runs the query inside the factory handed to the cache, and
 * ReaderToActivityType maps each returned row.
 */
using System.Data;
using System.Data.Common;
using GuardianWebCore.Models;
using UMS.Data.Controllers;

namespace GuardianWebCore.Providers
{
    public class ActivityProvider
    {
        private const string cacheKey = "ActivityTypes";
        private static readonly SimpleMemoryCache<List<ActivityTypeModel>> activityTypesCache = new SimpleMemoryCache<List<ActivityTypeModel>>();

        public static async Task<List<ActivityTypeModel>> GetActivityTypesAsync()
        {
            var data = await activityTypesCache.GetOrCreate(cacheKey, async () => {
                // When LanguageCenterFeatures is on for the first web settings entry, an extra
                // clause limits the result to the four listed codes; otherwise every non-null,
                // non-empty value is returned.
                string sql = @"
    Select Distinct ActivityType
    From Students
    Where
    (ActivityType Is Not Null)
    And (ActivityType <> '')
    " +
        (Settings.WebSettings[0].LanguageCenterFeatures ? "And ActivityType in ('FVU', 'KURSUS', 'DU', 'OBU')" : "") + @"
    Order By ActivityType
    ";
                using var conn = await SQLFunctions.Connect();
                return SqlHandler.ReadToModelList<ActivityTypeModel>(conn, sql, null, ReaderToActivityType);

            });
            return data;

        }
        public static ActivityTypeModel ReaderToActivityType(DataRow reader)
        {
            return new ActivityTypeModel
            {
                ActivityType = SqlHandler.SafeGetString(reader, nameof(ActivityTypeModel.ActivityType)),
            };
        }


    }
}
