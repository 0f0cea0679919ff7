/*
 * Adapts a wrapped TimetableItem to Kendo's ISchedulerEvent, forwarding title, description,
 * all-day flag, start and end straight to that item's properties. TimetableItem must be set before
 * any other member is read or written, because every forwarding member dereferences it. Recurrence
 * and timezone members ignore what is assigned to them.
 */
using Kendo.Mvc.UI;
using System.Text.Json.Serialization;
using System.Runtime.Serialization;

namespace GuardianWebCore.Models.Scheduler;

/// <summary>
/// Implements ISchedulerEvent interface to be sent to client through http view's model
/// and thus recognized by a Scheduler.
/// </summary>
public class TimetableItemWrapper : ISchedulerEvent
{
    public TimetableItemWrapper() { }

    /// <summary>
    /// Both attributes keep the wrapped item out of serialization, so only the forwarded members
    /// reach the client.
    /// </summary>
    [IgnoreDataMember]
    [JsonIgnore]
    public UMS.Data.Models.TimetableItem TimetableItem { get; set; }

    /// <summary>
    /// Joins the two ids as text with no separator; for example, AdminServerId 1 and TimetableId 23
    /// give "123".
    /// </summary>
    public string Id => TimetableItem.AdminServerId.ToString() + TimetableItem.TimetableId.ToString();

    public string Title { get => TimetableItem.Subject; set => TimetableItem.Subject = value; }

    public string Description { get => TimetableItem.Body; set => TimetableItem.Body = value; }

    public bool IsAllDay { get => TimetableItem.AllDayEvent; set => TimetableItem.AllDayEvent = value; }

    public string RecurrenceRule { get => null; set { } }

    public string RecurrenceException { get => null; set { } }

    public DateTime Start
    {
        get => TimetableItem.TimeTableRealStartDateTime;                
        set => TimetableItem.TimeTableRealStartDateTime = value;      
    }

    public DateTime End
    {
        get => TimetableItem.TimeTableRealEndDateTime;
        set => TimetableItem.TimeTableRealEndDateTime = value;
    }

    /// <summary>
    /// Both timezones are fixed, and any value assigned is discarded.
    /// </summary>
    public string StartTimezone 
    {
        get => "Europe/Copenhagen";
        set { }
    }
    public string EndTimezone 
    { 
        get => "Europe/Copenhagen"; 
        set { }
    }

    public string Body => TimetableItem.Body;
}
