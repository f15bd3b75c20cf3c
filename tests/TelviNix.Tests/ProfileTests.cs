/*
 * Drives a simulated phone against an in-memory backend with scripted commands to check the
 * profile and settings screens. Each test logs in, acts on the screens, and then reads three
 * things: the printed screen output, the phone's SQLite tables and the backend's JSON store.
 * Together these show where an edit ended up. Phone.Run replays the commands in order, so each
 * step only works on the screen the step before it left open.
 */
using System.IO;
using System.Linq;
using TelviNix.Model;
using Xunit;

using static TelviNix.Tests.Phone;

namespace TelviNix.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Calendars the device offers, declared ahead of the login commands. A search later
        /// narrows the settings picker to the third of them.
        /// </summary>
        static readonly string[] Calendars = { "calendar Work", "calendar Personal", "calendar Team visits" };

        [Fact]
        public void TheProfileShowsTheUserAndAnEditReachesTheServerAndSqlite()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            var output = phone.Run(LogIn().Concat(new[] { "tap Profile", "tap iPhoto", "camera " + PhotoFile, "tap Camera",
                "type eName Annamaria", "type eSurname Rossi-Bianchi", "pick pCountry United Kingdom", "pick pCulture eng", "tap Confirm" }).ToArray());
            // Cuts the output at the first profile tap, so the field checks below only see the
            // profile screens and not the login screen, which also has entries.
            var shown = output.Substring(output.IndexOf("> tap Profile"));
            Assert.Contains("Entry eEmail text=\"anna.rossi@example.com\" disabled", shown);
            Assert.Contains("Entry eName text=\"Anna\"", shown);
            Assert.Contains("SfCheckBox cbCreate checked=true disabled", shown);
            Assert.Contains("SfCheckBox cbDelete checked=false disabled", shown);
            Assert.Contains("Picker pCountry selected=\"Italy\"", shown);
            // Last returns only the final command's screen, so the success alert must come from
            // the Confirm tap.
            Assert.Contains("ALERT title=\"Confirm\" message=\"Your profile has been updated.\"", Last(output));
            using var db = phone.Db();
            var user = db.Table<AspNetUser>().Single();
            // The pickers show the country and culture by display name, but SQLite must hold their
            // codes. The server record below must hold the same codes.
            Assert.Equal(("Annamaria", "Rossi-Bianchi", "GB", "en-GB"), (user.Name, user.Surname, user.Country, user.MainCultureCode));
            Assert.Equal(File.ReadAllBytes(PhotoFile), user.ProfileImage);
            var onServer = backend.Db["users"][0];
            Assert.Equal(("Annamaria", "GB", "en-GB"), ((string)onServer["Name"], (string)onServer["Country"], (string)onServer["MainCultureCode"]));
        }

        [Fact]
        public void InvalidNamesKeepConfirmDisabledAndAnOfflineEditLeavesSqliteAndTheServerAsTheyWere()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            var output = phone.Run(LogIn().Concat(new[] { "tap Profile", "type eName ", "type eName Anna2", "type eName Annamaria",
                "tap iPhoto", "gallery " + PhotoFile, "tap Gallery", "network off", "tap Confirm", "answer OK", "network on" }).ToArray());
            // Splitting on the prompt gives one chunk per command, each starting with the command
            // text. The blank-name command is echoed without its trailing space, which is why it
            // is matched with a newline after it.
            var screens = output.Split("\n> ");
            Assert.Contains("Button text=\"Confirm\" disabled", screens.Single(s => s.StartsWith("type eName\n")));
            Assert.Contains("Button text=\"Confirm\" disabled", screens.Single(s => s.StartsWith("type eName Anna2")));
            // The Confirm tap is made offline and gets a warning. The checks that follow show that
            // neither the local user nor the server copy took the new name or photo.
            Assert.Contains("ALERT title=\"Warning\" message=\"Your profile could not be updated.\"", screens.Single(s => s.StartsWith("tap Confirm")));
            using var db = phone.Db();
            var user = db.Table<AspNetUser>().Single();
            Assert.Equal("Anna", user.Name);
            Assert.Null(user.ProfileImage);
            Assert.Equal("Anna", (string)backend.Db["users"][0]["Name"]);
        }

        [Fact]
        public void SettingsStoresTheCalendarPickedAfterASearch()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            var output = phone.Run(Calendars.Concat(LogIn()).Concat(new[] { "tap Settings", "tap lCalendar",
                "type eInputSearch visit", "wait 1500", "tap lvPicker 0", "tap Confirm" }).ToArray());
            // The search leaves a single match, so it is row #0. Its text keeps the leading space
            // left after the calendar command word, and the settings label repeats it once
            // confirmed.
            Assert.Contains("#0 \" Team visits\"\n  Button text=\"Cancel\"", output);
            Assert.Contains("Label lCalendar text=\" Team visits\"", Last(output));
            Assert.Contains("message=\"The settings have been saved.\"", Last(output));
            using var db = phone.Db();
            // Picking the third declared calendar stores "3" as the DefaultCalendar setting.
            Assert.Equal("3", db.Table<SettingConstant>().Single(s => s.SettingName == "DefaultCalendar").Value);
        }
    }
}
