// Stand-in for the Kendo UI server library (not served here): the event shape a scheduler reads.
namespace Kendo.Mvc.UI
{
    /// <summary>An entry shown by a scheduler.</summary>
    public interface ISchedulerEvent
    {
        string Title { get; set; }
        string Description { get; set; }
        bool IsAllDay { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
        string StartTimezone { get; set; }
        string EndTimezone { get; set; }
        string RecurrenceRule { get; set; }
        string RecurrenceException { get; set; }
    }

    /// <summary>The calendar level a date picker opens on or stops at.</summary>
    public enum CalendarView
    {
        Month
    }
}
