using GuardianWebCore.Models;
using UMS.Data.Models.Absence;

namespace GuardianWebCore.Providers;

/// <summary>
/// The students a PAP user may see, with their absence in a period.
/// </summary>
public static class StudentsProvider
{
    public static SimpleMemoryCache<List<Student>> StudentsCache { get; set; } = new SimpleMemoryCache<List<Student>>();
    /// <summary>Cache of the lists read without absence percentages.</summary>
    public static SimpleMemoryCache<List<Student>> StudentsCacheNoAbs { get; set; } = new SimpleMemoryCache<List<Student>>();

    /// <summary>
    /// The user's students (all students when showAll), a page of them.
    /// </summary>
    /// <param name="withImg">false: the absence percentages are not computed.</param>
    public static Task<List<Student>> GetStudentsFromDB(User user, bool showAll, bool onlyActive, string activityType, ReportInterval reportInterval,
        bool withImg = true, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        throw new NotImplementedException("Students are not yet read.");
    }

    /// <summary>One of the user's students, with its absence in the period.</summary>
    public static Task<Student> GetStudentById(User user, int SLI_ID, string activityType, ReportInterval reportInterval)
    {
        throw new NotImplementedException("Students are not yet read.");
    }

    /// <summary>A student's name and personal data.</summary>
    public static Task<Student> GetStudentInfo(int SLI_ID)
    {
        throw new NotImplementedException("Students are not yet read.");
    }

    /// <summary>The students matching the search text that can be connected to the PAP user.</summary>
    public static Task<List<Student>> GetStudentsFromSLI(string searchString, int PAP_UserID)
    {
        throw new NotImplementedException("Students are not yet read.");
    }

    /// <summary>The SQL sentence with a filter on the activity type added ("all" or none: unchanged).</summary>
    public static string InjectActivityTypeFilterInline(string sql, string activityType)
    {
        throw new NotImplementedException("The activity type filter is not yet added.");
    }
}
