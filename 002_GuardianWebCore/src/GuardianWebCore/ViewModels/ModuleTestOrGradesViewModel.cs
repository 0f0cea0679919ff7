/*
 * Pairs one student with that student's list of grades for display.
 */
using GuardianWebCore.Models;
using System.Collections.Generic;
using UMS.Data.Models.Absence;

namespace GuardianWebCore.ViewModels
{
    public class ModuleTestOrGradesViewModel
    {
        public List<Grades> Grades { get; set; }
        public Student Student { get; set; }
    }
}
