using System.Data.Common;

namespace UMS.Data.Controllers.Absence.Generators.ReportsGenerator
{
    /// <summary>Gives the report generators an open database connection.</summary>
    public interface IConnnectionCreator
    {
        DbConnection GetConnection();
    }

    /// <summary>A student as the month report heads it: ids, name, category and municipal contact.</summary>
    public class GuardianStudentInfo
    {
        public int SLI_ID { get; set; }
        public string MunicipalCode { get; set; }
        public string StudentId { get; set; }
        public string StudentSsn { get; set; }
        public string StudentName { get; set; }
        public string CategoryCode { get; set; }
        public string ContactFullName { get; set; }
    }
}
