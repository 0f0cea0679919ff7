using System.Data;

namespace UMS.Common
{
    /// <summary>A cached read of one column of the Students (or Students_Before_Criteria) table, with the query's conditions.</summary>
    public class ValuesFromTable
    {
        public string Column { get; set; }
        public bool Ascending { get; set; }
        public UserTypes? UserType { get; set; }
        public bool UseStudents_Before_Criteria { get; set; }
        public string Template { get; set; }
        public IEnumerable<DataRow> Values { get; set; }
    }
}
