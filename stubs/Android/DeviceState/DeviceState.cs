// Stand-in: the state of the phone. The device program of stubs/Android sets it from the user's
// typed commands (network, gps, camera, gallery, scan, calendar) and its --data folder; the stand-ins read it.
using System;
using System.Collections.Generic;

namespace Android.StandIn
{
    public class DeviceCalendarEvent
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
    }

    public class DeviceCalendar
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<DeviceCalendarEvent> Events { get; } = new List<DeviceCalendarEvent>();
    }

    public static class DeviceState
    {
        /// <summary>The phone's storage: the device's --data folder, which is the app's home.</summary>
        public static string Storage { get; set; }

        public static bool NetworkOn { get; set; } = true;

        /// <summary>The GPS fix; null while the GPS is off.</summary>
        public static double? Latitude { get; set; }
        public static double? Longitude { get; set; }

        /// <summary>The file the camera takes as its next photo; null: the user cancels.</summary>
        public static string NextPhoto { get; set; }

        /// <summary>The file the user picks from the gallery; null: nothing picked.</summary>
        public static string GalleryFile { get; set; }

        public static List<DeviceCalendar> Calendars { get; } = new List<DeviceCalendar>();

        /// <summary>Raised when the scanner's camera sees a barcode.</summary>
        public static event Action<string> CodeScanned;

        public static void Scan(string code) => CodeScanned?.Invoke(code);

        /// <summary>What the phone opens outside the app (a URI, a map, an e-mail): the device prints it.</summary>
        public static Action<string> Open { get; set; } = _ => { };

        /// <summary>Takes the next photo: its file, once; null when the user cancels.</summary>
        public static string TakePhoto()
        {
            var file = NextPhoto;
            NextPhoto = null;
            return file;
        }
    }
}
