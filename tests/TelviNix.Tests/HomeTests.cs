/*
 * Covers the phone's start and home screen against a test backend: logging in as a second user,
 * offline login, the password link, the visits and reference data stored for the day,
 * synchronizing finished visits, and browsing active promotions. Each test builds a Backend,
 * sometimes edits its seeded JSON first, then builds a Phone and runs step lists. A later Run call
 * continues on the same phone and its stored data. Most expected values are computed from
 * backend.Db rather than written out, so the checks follow the seed data.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TelviNix.Model;
using Xunit;

using static TelviNix.Tests.Phone;

namespace TelviNix.Tests
{
    public class HomeTests
    {
        /// <summary>
        /// The default user's id as it appears in each visit's userAccepted field, used to pick
        /// that user's visits out of the server data.
        /// </summary>
        const string Anna = "3f2504e0-4f89-41d3-9a0c-0305e82c3301";

        [Fact]
        public void ASecondUserIsAskedBeforeTheDeviceIsReset()
        {
            using var backend = new Backend();
            // Creates a second account by cloning the first user and replacing its id, login,
            // password and name.
            var paolo = (JObject)backend.Db["users"][0].DeepClone();
            paolo["Id"] = "paolo"; paolo["UserName"] = "paolo.gallo@mivolix.example"; paolo["_password"] = "Print-2024"; paolo["Name"] = "Paolo";
            ((JArray)backend.Db["users"]).Add(paolo);
            using var phone = new Phone(backend);
            // A first login stores the default user's data, so the second login finds another
            // user's data on the device.
            phone.Run(LogIn());
            // The second login warns first. No returns to the login screen, and the next Login
            // followed by Yes goes ahead and resets the device.
            var output = phone.Run(LogIn("paolo.gallo@mivolix.example", "Print-2024").Concat(new[] { "answer No", "tap Login", "answer Yes", "tap slPromo" }).ToArray());
            Assert.Contains("message=\"Another user's data is stored on this device and will be deleted. Do you want to continue?\"", output);
            Assert.Contains("SCREEN LoginScreen", After(output, "answer No"));
            Assert.Contains("Label lTitle text=\"Welcome, Paolo\"", Last(output)); // no promotion stored: the row opens nothing
            using var db = phone.Db();
            // Only the new user remains stored, and the earlier user's visits and promotion orders
            // are gone.
            Assert.Equal("paolo", db.Table<AspNetUser>().Single().Id);
            Assert.Empty(db.Table<Visit>());
            Assert.Empty(db.Table<ExternalPromotionOrder>());
        }

        [Fact]
        public void OfflineLoginChecksTheStoredPassword()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Tries an offline login before any online login, so Yes to logging in offline finds
            // no stored account.
            var none = phone.Run(new[] { "network off" }.Concat(LogIn()).Append("answer Yes").ToArray());
            Assert.Contains("message=\"There is no internet connection. Do you want to log in offline?\"", none);
            Assert.Contains("message=\"No account is stored on this device. Log in once with an internet connection.\"", Last(none));
            // One online login stores the account for later offline use.
            phone.Run(LogIn());
            // Offline again, a wrong password is refused; the stored one is then typed and
            // accepted.
            var output = phone.Run(new[] { "network off" }.Concat(LogIn("anna.rossi@mivolix.example", "Shelf-2025"))
                .Concat(new[] { "answer Yes", "answer OK", "type ePassword Shelf-2024", "tap Login", "answer Yes" }).ToArray());
            Assert.Contains("message=\"The username or password is wrong.\"", After(output, "answer Yes"));
            Assert.Contains("Label lTitle text=\"Welcome, Anna\"", Last(output));
        }

        [Fact]
        public void ForgotPasswordOpensThePortal()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // The link opens the portal address while the app stays on the login screen.
            var screen = Last(phone.Run("tap Forgot your password?"));
            Assert.Contains("OPEN https://salesportal.example/Account/Forgot", screen);
            Assert.Contains("SCREEN LoginScreen", screen);
        }

        [Fact]
        public void HomeStoresTheVisitsOfTheDayAndCountsThem()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            var screen = Last(phone.Run(LogIn()));
            var mine = backend.Db["visits"].Where(v => (string)v["userAccepted"] == Anna).ToList();
            // Mandatory visits are type 1 and not in state 4; self-scheduled visits are type 2 and
            // are counted whatever their state.
            var mandatory = mine.Where(v => (int)v["type"] == 1 && (int)v["state"] != 4).ToList();
            // Each mandatory visit adds its shop to this list, so the PointOfSale count below
            // assumes no two mandatory visits share a shop.
            var shops = mandatory.Select(v => (int)v["idPos"]).ToList();
            using var db = phone.Db();
            var promotions = db.Table<ExternalPromotion>().ToList();
            Assert.Contains($"#0 \"Mandatory visits | {mandatory.Count}\"", screen);
            Assert.Contains($"#1 \"Self-scheduled visits | {mine.Count(v => (int)v["type"] == 2)}\"", screen);
            Assert.Contains("#2 \"Closed visits | 0\"", screen);
            // The badge counts every promotion stored on the phone.
            Assert.Contains($"Label lblCounter text=\"{promotions.Count}\"", screen);
            Assert.Contains("Toolbar text=\"Visits to synchronize: 0\"", screen);
            // Only mandatory visits are stored locally; self-scheduled ones are shown as a count
            // but not stored.
            Assert.Equal(mandatory.Select(v => (int)v["id"]).OrderBy(i => i), db.Table<Visit>().ToList().Select(v => v.id).OrderBy(i => i));
            Assert.Equal(shops.Count, db.Table<PointOfSale>().Count());
            // Only enabled spaces of the visited shops are stored, while every contact of those
            // shops is.
            Assert.Equal(backend.Db["spaces"].Count(s => shops.Contains((int)s["idPos"]) && (bool)s["isEnabled"]), db.Table<InventorySpace>().Count());
            Assert.Equal(backend.Db["contacts"].Count(c => shops.Contains((int)c["idPos"])), db.Table<Contact>().Count());
            Assert.NotEmpty(db.Table<Planogram>());
            Assert.NotEmpty(db.Table<SurveyHeader>());
            Assert.NotEmpty(promotions);
            // The extra day on DateTo keeps a promotion valid through its last day; each stored
            // promotion must be running now.
            Assert.All(promotions, p => Assert.InRange(DateTime.UtcNow, p.DateFrom, p.DateTo.AddDays(1)));
        }

        [Fact]
        public void SynchronizeUploadsTheFinishedVisits()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // A check-in and check-out photo too large to send as taken (two 12 MB bitmaps), and a small one.
            var big = Path.Combine(phone.Data, "big.bmp");
            // 2600 x 1600 pixels at 3 bytes each is 12,480,000 bytes, plus a 54-byte header, for
            // 12,480,054 in total.
            var (w, h) = (2600, 1600);
            var bmp = new byte[54 + w * h * 3];
            // The fixed seed makes the file identical on every run.
            new Random(7).NextBytes(bmp);
            new byte[] { 66, 77 }.CopyTo(bmp, 0);
            // Fills the bitmap header after the two-byte signature. It writes the file size at 2,
            // pixel offset 54 at 10, a 40-byte info header at 14, width and height at 18 and 22,
            // and one plane and 24 bits per pixel packed into one int at 26. No compression goes
            // at 30 and the pixel byte count at 34; the reserved and remaining fields are zeroed.
            foreach (var (at, v) in new[] { (2, bmp.Length), (10, 54), (14, 40), (18, w), (22, h), (26, 1 | 24 << 16), (30, 0), (34, w * h * 3), (6, 0), (38, 0), (42, 0), (46, 0), (50, 0) }) BitConverter.GetBytes(v).CopyTo(bmp, at);
            File.WriteAllBytes(big, bmp);
            var small = Path.Combine(AppContext.BaseDirectory, "files", "p-mvx-p100.png");
            // First visit: a GPS fix, the big check-in photo and shop row 1. It adds the space
            // Promo endcap with 2 columns and 3 rows, then reopens it as row 2 and sets 4 rows. It
            // checks out with a note, a 3.5 rating and the big photo. The second visit uses the
            // small photo twice, and then both visits are synchronized.
            var output = phone.Run(LogIn().Concat(new[] {
                "tap lvVisits 0", "gps 45.46 9.19", "camera " + big, "tap lvPointOfSales 1", "answer Yes", "answer No",
                "tap Mivolix", "tap bAdd", "type eName Promo endcap", "type eColumns 2", "type eRows 3", "tap bAddSpace",
                "tap lvInventorySpaces 2", "type eRows 4", "tap bAddSpace", "back", "back", "tap Check-out", "type eNotes Two facings missing", "pick rVisitRate 3.5", "camera " + big, "tap Confirm",
                "tap lvVisits 0", "camera " + small, "tap lvPointOfSales 1", "answer Yes", "answer No",
                "tap Check-out", "pick rVisitRate 5", "camera " + small, "tap Confirm",
                "tap Visits to synchronize: 2", "answer Yes", "answer OK" }).ToArray());
            Assert.Contains("message=\"The visits have been synchronized.\"", output);
            Assert.Contains("Toolbar text=\"Visits to synchronize: 0\"", Last(output));
            using var db = phone.Db();
            // State 4 marks a visit as sent.
            var sent = db.Table<Visit>().Where(v => v.state == 4).ToList();
            Assert.Equal(2, sent.Count);
            Assert.All(sent, v => Assert.NotNull(v.dateSynchroUpload));
            // The first version of the space has parentId 0, and it must carry a sync date and
            // exist on the server under the same id.
            var space = db.Table<InventorySpace>().Single(s => s.name == "Promo endcap" && s.parentId == 0);
            Assert.NotNull(space.dateSynchro);
            Assert.Equal("Promo endcap", (string)backend.Db["spaces"].Single(s => (int)s["Id"] == space.Id)["name"]);
            // The new version of the space, made before either was sent, points at its parent's server id on both sides.
            var version = db.Table<InventorySpace>().Single(s => s.parentId != 0 && s.idPos == 2);
            Assert.Equal((space.Id, 4L), (version.parentId, version.rows));
            Assert.Equal(space.Id, (int)backend.Db["spaces"].Single(s => (int)s["Id"] == version.Id)["parentId"]);
            // Looks up the server row of each sent visit by its id.
            var server = sent.Select(v => backend.Db["visits"].Single(x => (int)x["id"] == v.id)).ToList();
            Assert.All(server, v => { Assert.Equal(4, (int)v["state"]); Assert.NotNull((string)v["_synced"]); });
            // sent[0] is taken to be the first visit, the one with the note and the big photos.
            Assert.Contains(backend.Db["visitNotes"], n => (int)n["visitId"] == sent[0].id && (string)n["note"] == "Two facings missing");
            // Photos are grouped by visit and decoded from base64. Each photo of the first visit
            // must be under half the bitmap, 12,480,054 / 2 = 6,240,027 bytes.
            var photos = backend.Db["photos"].ToLookup(p => (int)p["_visit"], p => Convert.FromBase64String((string)p["byteArrayImage"]));
            Assert.All(photos[sent[0].id], p => { Assert.Equal(0xFF, p[0]); Assert.InRange(p.Length, 1, bmp.Length / 2); }); // shrunk to JPEG
            // The small PNG is sent unchanged, once for check-in and once for check-out.
            Assert.All(photos[sent[1].id], p => Assert.Equal(File.ReadAllBytes(small), p));
            Assert.Equal(2, photos[sent[1].id].Count());
        }

        [Fact]
        public void SynchronizeNeedsANetworkAndSomethingToSend()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // With nothing to send, sync says so. With the network off, the network check is
            // reported first even though there is still nothing to send.
            var output = phone.Run(LogIn().Concat(new[] { "tap Visits to synchronize: 0", "answer OK", "network off", "tap Visits to synchronize: 0" }).ToArray());
            Assert.Contains("message=\"There are no visits to synchronize.\"", After(output, "tap Visits to synchronize: 0"));
            Assert.Contains("message=\"An internet connection is needed.\"", Last(output));
        }

        [Fact]
        public void AVisitTheServerCannotCheckIsNotMarkedSent()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Finishes visit 1002 with a photo and a rating but does not synchronize it.
            phone.Run(LogIn().Concat(CheckIn(1, false)).Concat(new[] { "camera " + PhotoFile, "tap Check-out", "pick rVisitRate 4", "tap bConfirm" }).ToArray());
            ((JArray)backend.Db["visits"]).Insert(0, new JObject { ["id"] = "unreadable" }); // the server now fails on every visit lookup
            // The second run logs in again and synchronizes while every visit lookup on the server
            // fails.
            var output = phone.Run(LogIn().Concat(new[] { "tap Visits to synchronize: 1", "answer Yes", "answer OK" }).ToArray());
            Assert.Contains("message=\"Some visits could not be synchronized. Try again later.\"", After(output, "answer Yes"));
            Assert.Contains("Toolbar text=\"Visits to synchronize: 1\"", Last(output));
            using var db = phone.Db();
            // The failed visit keeps no upload date and stays counted, so a later synchronize
            // sends it again.
            Assert.Null(db.Find<Visit>(1002L).dateSynchroUpload);
        }

        [Fact]
        public void ActivePromotionsCanBeSearchedFilteredSortedAndOpened()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            var output = phone.Run(LogIn().Concat(new[] {
                "tap slPromo", "type eSearch tecno", "wait 1200", "type eSearch t", "wait 1200", "pick pFilterDate This week", "pick pFilterDate All",
                "pick pOrderMethods Name", "tap iOrderArrow", "tap lvExternalPromotions 0", "tap Orders" }).ToArray());
            // The output after the first wait shows the result of searching for tecno.
            var found = After(output, "wait 1200");
            Assert.Contains("#0 \"Name: Printer week | Chain: TecnoCasa Store IT", found);
            // That search matches only one promotion.
            Assert.DoesNotContain("#1", found);
            Assert.Contains("#1 \"Name: ", After(output, "type eSearch t")); // one letter searches nothing
            // No promotion falls in this week, so the filtered list has no row 0; picking All
            // restores the list.
            Assert.DoesNotContain("#0", After(output, "pick pFilterDate This week"));
            var sorted = After(output, "tap iOrderArrow"); // the first tap sorts by name ascending
            Assert.True(sorted.IndexOf("Back to school") < sorted.IndexOf("Printer week"));
            var products = After(output, "tap lvExternalPromotions 0");
            // Opening the first promotion lists its products as SKU | name | required quantity.
            Assert.Contains("#0 \"MVX-I1BK | Mivolix I1 black ink cartridge | Required quantity: 10", products);
            Assert.Contains("#1 \"MVX-I1CL", products);
            var orders = Last(output);
            // Orders are grouped under SKU-name, each showing the ordered quantity and the
            // distributor.
            Assert.Contains("GROUP \"MVX-I1BK-Mivolix I1 black ink cartridge\"", orders);
            Assert.Contains("Ordered quantity: 10 | Distributor: Distrib Nord", orders);
        }
    }
}
