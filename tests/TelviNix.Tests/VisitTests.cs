/*
 * Covers the visit lifecycle on the simulated phone: finding a visit, checking in with position
 * and photo, rescheduling and self-scheduling with calendar events, the map, the report email, the
 * notes history, check-out, suspend, quit and contacts. Tests chain command groups built by In,
 * Do, CheckOut and Sync. They read back the printed screens, the phone's SQLite data and the
 * backend's JSON collections, which some tests seed or change before the phone starts. Dates are
 * built relative to today, so the filters and period checks hold on any run day.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using TelviNix.Model;
using Xunit;

using static TelviNix.Tests.Phone;

namespace TelviNix.Tests
{
    // Jobs 7-11, 26, 34-36 and 40. Confirmed visits sort as 0 = 1001 Centrale (no date yet), 1 = 1002 Navigli (today),
    // 2 = 1003 Monza (in 2 days); self-schedulable: 0 = 2001 Sesto, 1 = 2002 Centrale.
    public class VisitTests
    {
        /// <summary>
        /// Check-out needs a photo, so the camera capture comes before the tap; a rating and the
        /// confirm then close the visit.
        /// </summary>
        static readonly string[] CheckOut = { "camera " + PhotoFile, "tap Check-out", "pick rVisitRate 4", "tap bConfirm" };
        /// <summary>
        /// Taps the toolbar entry that counts one unsent visit, confirms the sync and closes the
        /// result alert. It only matches when exactly one visit is waiting.
        /// </summary>
        static readonly string[] Sync = { "tap Visits to synchronize: 1", "answer Yes", "answer OK" };

        // Logs in and checks in at confirmed row `row` without downloading the last inventories.
        static string[] In(int row, params string[][] then) => LogIn().Concat(CheckIn(row, false)).Concat(then.SelectMany(t => t)).ToArray();

        /// <summary>
        /// Returns its arguments as an array so that a command group reads as an inline list where
        /// it is used.
        /// </summary>
        static string[] Do(params string[] commands) => commands;

        /// <summary>
        /// Formats a day offset from today as yyyy-MM-dd; for example, Day(0) is today and Day(-1)
        /// is yesterday.
        /// </summary>
        static string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");

        [Fact]
        public void CheckingInAfterFilterSortAndSearchStoresServerTimePositionAndPhoto()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Taken before the run so the check-in time can be bounded between this value and the
            // end of the run.
            var before = DateTime.UtcNow;
            var output = phone.Run(LogIn().Concat(Do("gps 45.45 9.17", "camera " + PhotoFile, "tap lvVisits 0", "pick pFilterDate This month",
                "pick pFilterDate All", "tap iOrderArrow", "tap iOrderArrow", "type eSearch nav", "tap lvPointOfSales 0", "answer Yes", "answer Yes", "answer OK")).ToArray());
            Assert.DoesNotContain("Centrale", After(output, "pick pFilterDate This month")); // no confirmed date yet
            // True only when every name is found after position 0 and their first positions are
            // already ascending. A missing name drops out of the filtered list, which makes the
            // sequences differ.
            static bool InOrder(string screen, params string[] names) => names.Select(n => screen.IndexOf(n)).SequenceEqual(names.Select(n => screen.IndexOf(n)).Where(i => i > 0).OrderBy(i => i));
            Assert.True(InOrder(After(output, "pick pFilterDate All"), "Centrale", "Navigli", "Monza"));
            // After two taps on the order arrow the list is back in its first order.
            Assert.True(InOrder(After(output, "tap iOrderArrow", 1), "Centrale", "Navigli", "Monza"));
            Assert.DoesNotContain("Monza", After(output, "type eSearch nav"));
            // The alert after the second Yes reports the downloaded count, which matches the rows
            // stored in SQLite below.
            Assert.Contains("message=\"6 products downloaded\"", After(output, "answer Yes", 1));
            Assert.Contains("SCREEN VisitHomeScreen title=\"ElectroMarket Milano Navigli\"", Last(output));
            using var db = phone.Db();
            var visit = db.Find<Visit>(1002L);
            Assert.InRange(visit.dateCheckIn.Value, before, DateTime.UtcNow);
            Assert.Equal((45.45, 9.17), (visit.latCheckIn, visit.lngCheckIn));
            Assert.Equal(File.ReadAllBytes(PhotoFile), db.Table<Photo>().Single(p => p.idVisit == 1002 && p.checkIn).byteArrayImage);
            Assert.Equal(6, db.Table<InventoryProductLastVisit>().Count());
            // The backend records a check-in event for shop 2.
            Assert.Contains(backend.Db["events"], e => (long)e["posId"] == 2 && (long)e["type"] == (int)NotificationType.checkin);
        }

        [Fact]
        public void CheckInIsRefusedWithoutGpsWithAShopsUnsentVisitAndWithTooManyUnsentVisits()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // With GPS off, the check-in is refused. With GPS on, No at the download question
            // skips it and the visit is checked out but not synced. A self-scheduled visit at that
            // same shop is then refused.
            var output = phone.Run(LogIn().Concat(Do("gps off", "camera " + PhotoFile, "tap lvVisits 0", "tap lvPointOfSales 0", "answer Yes",
                "answer OK", "gps 45.48 9.2", "tap lvPointOfSales 0", "answer Yes", "answer No")).Concat(CheckOut)
                .Concat(Do("tap lvVisits 1", "tap lvPointOfSales 1", "tap bChangeDate")).ToArray());
            Assert.Contains("message=\"Your position could not be found. Turn on the GPS and try again.\"", After(output, "answer Yes"));
            Assert.Contains("message=\"The last visit to this point of sale is not synchronized yet. Synchronize it before starting a new one.\"", Last(output));
            using (var db = phone.Db())
                for (int i = 1; i <= 4; i++) db.Insert(new Visit { id = 8000 + i, type = 1, state = 4, idPos = 99 });
            // A fresh run tries the third shop, which has no unsent visit of its own, so only the
            // count of waiting visits can refuse it.
            var full = phone.Run(LogIn().Concat(Do("tap lvVisits 0", "type eSearch monza", "tap lvPointOfSales 0")).ToArray());
            Assert.Contains("message=\"Too many visits are waiting to be synchronized. Synchronize them before starting a new visit.\"", Last(full));
            using var after = phone.Db();
            // None of the refusals may leave a check-in time or photo behind.
            Assert.Null(after.Find<Visit>(1003L).dateCheckIn);
            Assert.Empty(after.Table<Photo>().Where(p => p.idVisit == 1003));
        }

        [Fact]
        public void ReschedulingMovesTheVisitOnServerAndPhoneAndAddsACalendarEvent()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Two device calendars are declared, and list row 1 is stored in Settings. A visit is
            // moved 14 days out, which is outside its period, and No declines that. It is then
            // moved 4 days out at 14:30 with a calendar event, and the closing calendar command's
            // screen is where the event is read.
            var output = phone.Run(LogIn().Concat(Do("calendar Personal", "calendar Work", "tap Settings", "tap lCalendar", "tap lvPicker 1",
                "tap Confirm", "answer OK", "tap Home", "tap lvVisits 0", "swipe lvPointOfSales 2", "tap settings.png", "pick dpDate " + Day(14), "tap bChangeDate",
                "answer No", "swipe lvPointOfSales 2", "tap settings.png", "pick dpDate " + Day(4), "pick tpDate 14:30", "check cbSaveCalendar", "tap bChangeDate",
                "calendar Work")).ToArray());
            Assert.Contains("message=\"The chosen date is outside the requested period. Do you want to continue?\"", After(output, "tap bChangeDate"));
            // The event lasts one hour from the picked time and carries the shop's name and
            // address.
            Assert.Contains($"EVENT Work {Day(4)} 14:30-15:30 \"TecnoCasa Store Monza\" at=\"Via Italia 12 Monza\"", Last(output));
            // The server keeps the picked clock time with a Z suffix, while SQLite holds the same
            // clock time.
            Assert.Equal(Day(4) + "T14:30:00.000Z", (string)backend.Db["visits"].Single(v => (long)v["id"] == 1003)["dateConfirmedForExec"]);
            using (var db = phone.Db()) Assert.Equal(DateTime.Parse(Day(4) + " 14:30"), db.Find<Visit>(1003L).dateConfirmedForExec);
            // On a phone without the stored calendar the event is refused; Cancel in Settings clears the stored one.
            output = phone.Run(new[] { "calendar Personal" }.Concat(LogIn()).Concat(Do("tap lvVisits 0", "swipe lvPointOfSales 0", "tap settings.png",
                "check cbSaveCalendar", "tap bChangeDate", "answer OK", "tap Settings", "tap lCalendar", "tap Cancel", "tap Confirm")).ToArray());
            Assert.Contains("ALERT title=\"Warning\" message=\"The visit could not be saved to the calendar.\"", After(output, "tap bChangeDate"));
            Assert.Contains("Label lCalendar text=\"Choose a calendar\"", Last(output));
            using var after = phone.Db();
            Assert.Empty(after.Table<SettingConstant>().Where(s => s.SettingName == "DefaultCalendar"));
        }

        [Fact]
        public void SelfSchedulingGetsANewVisitWithItsShopsDataAndTodayChecksInAtOnce()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Self-schedulable row 0 gets a date 3 days out; ticking the calendar with no default
            // stored alerts first. The next row 0 is confirmed with its default date, which checks
            // in at once; the final No declines the download.
            var output = phone.Run(LogIn().Concat(Do("gps 45.48 9.2", "camera " + PhotoFile, "tap lvVisits 1", "tap lvPointOfSales 0",
                "pick dpDate " + Day(3), "pick tpDate 10:30", "check cbSaveCalendar", "answer OK", "tap bChangeDate", "tap lvPointOfSales 0", "tap bChangeDate",
                "answer Yes", "answer No")).ToArray());
            Assert.Contains("message=\"No default calendar is set. Choose one in Settings to save visits to the calendar.\"", After(output, "check cbSaveCalendar"));
            // A scheduled shop leaves the self-schedulable list.
            Assert.DoesNotContain("Sesto", After(output, "tap bChangeDate"));
            Assert.Contains("SCREEN VisitHomeScreen title=\"ElectroMarket Milano Centrale\"", Last(output));
            // Visits with ids above the seeded 2002 are the ones the app created, keyed here by
            // shop id.
            var made = backend.Db["visits"].Where(v => (long)v["id"] > 2002).ToDictionary(v => (long)v["idPos"], v => (long)v["id"]);
            Assert.Equal(Day(3) + "T00:00:00.000Z", (string)backend.Db["visits"].Single(v => (long)v["id"] == made[4])["dateConfirmedForExec"]);
            using var db = phone.Db();
            // The future visit is stored with type 1 and, unlike today's visit, is not checked in.
            Assert.Equal(1, db.Find<Visit>(made[4]).type);
            Assert.Null(db.Find<Visit>(made[4]).dateCheckIn);
            Assert.NotNull(db.Find<Visit>(made[1]).dateCheckIn);
            // Creating the visit also brings the new shop's spaces to the phone.
            Assert.Contains(db.Table<InventorySpace>(), s => s.idPos == 4);
        }

        [Fact]
        public void TheMapGoesToTheShopAndIsDisabledWithoutCoordinates()
        {
            using var backend = new Backend();
            // The third shop's coordinates are zeroed in the backend before the phone starts, so
            // the phone loads them that way.
            var monza = backend.Db["pos"].Single(p => (long)p["Id"] == 3);
            monza["Lat"] = 0;
            monza["Lng"] = 0;
            using var phone = new Phone(backend);
            var output = phone.Run(LogIn().Concat(Do("tap lvVisits 0", "swipe lvPointOfSales 1", "tap maps.png", "tap bGoto", "tap closeButton.png",
                "swipe lvPointOfSales 2", "tap maps.png")).ToArray());
            Assert.Contains("Label text=\"ElectroMarket Milano Navigli (45.4505, 9.17)\"", After(output, "tap maps.png"));
            // The map link passes the shop's latitude and longitude as the q parameter.
            Assert.Contains("OPEN http://maps.google.com/maps?q=45.4505,9.17", After(output, "tap bGoto"));
            // With both coordinates at 0 the Go to button is disabled.
            Assert.Contains("Button bGoto text=\"Go to\" disabled", Last(output));
        }

        [Fact]
        public void TheReportOfASentVisitGoesToValidAddressesOnly()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Enters one product at today's visit and checks out. Opening its report before the
            // sync is refused. After the sync, an empty address list and an address with no dot in
            // its domain are each refused before two valid addresses are sent.
            var output = phone.Run(In(1, Do("tap Mivolix", "tap lvInventorySpaces 0", "tap bAddSpace", "tap bPostInventory", "type eBarcode 8001234500016",
                "type eQuantity 4", "type ePrice 129.90", "tap Insert", "back", "back", "back"), CheckOut, Do("tap lvVisits 2", "tap lvPointOfSales 0", "answer OK",
                "back"), Sync, Do("tap lvVisits 2", "tap lvPointOfSales 0", "type eEmailSubject Navigli visit", "type eEmailText See the report", "tap Confirm", "answer OK",
                "type Email 1 area.manager@mivolix", "tap Confirm", "answer OK", "type Email 1 area.manager@mivolix.it", "tap plus.png",
                "type Email 2 store@electromarket.shop", "tap Confirm")));
            Assert.Contains("message=\"The visit is not synchronized yet, so its report cannot be sent.\"", After(output, "tap lvPointOfSales 0"));
            Assert.Contains("message=\"Enter at least one email address.\"", After(output, "tap Confirm"));
            Assert.Contains("message=\"One or more email addresses are not valid.\"", After(output, "tap Confirm", 1));
            Assert.Contains("message=\"The email has been sent.\"", Last(output));
            // The backend writes each sent mail as a file in its outbox, and exactly one must be
            // there.
            var mail = File.ReadAllText(Directory.GetFiles(backend.Outbox).Single());
            Assert.Contains("\r\nTo: area.manager@mivolix.it, store@electromarket.shop\r\nSubject: Navigli visit\r\n", mail);
            // The regex takes the base64 body that follows the PDF part's headers, up to the next
            // boundary dash. Latin-1 maps each PDF byte to one char, so the text operators can be
            // searched as strings.
            var pdf = Encoding.Latin1.GetString(Convert.FromBase64String(Regex.Match(mail, @"application/pdf[\s\S]*?\r\n\r\n([^-]+)").Groups[1].Value));
            Assert.Contains("(Shop: ElectroMarket Milano Navigli) Tj", pdf);
            // The report line gives the barcode, the product name and the quantity 4.
            Assert.Contains("(8001234500016 Mivolix P100 inkjet printer: 4) Tj", pdf);
        }

        [Fact]
        public void TheNotesHistoryShowsTheShopsNotesNewestFirstAndIsSearchable()
        {
            using var backend = new Backend();
            // A date seven days back, in the server's ISO format with milliseconds and a Z.
            var day = DateTime.UtcNow.Date.AddDays(-7).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
            ((JArray)backend.Db["visits"]).Add(new JObject { ["id"] = 901, ["idPos"] = 2, ["state"] = 4 });
            ((JArray)backend.Db["visitNotes"]).Add(new JObject { ["id"] = 2, ["visitId"] = 901, ["note"] = "Display moved to the entrance.", ["type"] = 1, ["dateIns"] = day });
            ((JArray)backend.Db["visitRatings"]).Add(new JObject { ["id"] = 2, ["visitId"] = 901, ["rating"] = 5, ["type"] = 1, ["dateIns"] = day });
            using var phone = new Phone(backend);
            // Newest first puts the note seeded here, a week old, above the existing one.
            // Searching "refill" then leaves only the existing note.
            var output = phone.Run(In(1, Do("tap iconNotes.png", "type eInputSearch refill")));
            var all = After(output, "tap iconNotes.png");
            // A history row starts with the rating and ends with the note text.
            Assert.Contains("#0 \"5 | ", all);
            Assert.Contains("| Display moved to the entrance.\"", all);
            Assert.Contains("#1 \"4 | ", all);
            Assert.Contains("| Shelf refilled; colour cartridges out of stock, order placed.\"", all);
            Assert.Contains("#0 \"4 | ", Last(output));
            Assert.DoesNotContain("#1", Last(output));
        }

        [Fact]
        public void ANotesLoadThatFailsStillListsTheRatings()
        {
            using var backend = new Backend();
            ((JArray)backend.Db["visitNotes"]).Add(new JObject { ["visitId"] = "unreadable" }); // the server now fails on the shop's notes
            using var phone = new Phone(backend);
            var screen = Last(phone.Run(In(1, Do("tap iconNotes.png"))));
            // The rating row is still listed even though its note text is missing.
            Assert.Contains("#0 \"4 | ", screen);
            Assert.DoesNotContain("Shelf refilled", screen);
        }

        [Fact]
        public void CheckingOutFinishesTheVisitWithServerTimeNoteRatingAndPhoto()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            var before = DateTime.UtcNow;
            // The first check-out has no photo and must leave the visit open. The second comes
            // after a new GPS fix and a photo, and closes the visit.
            var output = phone.Run(In(1, Do("tap Check-out", "type eNotes Two facings missing", "pick rVisitRate 3.5", "tap bConfirm", "gps 45.4506 9.1702",
                "camera " + PhotoFile, "tap Check-out", "type eNotes Two facings missing", "pick rVisitRate 3.5", "tap bConfirm")));
            Assert.Contains("SCREEN VisitHomeScreen", After(output, "tap bConfirm")); // no photo taken: the visit stays open
            // The home list counts one closed visit, and the toolbar counts one visit to
            // synchronize.
            Assert.Contains("#2 \"Closed visits | 1\"", Last(output));
            Assert.Contains("Toolbar text=\"Visits to synchronize: 1\"", Last(output));
            using var db = phone.Db();
            var visit = db.Find<Visit>(1002L);
            Assert.Equal(4, visit.state);
            Assert.InRange(visit.dateCheckOut.Value, before, DateTime.UtcNow);
            Assert.Equal((45.4506, 9.1702), (visit.latCheckOut, visit.lngCheckOut));
            Assert.Single(db.Table<Photo>().Where(p => p.idVisit == 1002 && p.checkOut));
            Assert.Equal("Two facings missing", db.Table<VisitNote>().Single().note);
            Assert.Equal(3.5m, db.Table<VisitRating>().Single().rating);
            // The backend records a check-out event for shop 2.
            Assert.Contains(backend.Db["events"], e => (long)e["posId"] == 2 && (long)e["type"] == (int)NotificationType.checkout);
        }

        [Fact]
        public void SuspendingKeepsTheVisitOpenAndTappingItResumes()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Suspending returns to the home screen without clearing the check-in.
            Assert.Contains("SCREEN HomeScreen", Last(phone.Run(In(1, Do("tap Suspend visit")))));
            DateTime? checkIn;
            using (var db = phone.Db()) checkIn = db.Find<Visit>(1002L).dateCheckIn;
            // A new run reopens the same visit from confirmed row 1 with no alert.
            var output = phone.Run(LogIn().Concat(Do("tap lvVisits 0", "tap lvPointOfSales 1")).ToArray());
            Assert.Contains("SCREEN VisitHomeScreen title=\"ElectroMarket Milano Navigli\"", Last(output));
            Assert.DoesNotContain("ALERT", Last(output));
            using var after = phone.Db();
            Assert.NotNull(checkIn);
            // The check-in time is unchanged, so resuming does not check in again.
            Assert.Equal(checkIn, after.Find<Visit>(1002L).dateCheckIn);
        }

        [Fact]
        public void QuittingAsksFirstThenDropsWhatTheVisitGatheredAndResetsTheCheckIn()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // During the visit a contact is added and a competitor promotion is entered. Quitting
            // is first declined; back on the visit home asks again, and Yes quits.
            var output = phone.Run(LogIn().Concat(CheckIn(1)).Concat(Do("tap Contacts", "tap lvContacts 1", "type eName Paolo", "tap Confirm", "answer OK", "tap Confirm",
                "tap Competitors", "tap lvInventorySpaces 0", "tap bAddSpace", "tap bPostInventory", "type eBarcode 5901123400010", "type eQuantity 2",
                "type ePrice 12.5", "check sPromotion", "tap Confirm", "back", "back", "back", "tap Quit visit", "answer No", "back", "answer Yes")).ToArray());
            Assert.Contains("message=\"Do you want to quit the visit? The data entered in this visit will be lost.\"", After(output, "tap Quit visit"));
            Assert.Contains("SCREEN VisitHomeScreen", After(output, "answer No"));
            Assert.Contains("SCREEN HomeScreen", Last(output));
            using var db = phone.Db();
            var visit = db.Find<Visit>(1002L);
            // Both the check-in time and its latitude are reset.
            Assert.Equal((null, 0.0), (visit.dateCheckIn, visit.latCheckIn));
            Assert.Empty(db.Table<Photo>());
            Assert.Empty(db.Table<InventoryProductLastVisit>());
            Assert.Empty(db.Table<InventoryPromotion>()); // the competitor's promotion too
            // The added contact is dropped, and the shop keeps only the contact it already had.
            Assert.Equal("Luca", db.Table<Contact>().Single(c => c.idPos == 2).name);
        }

        [Fact]
        public void ContactsAreAddedEditedCalledDisabledAndUploadedAtTheNextSync()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // A contact is added, and a malformed email disables Confirm along the way. The
            // existing contact's email and phone are then edited, its phone and mail links opened,
            // and it is disabled; check-out and sync then upload both contacts.
            var output = phone.Run(In(1, Do("tap Contacts", "tap lvContacts 1", "type eName Paolo", "type eSurname Gialli", "type eEmail paolo@@shop",
                "type eEmail paolo.gialli@gialli.shop", "tap Confirm", "answer OK", "tap lvContacts 0", "type eEmail luca.verdi@electromarket.it",
                "type ePhoneNumber 025550102", "tap phone.png", "tap email.png", "tap Confirm", "answer OK", "tap deleteIcon.png", "tap Confirm"), CheckOut, Sync));
            Assert.Contains("Button text=\"Confirm\" disabled", After(output, "type eEmail paolo@@shop"));
            Assert.Contains("#1 \"Name | Paolo | Surname | Gialli\"", After(output, "answer OK"));
            Assert.Contains("OPEN tel:025550102", After(output, "tap phone.png"));
            Assert.Contains("OPEN mailto:luca.verdi@electromarket.it", After(output, "tap email.png"));
            var onServer = backend.Db["contacts"].Where(c => (long)c["idPos"] == 2).ToDictionary(c => (string)c["name"]);
            // Disabling sends isEnabled false to the server instead of removing the contact.
            Assert.Equal(("025550102", false), ((string)onServer["Luca"]["phoneNumber"], (bool)onServer["Luca"]["isEnabled"]));
            Assert.Equal(("Gialli", "paolo.gialli@gialli.shop", true), ((string)onServer["Paolo"]["surname"], (string)onServer["Paolo"]["emailAddress"], (bool)onServer["Paolo"]["isEnabled"]));
            using var db = phone.Db();
            // After the sync no contact keeps a pending insert or update flag.
            Assert.DoesNotContain(db.Table<Contact>(), c => c.toBeInserted || c.toBeUpdated);
        }
    }
}
