/*
 * Collects what a student page shows: the student, absence lessons, grades, comments, SMS warning
 * entries and module tests. It also holds a start and end time, default start and end dates, a
 * header, the text fields CurrentModule, DuRetDate, DuStartDate and CurrentCaseworker, and an
 * ExtendedMunicipalityAccess value.
 */
using GuardianWebCore.Models;
using System;
using System.Collections.Generic;
using UMS.Data.Models.Absence;
using UMS.Data.Models.WarningReports;

namespace GuardianWebCore.ViewModels
{
    public class StudentViewModel
    {
        public Student Student { get; set; }
        public List<AbsenceData> Lessons { get; set; }
        public List<Grades> Grades { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public List<Comment> Comments { get; set; }
        public List<WarningReportEntry> SmsEntries { get; set; }

        public DateTime DefaultStartDate { get; set; }
        public DateTime DefaultEndDate { get; set; }
        public string Header { get; set; }
        public List<ModuleTest> ModuleTests { get; set; }
        public string CurrentModule { get; set; }
        public string DuRetDate { get; set; }
        public string DuStartDate { get; set; }
        public string CurrentCaseworker { get; set; }
        public UMS.Data.Models.Absence.ExtendedMunicipalityAccess.ExtendedMunicipalityAccess ExtendedMunicipalityAccess { get; set; }
    }
}
