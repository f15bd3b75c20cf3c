/*
 * Static device helpers: the backend key pair read from environment variables with fixed
 * fallbacks, the UI language code, a camera capture returned as bytes, a location permission
 * request, a position lookup, and adding an event to the calendar whose external id is stored
 * under the DefaultCalendar setting. The device calls catch every exception and report failure
 * through their return value instead of throwing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using TelviNix.Model;

namespace TelviNix.Utility
{
    /// <summary>
    /// Backend key pair, device language, camera, GPS and calendar helpers.
    /// </summary>
    public static class Functions
    {
        // The key pair the backend knows the app by; TELVINIX_KEY_NAME / TELVINIX_KEY_SECRET override it.
        public static string GetKeyName()
        {
            return Environment.GetEnvironmentVariable("TELVINIX_KEY_NAME") ?? "telvinix-mobile";
        }

        public static string GetKeySecret()
        {
            return Environment.GetEnvironmentVariable("TELVINIX_KEY_SECRET") ?? "telvinix-mobile-key";
        }

        /// <summary>
        /// Two-letter ISO code of the UI culture, e.g. "en" for en-US.
        /// </summary>
        public static string GetDeviceLanguage()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        public static async Task<TakePictureResult> takePicture()
        {
            try
            {
                MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    CompressionQuality = 65,
                    PhotoSize = PhotoSize.Small
                });
                // A null file means the camera was left without a photo, which is reported as
                // Abort rather than Error.
                if (file == null)
                    return new TakePictureResult { result = TakePictureResult.Result.Abort };

                // The photo is copied whole into memory so the result holds plain bytes.
                using (var ms = new MemoryStream())
                {
                    file.GetStream().CopyTo(ms);
                    return new TakePictureResult { result = TakePictureResult.Result.Ok, image = ms.ToArray() };
                }
            }
            catch (Exception)
            {
                return new TakePictureResult { result = TakePictureResult.Result.Error };
            }
        }

        /// <summary>
        /// Asks for location permission only when it is not already granted; the outcome of the
        /// request is not returned, so callers learn nothing about it here.
        /// </summary>
        public static async Task turnOnGps()
        {
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location) != PermissionStatus.Granted)
                await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
        }

        public static async Task<Position> getGpsCoordinates()
        {
            try
            {
                // Waits up to 20 seconds for a fix; a timeout or any other failure yields null.
                return await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(20));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Adds an event of the given length to the calendar chosen in Settings; false when there is none or it fails.
        /// </summary>
        public static async Task<bool> AddToCalendar(DateTime start, int minutes, string title, string location)
        {
            try
            {
                SettingConstant setting = await App.Database.GetSettingConstant("DefaultCalendar");
                if (setting == null)
                    return false;
                // The stored setting value is matched against each calendar's ExternalID; the
                // first match wins.
                var calendar = (await CrossCalendars.Current.GetCalendarsAsync()).FirstOrDefault(c => c.ExternalID == setting.Value);
                if (calendar == null)
                    return false;
                // End is start plus the length, e.g. a start of 10:00 with 90 minutes ends at
                // 11:30.
                await CrossCalendars.Current.AddOrUpdateEventAsync(calendar, new CalendarEvent
                {
                    Name = title,
                    Start = start,
                    End = start.AddMinutes(minutes),
                    Location = location
                });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
