/*
 * Loads absence settings from the database. Initialize opens one connection, reads the global
 * days-back and card settings, then the colour settings, and closes the connection. Until
 * Initialize completes, the fields keep their defaults, and AbsenceColors stays null.
 */
using System.Linq;
using GuardianWebCore.Providers;
using Microsoft.Data.SqlClient;
using UMS.Common.Absence;

namespace GuardianWebCore.Models.Settings;

public class AbsenceSettings
{
    public bool AbsenceCardPresent;
    public bool AbsenceOnlyCards;
    /// <summary>
    /// Kept at 21 when the stored maximum is NULL.
    /// </summary>
    public int AbsenceMaxDaysBack = 21;
    /// <summary>
    /// Text to show for "Absence_PRESENT, if something other than the default
    /// </summary>
    public string AbsencePresent_Label;
    /// <summary>
    /// Text to show for "Absence_LATE", if any other than the default is needed.
    /// </summary>
    public string AbsenceLate_Label;
    /// <summary>
    /// Text to show for "Absence_LEGAL", if any other than the default is needed.
    /// </summary>
    public string AbsenceLegal_Label;
    /// <summary>
    /// Text to show for "Absence_ILLEGAL", if any other than the default is needed.
    /// </summary>
    public string AbsenceIllegal_Label;

    public List<Absence_Color> AbsenceColors;
    /// <summary>
    /// Must be awaited before the fields are read. ReadAbsenceGlobalSettings closes its readers
    /// before LoadColorSettings opens a reader on the same connection.
    /// </summary>
    public async Task Initialize()
    {
        await using var sqlc = await SQLFunctions.Connect();
        await ReadAbsenceGlobalSettings(sqlc);
        await LoadColorSettings(sqlc);
        sqlc.Close();
    }

    private async Task LoadColorSettings(SqlConnection sqlc)
    {
        var SQLStr = """

                     Select Absence_Color_settings.Type, Absence_Colors_Allowed.* 
                     From Absence_Color_settings
                     Join Absence_Colors_Allowed On (Absence_Color_settings.Absence_Colors_Allowed_ID = Absence_Colors_Allowed.ID) 
                     Order By Type

                     """;

        var cmd = new SqlCommand(SQLStr, sqlc);

        await using var sqlReader = await cmd.ExecuteReaderAsync();
        // Replaced on each call, so running Initialize again does not duplicate the entries.
        AbsenceColors = [];
        while (sqlReader.Read())
        {
            // The Type cast unboxes the column value, so that column must hold the enum's
            // underlying type exactly or the cast throws.
            var newColor = new Absence_Color
            {
                Type = (AbsenceCodes)sqlReader["Type"],
                htmlcolour = sqlReader["htmlcolour"].ToString(),
                register_multidiv_cssclass = sqlReader["register_multidiv_cssclass"].ToString(),
                register_PersonCard_cssclass = sqlReader["register_PersonCard_cssclass"].ToString(),
                register_PersonCard_NoPict_cssclass = sqlReader["register_PersonCard_NoPict_cssclass"].ToString(),
                StudentStat_Color_BigNumber = sqlReader["StudentStat_Color_BigNumber"].ToString(),
                StudentStat_cssClass_AbsenceList = sqlReader["StudentStat_cssClass_AbsenceList"].ToString(),
                StudentStat_infoImage = sqlReader["StudentStat_infoImage"].ToString()
            };
            AbsenceColors.Add(newColor);
        }
    }

    private async Task ReadAbsenceGlobalSettings(SqlConnection sqlc)
    {
        // An aggregate always returns one row. On an empty table its value is DBNull, so the
        // default stays.
        var SQLStr = "select MAX(daysback) as DaysBack from AbsenceSettings";
        var cmd = new SqlCommand(SQLStr, sqlc);
        var sqlReader = await cmd.ExecuteReaderAsync();
        if (sqlReader.HasRows)
        {
            sqlReader.Read();
            if (sqlReader["DaysBack"] != DBNull.Value)
            {
                AbsenceMaxDaysBack = (int)sqlReader["DaysBack"];
            }
        }
        sqlReader.Close();
        // Finds any card-using template that is also assigned to at least one student.
        SQLStr = """

                 Select Top 1 Template
                 From AbsenceSettings
                 Join ConfigurationTable On(ConfigurationTable.Absence_ID = AbsenceSettings.ID)
                 Where
                 (UseCards = 'True')
                 AND Template in (select template from students)

                 """;

        cmd = new SqlCommand(SQLStr, sqlc);
        sqlReader = cmd.ExecuteReader();
        if (sqlReader.HasRows)
        {
            sqlReader.Read();
            // Only this branch sets AbsenceCardPresent. The else branch leaves it at its prior
            // value, which is false on a new instance.
            AbsenceCardPresent = true;
            AbsenceOnlyCards = true;
        }
        else
        {
            AbsenceOnlyCards = false;
        }

        sqlReader.Close();
    }

    /// <summary>
    /// One row of colour and CSS settings for a single absence type. The strings start empty.
    /// </summary>
    public class Absence_Color
    {
        public AbsenceCodes Type;
        public string htmlcolour = "";
        public string register_multidiv_cssclass = "";
        public string register_PersonCard_cssclass = "";
        public string StudentStat_Color_BigNumber = "";
        public string StudentStat_cssClass_AbsenceList = "";
        public string StudentStat_infoImage = "";
        public string register_PersonCard_NoPict_cssclass = "";
    }
}
