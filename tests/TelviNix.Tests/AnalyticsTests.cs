/*
 * Exercises the analytics tiles end to end. Each test builds a fresh Backend and a Phone on it,
 * runs a script of steps through phone.Run and searches the printed screens for view lines such as
 * Label text or numbered SfListView rows. Expected chart labels are built from Weeks, so they hold
 * on any day the tests run. Some tests edit backend.Db before the Phone is created, or between two
 * runs on the same Phone, to add promotions or visits or to change stock. The Syncfusion controls
 * here print their series and rows as text, and that text is what the assertions match.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TelviNix.Model;
using TelviNix.Server;
using Xunit;

using static TelviNix.Tests.Phone;

namespace TelviNix.Tests
{
    // The server's data file holds visit 900 of shop 2 (ElectroMarket Milano Navigli), uploaded with products,
    // promotions, photos and a planogram result; shop 1 (Milano Centrale) has no uploaded visit.
    public class AnalyticsTests
    {
        // Log in, check in at shop 2 (or shop 1), the phone at the shop, and open the analytics menu.
        static string[] Analytics(int shop, params string[] then) =>
            LogIn().Concat(shop == 2 ? CheckIn(1) : CheckIn(0, gps: "45.481 9.202")).Append("tap iconAnalytics.png").Concat(then).ToArray();

        // The weeks of the feed rows dated 21, 14 and 7 days ago.
        static readonly int[] Weeks = new[] { -21, -14, -7 }.Select(d => ISOWeek.GetWeekOfYear(DateTime.UtcNow.Date.AddDays(d))).ToArray();

        /// <summary>
        /// The script opens the stock tile, opens the SKU picker twice and checks CheckBox#1 on the
        /// second visit. The assertions then compare the screens in turn: all SKUs, the picker, the
        /// colour cartridge alone, and a final screen with no data.
        /// </summary>
        [Fact]
        public void StockAndSellOutChartTheShopsWeeksAndTheSkuFilterNarrowsThem()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            var output = phone.Run(Analytics(2, "tap bStockSellout", "tap lSelectedSku", "tap MVX-I1BK Mivolix I1 black ink cartridge", "back",
                "tap lSelectedSku", "check CheckBox#1", "back"));
            var all = After(output, "tap bStockSellout");
            Assert.Contains($"Label text=\"Stock: {Weeks[0]} = 22, {Weeks[1]} = 11, {Weeks[2]} = 6\"", all);
            Assert.Contains($"Label text=\"Sellout: {Weeks[0]} = 9, {Weeks[1]} = 13, {Weeks[2]} = 5\"", all);
            Assert.Contains("Label lSelectedSku text=\"Look for SKUs\"", all);
            Assert.Contains("CheckBox checked=true\n  Label text=\"MVX-I1CL Mivolix I1 colour ink cartridge\"", After(output, "tap lSelectedSku"));
            var colour = After(output, "back");
            Assert.Contains($"Label text=\"Stock: {Weeks[0]} = 8, {Weeks[1]} = 2, {Weeks[2]} = 0\"", colour);
            Assert.Contains($"Label text=\"Sellout: {Weeks[0]} = 4, {Weeks[1]} = 6, {Weeks[2]} = 2\"", colour);
            Assert.Contains("Label lSelectedSku text=\"1 SKU selected\"", colour);
            // Weeks[2] is the newest row, 7 days ago. With the colour cartridge chosen, the charts
            // read stock 8, 2, 0 and sell-out 4, 6, 2, and the grid row for that week repeats its
            // 0 and 2.
            Assert.Contains($"Label text=\"{Weeks[2]}\"\n  Label text=\"0\"\n  Label text=\"2\"", colour);
            // The final stock series has no points, so the chart prints nothing after "Stock: ",
            // and the picker label is back to its empty-selection text.
            var none = Last(output);
            Assert.Contains("Label text=\"Stock: \"", none);
            Assert.Contains("Label lSelectedSku text=\"Look for SKUs\"", none);
            using var db = phone.Db();
            Assert.Equal(6, db.Table<Stock>().Count());
            Assert.Equal(6, db.Table<SellOut>().Count());
        }

        /// <summary>
        /// In this data the point-of-sale and chain pies carry the same counts: 20 and 12 for pegs,
        /// 12 and 9 for shelf. Each assertion also requires the title to be followed directly by
        /// its own series line.
        /// </summary>
        [Fact]
        public void ShareShowsPegsAndShelfOfTheShopAndOfTheChain()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            var screen = Last(phone.Run(Analytics(2, "tap bShare")));
            Assert.Contains("Label text=\"Peg share in the point of sale\"\n  Label text=\"PieSeries: Mivolix = 20, Inkora = 12\"", screen);
            Assert.Contains("Label text=\"Peg share in the chain\"\n  Label text=\"PieSeries: Mivolix = 20, Inkora = 12\"", screen);
            Assert.Contains("Label text=\"Shelf share in the point of sale\"\n  Label text=\"PieSeries: Mivolix = 12, Printeco = 9\"", screen);
            Assert.Contains("Label text=\"Shelf share in the chain\"\n  Label text=\"PieSeries: Mivolix = 12, Printeco = 9\"", screen);
            using var db = phone.Db();
            Assert.Equal(4, db.Table<Share>().Count());
        }

        /// <summary>
        /// Row #0 shows code and name, while row #1 shows only a barcode. The pie has one product
        /// in a named category and one under N/A, and the DoesNotContain check shows the empty-list
        /// message stays hidden when there are rows.
        /// </summary>
        [Fact]
        public void OutOfStockShowsTheLastVisitsEmptyProductsByCategory()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            var screen = Last(phone.Run(Analytics(2, "tap bOOS")));
            Assert.Contains("Label text=\"PieSeries: Consumables = 1, N/A = 1\"", screen);
            Assert.Contains("#0 \"MVX-I1CL | Mivolix I1 colour ink cartridge\"", screen);
            Assert.Contains("#1 \"4007654300018\"", screen);
            Assert.DoesNotContain("lMessage", screen);
        }

        [Fact]
        public void PromotionsListTheLastVisitsPromotions()
        {
            using var backend = new Backend();
            // A promotion of a brand the phone does not hold is listed without a brand name.
            var unknown = (JObject)backend.Db["inventoryPromotions"][1].DeepClone();
            // The clone copies the promotion at index 1 whole and gets a new id and an unknown
            // brand id, so row #2 repeats row #1 without the brand column.
            unknown["id"] = 3;
            unknown["idBrand"] = 77;
            ((JArray)backend.Db["inventoryPromotions"]).Add(unknown);
            using var phone = new Phone(backend);
            var screen = Last(phone.Run(Analytics(2, "tap bPromotions")));
            // The date label is today minus 14 days as a short date in the current culture, so the
            // expected text follows the culture of the machine running the test.
            Assert.Contains($"Label lPromotionsDate text=\"{DateTime.UtcNow.Date.AddDays(-14).ToString("d", CultureInfo.CurrentCulture)}\"", screen);
            Assert.Contains("#0 \"Mivolix P100 inkjet printer | Printer spring offer | Mivolix | Price cut | From 89.00", screen);
            Assert.Contains("#1 \"4007654300018 | Printeco J5 + cartridge | Printeco | Bundle | From 79.00", screen);
            Assert.Contains("#2 \"4007654300018 | Printeco J5 + cartridge | Bundle | From 79.00", screen);
        }

        [Fact]
        public void PlanogramComplianceListsTheResultAndATapShowsThePdf()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Tapping row 0 opens the PDF popup. Its page count of 1 comes from the stub viewer
            // counting page objects in the file, and the bytes the phone saved as planogram.pdf
            // under its data folder must equal the test's copy of pl-101.pdf.
            var screen = Last(phone.Run(Analytics(2, "tap bPlanogramCompliance", "tap lvPlanogramCompliance 0")));
            Assert.StartsWith("> tap lvPlanogramCompliance 0\nPOPUP ViewPdfPopupPage", screen);
            Assert.Contains("Label pageCountLabel text=\"1\"", screen);
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "files", "pl-101.pdf")),
                File.ReadAllBytes(Directory.GetFiles(phone.Data, "planogram.pdf", SearchOption.AllDirectories).Single()));
        }

        [Fact]
        public void PhotosAreCaptionedAndLeaveOutTheCheckInPhoto()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            var screen = Last(phone.Run(Analytics(2, "tap bPhotos")));
            // The newline and indent right after row #1 show that the list ends there, so only the
            // two captioned photos appear and the check-in photo does not.
            Assert.Contains("SfListView lvLastVisitPhotos\n    #0 \"Inventory\"\n    #1 \"Promotion\"\n  ", screen);
        }

        [Fact]
        public void AShopWithNoUploadedVisitShowsEachTilesNoElementsMessage()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Shop 1 is checked in by GPS coordinates instead. Its chart tiles then show empty
            // series, with nothing after the colon, while its list tiles show their lMessage text.
            var output = phone.Run(Analytics(1, "tap bStockSellout", "back", "tap bShare", "back", "tap bOOS", "back", "tap bPromotions", "back", "tap bPlanogramCompliance", "back", "tap bPhotos"));
            Assert.Contains("Label text=\"Stock: \"", After(output, "tap bStockSellout"));
            Assert.Contains("Label text=\"Peg share in the point of sale\"\n  Label text=\"PieSeries: \"", After(output, "tap bShare"));
            Assert.Contains("lMessage text=\"There are no out-of-stock products to show.\"", After(output, "tap bOOS"));
            Assert.Contains("lMessage text=\"There are no promotions to show.\"", After(output, "tap bPromotions"));
            Assert.Contains("lMessage text=\"There are no planogram compliance data to show.\"", After(output, "tap bPlanogramCompliance"));
            Assert.Contains("lMessage text=\"There are no photos to show.\"", Last(output));
        }

        [Fact]
        public void StockIsKeptOfflineUntilTheVisitIsOpenedAgainWhileTheLastVisitTilesNeedTheServer()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // With the network off, the stock tile still shows the first week's 22, while the
            // out-of-stock tile shows its empty message.
            var output = phone.Run(Analytics(2, "tap bStockSellout", "back", "network off", "tap bStockSellout", "back", "tap bOOS"));
            Assert.Contains($"Stock: {Weeks[0]} = 22", After(output, "tap bStockSellout", 1));
            Assert.Contains("lMessage text=\"There are no out-of-stock products to show.\"", Last(output));
            // Raising the backend's first stock row to 40 shows only after a fresh log-in reopens
            // the visit (visits row 0, shop row 1). The first week's stock then reads 48 instead
            // of 22.
            backend.Db["stock"][0]["stockVolume"] = 40;
            var screen = Last(phone.Run(LogIn().Concat(new[] { "tap lvVisits 0", "tap lvPointOfSales 1", "tap iconAnalytics.png", "tap bStockSellout" }).ToArray()));
            Assert.Contains($"Stock: {Weeks[0]} = 48", screen);
        }

        [Fact]
        public void AVisitSynchronizedFromThePhoneFeedsTheNextVisitsAnalytics()
        {
            using var backend = new Backend();
            // Visit 1004 is a copy of visit 1002 set for tomorrow at 09:00 UTC, so the second
            // CheckIn(1) in the script lands on a later visit whose analytics come from what this
            // run uploads.
            var next = (JObject)backend.Db["visits"].First(v => (long)v["id"] == 1002).DeepClone();
            next["id"] = 1004;
            next["dateConfirmedForExec"] = Store.Iso(DateTime.UtcNow.Date.AddDays(1).AddHours(9));
            ((JArray)backend.Db["visits"]).Add(next);
            using var phone = new Phone(backend);
            // A post-visit inventory with the P200 out of stock, check-out and synchronize; then the next visit's analytics.
            var screen = Last(phone.Run(LogIn().Concat(CheckIn(1)).Concat(new[] { "tap Mivolix", "tap lvInventorySpaces 0", "tap Confirm",
                "tap bPostInventory", "type eBarcode 8001234500023", "type eQuantity 0", "type ePrice 199", "tap bInsertProduct", "tap bCompleteInventory", "answer OK", "back", "back",
                "camera " + PhotoFile, "tap Check-out", "type eNotes P200 sold out", "pick rVisitRate 4", "tap bConfirm", "tap Visits to synchronize: 1", "answer Yes", "answer OK" })
                .Concat(CheckIn(1)).Concat(new[] { "tap iconAnalytics.png", "tap bOOS" }).ToArray()));
            // The zero quantity typed for barcode 8001234500023 makes the laser printer the only
            // out-of-stock row, so the pie holds a single category with 1. The indent right after
            // row #0 shows there is no second row.
            Assert.Contains("Label text=\"PieSeries: Main Units = 1\"", screen);
            Assert.Contains("SfListView lvOutOfStock\n    #0 \"MVX-P200 | Mivolix P200 laser printer\"\n  ", screen);
        }
    }
}
