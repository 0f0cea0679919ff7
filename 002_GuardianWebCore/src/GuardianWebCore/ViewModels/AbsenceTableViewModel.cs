/*
 * Data for an absence table: the lessons to list, the student, a header, and whether to show
 * names.
 */
using GuardianWebCore.Models;
using System.Collections.Generic;

namespace GuardianWebCore.ViewModels
{
    public class AbsenceTableViewModel
    {
        public bool IncludeName { get; set; }
        public List<AbsenceData> Lessons { get; set; }
        public Student Student { get; set; }
        public string Header { get; set; }
    }
}
