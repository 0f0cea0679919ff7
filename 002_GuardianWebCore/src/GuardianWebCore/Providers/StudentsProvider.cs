using System.Data;
using Microsoft.Data.SqlClient;
using GuardianWebCore.Models;
using UMS.Data.Controllers;
using UMS.Data.Controllers.Absence.Generators;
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
    public static async Task<List<Student>> GetStudentsFromDB(User user, bool showAll, bool onlyActive, string activityType, ReportInterval reportInterval,
        bool withImg = true, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        List<string> codes = user.ViewAllUsersDBFieldValues ?? new List<string>();
        string key = $"{user.ID}|{showAll}|{onlyActive}|{activityType}|{reportInterval.FromDate:O}|{reportInterval.ToDate:O}|{string.Join("|", codes)}";
        var cache = withImg ? StudentsCache : StudentsCacheNoAbs;
        List<Student> students = await cache.GetOrCreate(key, async () =>
        {
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@PAP_Users_ID", user.ID),
                new SqlParameter("@ShowAll", showAll),
                new SqlParameter("@OnlyActive", onlyActive),
                new SqlParameter("@ActivityType", IsAll(activityType) ? "" : activityType)
            };
            string sql = InjectSettings(Properties.Resources.GetStudents, user, parameters);
            return await ReadStudents(sql, parameters, withImg ? activityType ?? "All" : null, reportInterval);
        });
        int skip = (int)Math.Min((long)pageIndex * pageSize, int.MaxValue);
        return students.Skip(skip).Take(pageSize).ToList();
    }

    /// <summary>One of the user's students, with its absence in the period, its DU dates, current module and connection history.</summary>
    public static async Task<Student> GetStudentById(User user, int SLI_ID, string activityType, ReportInterval reportInterval)
    {
        var parameters = new List<SqlParameter>
        {
            new SqlParameter("@PAP_Users_ID", user.ID),
            new SqlParameter("@SLI_ID", SLI_ID)
        };
        string sql = InjectSettings(Properties.Resources.GetStudentById, user, parameters);
        Student student = (await ReadStudents(sql, parameters, activityType ?? "All", reportInterval)).FirstOrDefault();
        if (student != null)
        {
            await ReadEnrolment(student);
        }
        return student;
    }

    /// <summary>
    /// The DU dates (start and end of the student's DU activity in Students), the current module (the next module
    /// test) and the PAP users the student has been connected to (PAP_Connections_log).
    /// </summary>
    private static async Task ReadEnrolment(Student student)
    {
        const string sql = @"
Select Top 1 StartDato, SlutDato From Students Where (SLI_ID = @SLI_ID) And (UserTypes_ID = 1) And (ActivityType = 'DU') Order By ID

Select PAP_Users_ID, StartDate, EndDate, IsNull(GivenName, '') + ' ' + IsNull(SurName, '') As FullName, CategoryCode
From PAP_Connections_log
Where SLI_ID = @SLI_ID
Order By StartDate
";
        using SqlConnection conn = await SQLFunctions.Connect();
        DataSet data = SqlHandler.ReadSqlDataset(conn, sql, new List<SqlParameter> { new SqlParameter("@SLI_ID", student.SLI_ID) });
        DataRow du = data.Tables[0].Rows.Cast<DataRow>().FirstOrDefault();
        student.DURetStartDate = du?.SafeGetString("StartDato") ?? "";
        student.DURetEndDate = du?.SafeGetString("SlutDato") ?? "";
        student.CurrentModule = ExtendedMunicipalityAccessGenerator.GetDanishEducationModuleTestStatus(conn, student.SLI_ID).NextModuleTest ?? "";
        student.HistoryConnection = data.Tables[1].Rows.Cast<DataRow>().Select(row => new HistoryConnection
        {
            SLI_ID = student.SLI_ID,
            Pap_Users_ID = Convert.ToInt32(row["PAP_Users_ID"]),
            StartDate = Convert.ToDateTime(row["StartDate"]),
            EndDate = row.IsNull("EndDate") ? null : Convert.ToDateTime(row["EndDate"]),
            FullName = row.SafeGetString("FullName").Trim(),
            CategoryCode = row.SafeGetString("CategoryCode")
        }).ToList();
    }

    /// <summary>A student's name and personal data.</summary>
    public static async Task<Student> GetStudentInfo(int SLI_ID)
    {
        var parameters = new List<SqlParameter> { new SqlParameter("@SLI_ID", SLI_ID) };
        return (await ReadStudents(Properties.Resources.GetStudentInfo, parameters, null, null)).FirstOrDefault();
    }

    /// <summary>The students matching the search text that can be connected to the PAP user.</summary>
    public static async Task<List<Student>> GetStudentsFromSLI(string searchString, int PAP_UserID)
    {
        var parameters = new List<SqlParameter>
        {
            new SqlParameter("@Search", searchString.Trim()),
            new SqlParameter("@PAP_UserID", PAP_UserID)
        };
        return await ReadStudents(Properties.Resources.GetStudentsFrom_SLI, parameters, null, null);
    }

    /// <summary>The SQL sentence with a filter on the activity type added ("all" or none: unchanged).</summary>
    public static string InjectActivityTypeFilterInline(string sql, string activityType)
    {
        if (IsAll(activityType))
        {
            return sql;
        }
        return $"{sql} And (Students.ActivityType = N'{activityType.Replace("'", "''")}')";
    }

    private static bool IsAll(string activityType)
    {
        return string.IsNullOrWhiteSpace(activityType) || activityType.Equals("All", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Puts the site's SQL sentence (a condition on the Students rows) and the user's values of the
    /// ViewAllUsersDBField (a column of Students) in the places the resource SQL marks.
    /// </summary>
    private static string InjectSettings(string sql, User user, List<SqlParameter> parameters)
    {
        WebsiteSettings settings = Settings.WebSettings[user.WebsiteID];
        string viewAll = "";
        if (settings.ViewAllUsersDBField != null && user.ViewAllUsersDBFieldValues is { Count: > 0 })
        {
            var names = user.ViewAllUsersDBFieldValues.Select((code, i) =>
            {
                parameters.Add(new SqlParameter("@ViewAllCode" + i, code));
                return "@ViewAllCode" + i;
            }).ToList();
            viewAll = $"Or (Students.[{settings.ViewAllUsersDBField.Replace("]", "]]")}] In ({string.Join(", ", names)}))";
        }
        return sql.Replace("/*SQLSentence*/", settings.SQLSentence).Replace("/*ViewAllUsersDBField*/", viewAll);
    }

    /// <summary>
    /// Reads the students (one per SLI_ID, the first row of each) and, when activityType is given,
    /// their absence percentage in the period.
    /// </summary>
    private static async Task<List<Student>> ReadStudents(string sql, List<SqlParameter> parameters, string activityType, ReportInterval reportInterval)
    {
        using SqlConnection conn = await SQLFunctions.Connect();
        List<Student> students = SqlHandler.ReadToModelList(conn, sql, parameters, ReaderToStudent).DistinctBy(s => s.SLI_ID).ToList();
        if (activityType != null)
        {
            string sqlSentence = InjectActivityTypeFilterInline(Settings.WebSettings[0].SQLSentence, activityType);
            foreach (Student student in students)
            {
                var absence = StudentAbsenceGenerator.GenerateStudentAbsence(conn, student.SLI_ID, reportInterval.FromDate, reportInterval.ToDate, sqlSentence);
                student.AbsencePercent = absence == null || absence.TotalMinutes <= 0 ? 0 : 100 * (absence.Legal + absence.Illegal) / absence.TotalMinutes;
            }
        }
        return students;
    }

    private static Student ReaderToStudent(DataRow row)
    {
        return new Student
        {
            SLI_ID = Convert.ToInt32(row["SLI_ID"]),
            FullName = row.SafeGetString("FullName").Trim(),
            FirstName = row.SafeGetString("GivenName"),
            LastName = row.SafeGetString("SurName"),
            STUDIENR = row.SafeGetString("StudieNr"),
            Adresse = row.SafeGetString("Adresse"),
            City = row.SafeGetString("City"),
            PostNummer = row.SafeGetString("PostNummer"),
            IDFromAdminSystem = row.SafeGetString("IDFromAdministrativeSystem"),
            CPR = row.SafeGetString("CPR"),
            BirthDay = row.SafeGetString("BirthDay"),
            CategoryCode = row.SafeGetString("CategoryCode"),
            PhoneNumber = row.SafeGetString("PhoneNumber"),
            MobilePhone = row.SafeGetString("MobilePhone"),
            IsActive = Convert.ToInt32(row["IsActive"]) == 1
        };
    }
}
