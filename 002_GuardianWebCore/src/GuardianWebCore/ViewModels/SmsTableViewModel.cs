/*
 * Holds the warning report entries shown in an SMS table.
 */
using System.Collections.Generic;
using UMS.Data.Models.WarningReports;

namespace GuardianWebCore.ViewModels
{
    public class SmsTableViewModel
    {
        public List<WarningReportEntry> SmsEntries { get; set; }
    }
}
