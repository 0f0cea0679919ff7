namespace UMS.Common
{
    /// <summary>
    /// The kind of object a timetable is made for. A student's timetable is the Personal one,
    /// which the web site names STUDENTS.
    /// </summary>
    public enum ObjectTypes
    {
        Personal,
        STUDENTS = Personal,
        Employee,
        EmployeeWithoutTask,
        Room,
        Activity,
        Subject
    }
}
