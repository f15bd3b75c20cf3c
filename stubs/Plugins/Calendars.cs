// Stand-in for Plugin.Calendars: the stand-in device's calendars (Android.StandIn.DeviceState.Calendars).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.StandIn;
using Plugin.Calendars.Abstractions;

namespace Plugin.Calendars.Abstractions
{
    public class Calendar
    {
        public string Name { get; set; }
        public string AccountName { get; set; }
        public string ExternalID { get; set; }
        public bool CanEditEvents { get; set; }
    }

    public class CalendarEvent
    {
        public string Name { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Location { get; set; }
    }

    public interface ICalendars
    {
        Task<IList<Calendar>> GetCalendarsAsync();
        Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent);
    }
}

namespace Plugin.Calendars
{
    public static class CrossCalendars
    {
        public static ICalendars Current { get; } = new Device();

        class Device : ICalendars
        {
            public Task<IList<Calendar>> GetCalendarsAsync() => Task.FromResult<IList<Calendar>>(DeviceState.Calendars
                .Select(c => new Calendar { Name = c.Name, ExternalID = c.Id, CanEditEvents = true }).ToList());

            public Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent e)
            {
                var target = DeviceState.Calendars.FirstOrDefault(c => c.Id == calendar.ExternalID)
                    ?? throw new ArgumentException("No calendar " + calendar.ExternalID + " on the device.");
                // Always appends a new event and never updates an existing one, unlike
                // Plugin.Calendars, which updates an event whose ExternalID is already set.
                target.Events.Add(new DeviceCalendarEvent { Name = e.Name, Start = e.Start, End = e.End, Location = e.Location });
                return Task.CompletedTask;
            }
        }
    }
}
