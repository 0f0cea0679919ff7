/*
 * Loads a student's grades for a date range with a parameterised query and maps each row to a
 * Grades object; AddParameter is also used by ExtendedMunicipalityAccessGenerator.
 */
using System.Data;
using System.Data.Common;
using UMS.Data.Models.Absence;

namespace UMS.Data.Controllers.Absence.Generators
{
    public static class GradesGenerator
    {
        /// <summary>The student's grades given in the period (days included), newest first.</summary>
        public static IEnumerable<Grades> GenerateGrades(DbConnection connection, int SLI_ID, DateTime fromDate, DateTime toDate)
        {
            using DbCommand command = connection.CreateCommand();
            command.CommandText = @"
Select GradeDate, Subject, GradeType, Grade
From Grades
Where SLI_ID = @SLI_ID
And GradeDate >= @FromDate And GradeDate < @ToDate
Order By GradeDate Desc, Subject
";
            AddParameter(command, "@SLI_ID", SLI_ID);
            AddParameter(command, "@FromDate", fromDate.Date);
            // The upper bound is exclusive and moved to the next midnight so the whole end day
            // counts: a toDate of 5 March 14:00 becomes GradeDate < 6 March 00:00.
            AddParameter(command, "@ToDate", toDate.Date.AddDays(1));

            var grades = new List<Grades>();
            using DbDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                grades.Add(new Grades
                {
                    Date = Convert.ToDateTime(reader["GradeDate"]),
                    Subject = reader["Subject"].ToString(),
                    GradeType = reader["GradeType"].ToString(),
                    Grade = reader["Grade"].ToString()
                });
            }
            return grades;
        }

        internal static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            // A null value is sent as DBNull.Value, the form ADO.NET providers take for SQL NULL.
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
    }
}
