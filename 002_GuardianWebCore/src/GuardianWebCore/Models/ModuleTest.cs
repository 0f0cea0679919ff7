/*
 * Holds a module name, subject and date for one test entry.
 */
namespace GuardianWebCore.Models
{
    public class ModuleTest
    {
        public string ModuleName { get; set; }
        public string ModuleSubject { get; set; }
        public DateTime Date { get; set; }
    }
}
