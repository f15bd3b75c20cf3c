/*
 * Exercises the in-visit space workflow on the simulated phone. It covers creating, opening,
 * versioning and deleting display spaces, taking their inventory by typing, scanning or picking
 * products, and recording promotions, marketing material and photos. Every test logs in and checks
 * in at the same confirmed visit through Visit, then appends its own command groups, so each group
 * must start on the screen the previous one left open. Results are read from the printed screens
 * and the phone's SQLite tables; one test also syncs and checks the backend's JSON store.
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
    // Jobs 12-21 and 33 in visit 1002 at shop 2 (ElectroMarket Milano Navigli): own spaces 501 "Mivolix ink shelf"
    // (shelf 3x4, 12 slots) and 503 "Mivolix pegboard" (20 pegs), competitor spaces 502 (Printeco) and 504 (Inkora).
    public class SpaceTests
    {
        /// <summary>
        /// Opens the own-brand space list, opens list row 0 (the shelf with id 501, as later checks
        /// show) and confirms its layout, ending on that space's home screen.
        /// </summary>
        static readonly string[] Shelf = { "tap Mivolix", "tap lvInventorySpaces 0", "tap bAddSpace" };
        /// <summary>
        /// Enters one product on the post-inventory screen. With no row or column typed it is
        /// stored at row 1, column 1, as the inventory test confirms.
        /// </summary>
        static readonly string[] Inventory = { "tap bPostInventory", "type eBarcode 8001234500016", "type eQuantity 4", "type ePrice 129.90", "tap Insert" };
        /// <summary>
        /// Adds a pegboard with 4 pegs on a 3-column, 2-row layout from the space list. These are
        /// the steps the first test runs after its failed attempt.
        /// </summary>
        static readonly string[] AddBay = { "tap bAdd", "type eName Printer bay", "pick cbSpaceType Pegboard", "type ePegs 4", "type eColumns 3", "type eRows 2", "tap bAddSpace" };

        /// <summary>
        /// Joins the login commands, a check-in at confirmed row 1 and the given groups into one
        /// flat command list, keeping their order.
        /// </summary>
        static string[] Visit(params string[][] then) => LogIn().Concat(CheckIn(1)).Concat(then.SelectMany(t => t)).ToArray();

        /// <summary>
        /// Repeats a camera capture followed by the given taps n times. For example, Shots(2, "tap
        /// camera.png") yields four commands that alternate camera and tap.
        /// </summary>
        static string[] Shots(int n, params string[] each) => Enumerable.Repeat(new[] { "camera " + PhotoFile }.Concat(each), n).SelectMany(s => s).ToArray();

        [Fact]
        public void AddingASpaceListsItAtOnceAndPegsNeedColumns()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // The first confirm leaves columns blank so that the pegs rule fires. OK closes the
            // alert, and the same form is then completed and confirmed.
            var output = phone.Run(Visit(new[] { "tap Mivolix", "tap bAdd", "type eName Printer bay", "pick cbSpaceType Pegboard",
                "type ePegs 4", "type eColumns ", "tap bAddSpace", "answer OK", "type eColumns 3", "type eRows 2", "tap bAddSpace" }));
            // The pegs entry only appears after the pegboard type is picked.
            Assert.DoesNotContain("ePegs", After(output, "type eName Printer bay"));
            Assert.Contains("Entry ePegs", After(output, "pick cbSpaceType Pegboard"));
            Assert.Contains("message=\"A space with pegs needs at least one column.\"", After(output, "tap bAddSpace"));
            // The new space is listed at once as row #2, shown as type, brand and name.
            Assert.Contains("#2 \"Pegboard | Mivolix | Printer bay\"", Last(output));
            using var db = phone.Db();
            var bay = db.Table<InventorySpace>().Single(s => s.name == "Printer bay");
            // A space made on the phone keeps Id 0 and a null dateSynchro until a sync. It takes
            // the visit's point of sale 2 and brand 1, and merely adding it creates no visit link.
            Assert.Equal((0, 2L, 4L, 3L, 2L, 1L), (bay.Id, bay.idPos, bay.pegs, bay.columns, bay.rows, bay.idBrand));
            Assert.Null(bay.dateSynchro);
            Assert.Empty(db.Table<InventorySpaceVisit>());
        }

        [Fact]
        public void OpeningASpaceLinksItToTheVisitAndAChangedLayoutMakesANewVersion()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Opens the shelf, goes back, then opens list row 1 (the pegboard 503) and changes its
            // rows to 5 before confirming.
            var output = phone.Run(Visit(Shelf, new[] { "back", "tap lvInventorySpaces 1", "type eRows 5", "tap bAddSpace" }));
            // With no index, After takes the screen following the first confirm, which is the
            // shelf's home. Indices count matches from zero.
            var home = After(output, "tap bAddSpace");
            Assert.StartsWith("SCREEN ProductsHomeSpaceScreen title=\"Shelf Mivolix\"", home);
            Assert.Contains("bPostInventory source=\"buttonPostInventary.png\"", home);
            Assert.Contains("Label lPhotosPostInventory text=\"0/3\"", home);
            Assert.Contains("Button btnPromotionsCount text=\"1\"", home);
            Assert.DoesNotContain("bPreInventory", home);
            // Last begins with the echoed command line, so only what follows the first newline is
            // the pegboard's home screen.
            Assert.StartsWith("SCREEN ProductsHomeSpaceScreen title=\"Pegboard Mivolix\"", Last(output).Split('\n', 2)[1]);
            using var db = phone.Db();
            var spaces = db.Table<InventorySpace>().Where(s => s.idPos == 2 && s.idBrand == 1).ToList();
            Assert.True(spaces.Single(s => s.Id == 501).isEnabled);
            var old = spaces.Single(s => s.Id == 503);
            // Changing the layout of a synchronized space leaves the old row disabled and
            // unsynced. It also adds a new row whose parentId points to the old one, with its 20
            // pegs carried over.
            var version = spaces.Single(s => s.parentId == 503);
            Assert.False(old.isEnabled);
            Assert.Null(old.dateSynchro);
            Assert.Equal((5L, 20L, true), (version.rows, version.pegs, version.isEnabled));
            // Only the opened shelf and the new version are linked to the visit, in that order, by
            // local id; the replaced pegboard gets no link.
            Assert.Equal(new long[] { spaces.Single(s => s.Id == 501).localId, version.localId }, db.Table<InventorySpaceVisit>().Select(v => v.idInvSpace));
        }

        [Fact]
        public void EditingAUsedSpaceVersionsASynchronizedOneAndOverwritesALocalOne()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // The shelf gets an inventory, a completion and a kept photo before its rows change to
            // 4, so the change hits a space that already has visit data. A bay is then added,
            // opened and renamed through the second settings icon; "#n" appears to pick the n-th
            // match from zero.
            var output = phone.Run(Visit(Shelf, Inventory, new[] { "tap bCompleteInventory", "answer OK", "camera " + PhotoFile, "tap buttonCamera.png", "tap ieImage",
                "back", "tap settings.png", "type eRows 4", "tap bAddSpace" }, AddBay, new[] { "tap lvInventorySpaces 2", "tap bAddSpace", "back",
                "tap settings.png#1", "type eName Printer bay left", "tap bAddSpace" }));
            Assert.Contains("#2 \"Pegboard | Mivolix | Printer bay left\"", Last(output));
            using var db = phone.Db();
            var spaces = db.Table<InventorySpace>().Where(s => s.idPos == 2 && s.idBrand == 1).ToList();
            var old = spaces.Single(s => s.Id == 501);
            var version = spaces.Single(s => s.parentId == 501);
            // The synchronized shelf is disabled and replaced by a child version with 4 rows.
            Assert.Equal((false, 4L), (old.isEnabled, version.rows));
            var links = db.Table<InventorySpaceVisit>().ToList();
            // The visit link, the inventory product and the space photo all move to the version,
            // so nothing still points at the old row.
            Assert.DoesNotContain(links, l => l.idInvSpace == old.localId);
            var link = links.Single(l => l.idInvSpace == version.localId).id;
            Assert.Equal(link, db.Table<InventoryProduct>().Single().idInvSpaceVisit);
            Assert.Equal(link, db.Table<Photo>().Single(p => p.idSpaceVisit > 0).idSpaceVisit);
            var bay = spaces.Single(s => s.name == "Printer bay left");
            // The bay was never synchronized, so renaming it overwrites the same row instead of
            // creating a version. Its Id and parentId stay 0, and the old name is gone.
            Assert.Equal((0, 0), (bay.Id, bay.parentId));
            Assert.DoesNotContain(spaces, s => s.name == "Printer bay");
        }

        [Fact]
        public void RemovingSpacesDropsTheirVisitDataAndTheSyncDisablesASynchronizedOne()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // A No answer first shows the delete prompt changes nothing. Two Yes answers then
            // remove the shelf with its inventory and the added bay, after which the visit is
            // checked out and synced.
            var output = phone.Run(Visit(Shelf, Inventory, new[] { "back", "back" }, AddBay, new[] { "tap deleteIcon.png#0", "answer No",
                "tap deleteIcon.png#0", "answer Yes", "tap deleteIcon.png#1", "answer Yes", "back", "camera " + PhotoFile, "tap Check-out",
                "pick rVisitRate 4", "tap bConfirm", "tap Visits to synchronize: 1", "answer Yes", "answer OK" }));
            Assert.Contains("message=\"Do you want to delete this space?\"", After(output, "tap deleteIcon.png#0"));
            var list = After(output, "answer Yes", 3);
            // After both deletions the pegboard is the first row, followed by a row with empty
            // text.
            Assert.Contains("#0 \"Pegboard | Mivolix | Mivolix pegboard\"\n    #1 \"\"", list);
            using var db = phone.Db();
            Assert.Empty(db.Table<InventoryProduct>());
            Assert.Empty(db.Table<InventorySpaceVisit>());
            Assert.DoesNotContain(db.Table<InventorySpace>(), s => s.name == "Printer bay");
            // The synchronized shelf is only disabled, both locally and, after the sync, on the
            // server. The local-only bay row is removed entirely.
            Assert.False(db.Table<InventorySpace>().Single(s => s.Id == 501).isEnabled);
            Assert.False((bool)backend.Db["spaces"].Single(s => (long)s["Id"] == 501)["isEnabled"]);
        }

        [Fact]
        public void AnInventoryStoresTypedScannedAndPickedProductsAndCompletesTheSpace()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Uses three entry paths: typed through Inventory, scanned with the camera, and picked
            // from the price list with out-of-stock ticked. Each product takes the next free
            // column on row 1. The picked one has no quantity typed and is stored with 0.
            var output = phone.Run(Visit(Shelf, Inventory, new[] { "tap camera.png", "scan 8001234500023", "type eQuantity 2", "type ePrice 249", "tap Insert",
                "tap magnifier.png", "tap lvPriceListProducts 0", "check sOutStock", "type ePrice 19.5", "tap Insert", "tap bCompleteInventory", "answer OK" }));
            // A row reads row and column, barcode, quantity, price with currency, then two boxes
            // and the product name. The first box is ticked here for the out-of-stock product.
            Assert.Contains($"#2 \"R 1\\nC 3 | 8001234500047 | 0 | 19.5 {Currency()} | [x] | [ ] | Mivolix I1 black ink cartridge\"", After(output, "tap Insert", 2));
            Assert.Contains("message=\"The inventory has been saved.\"", After(output, "tap bCompleteInventory"));
            Assert.Contains("bPostInventory source=\"buttonPostInventaryCompleted.png\"", Last(output));
            using var db = phone.Db();
            Assert.Equal(new[] { ("8001234500016", 1L, 4L, 129.90m), ("8001234500023", 2L, 2L, 249m), ("8001234500047", 3L, 0L, 19.5m) },
                db.Table<InventoryProduct>().ToList().Select(p => (p.barcode, p.column, p.qty, p.price)));
            // Every product in this test is stored with inventoryType 2 and row 1.
            Assert.All(db.Table<InventoryProduct>(), p => Assert.Equal((2, 1L), (p.inventoryType, p.row)));
        }

        [Fact]
        public void APositionTakenIsRefusedAndPositionsBeyondTheLayoutAsk()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // The second product first targets column 1, already taken by Inventory's product, and
            // is refused. Column 5 lies beyond the layout and the prompt is declined. Row 4 is
            // also beyond it and is accepted. The eleven-digit row value is typed before the valid
            // 4 and is not what gets stored.
            var output = phone.Run(Visit(Shelf, Inventory, new[] { "type eBarcode 8001234500030", "type eQuantity 1", "type ePrice 35", "type eColumns 1",
                "tap Insert", "answer OK", "type eColumns 5", "tap Insert", "answer No", "type eRows 12345678901", "type eRows 4", "type eColumns 1", "tap Insert", "answer Yes" }));
            Assert.Contains("message=\"Another product is already in this position.\"", After(output, "tap Insert", 1));
            Assert.Contains("message=\"This column is beyond the columns of the space. Do you want to continue?\"", After(output, "tap Insert", 2));
            Assert.Contains("message=\"This row is beyond the rows of the space. Do you want to continue?\"", After(output, "tap Insert", 3));
            using var db = phone.Db();
            // Only the Inventory product and the one placed at row 4, column 1 are stored.
            Assert.Equal(new[] { (1L, 1L), (4L, 1L) }, db.Table<InventoryProduct>().ToList().Select(p => (p.row, p.column)));
        }

        [Fact]
        public void ConfirmingAsksAboutEmptyOrShortInventoriesAndLeavingNeedsNoConfirm()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Opens the pegboard at list row 1, enters one product and tries to complete; having
            // fewer products than its 20 pegs prompts, and No keeps it open. The shelf is then
            // completed with nothing entered, after a Yes.
            var output = phone.Run(Visit(new[] { "tap Mivolix", "tap lvInventorySpaces 1", "tap bAddSpace" }, Inventory, new[] { "tap bCompleteInventory",
                "answer No", "back", "back", "tap lvInventorySpaces 0", "tap bAddSpace", "tap bPostInventory", "tap bCompleteInventory", "answer Yes", "answer OK" }));
            Assert.Contains("message=\"Fewer products than pegs have been entered. Do you want to continue?\"", After(output, "tap bCompleteInventory"));
            // After the first back the pegboard's home is shown again, so a second back is needed
            // to reach the space list.
            Assert.StartsWith("SCREEN ProductsHomeSpaceScreen title=\"Pegboard Mivolix\"", After(output, "back"));
            Assert.Contains("message=\"No products have been entered. Do you want to complete the inventory anyway?\"", After(output, "tap bCompleteInventory", 1));
            Assert.Contains("bPostInventory source=\"buttonPostInventaryCompleted.png\"", Last(output));
            using var db = phone.Db();
            // Completing the empty shelf still writes one product row, with the fixed barcode and
            // quantity asserted here. It is stored after the pegboard's typed product.
            Assert.Equal(new[] { ("8001234500016", 4L), ("123456789", -9999L) }, db.Table<InventoryProduct>().ToList().Select(p => (p.barcode, p.qty)));
        }

        [Fact]
        public void AProductIsCorrectedThroughItsRowAndDeletedBySwipe()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // A second product goes to column 2. List row 1 is then corrected: a non-numeric price
            // disables Confirm, and a valid price with quantity 5 is saved. The swipe targets row
            // 0 (the Inventory product); No keeps it and Yes deletes it, leaving the corrected
            // product as row 0.
            var output = phone.Run(Visit(Shelf, Inventory, new[] { "type eBarcode 8001234500023", "type eQuantity 2", "type ePrice 249", "tap Insert",
                "tap lvInventoryProducts 1", "type ePrice abc", "type ePrice 239.5", "type eQuantity 5", "tap Confirm",
                "swipe lvInventoryProducts 0", "tap deleteIcon.png", "answer No", "tap deleteIcon.png", "answer Yes" }));
            Assert.Contains("Button text=\"Confirm\" disabled", After(output, "type ePrice abc"));
            Assert.Contains($"#1 \"R 1\\nC 2 | 8001234500023 | 5 | 239.5 {Currency()} |", After(output, "tap Confirm"));
            Assert.Contains("message=\"Do you want to delete this row?\"", After(output, "tap deleteIcon.png"));
            Assert.Contains("#0 \"R 1\\nC 2 | 8001234500023", Last(output));
            using var db = phone.Db();
            var p = db.Table<InventoryProduct>().Single();
            Assert.Equal(("8001234500023", 5L, 239.5m), (p.barcode, p.qty, p.price));
        }

        [Fact]
        public void APromotedProductIsKeptOffTheShelfWhenDeletedAndConfirmingAsksForANote()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // The shelf's promotion is evaluated before the inventory. On the post-inventory
            // screen the first row's quantity is blanked and abandoned with back, then set to 4,
            // and the second row is deleted. Completing then opens the popup that asks for a note.
            var output = phone.Run(Visit(Shelf, new[] { "tap btnPromo", "tap Give feedback", "tap imgGreenTick", "tap btnEvaluate", "type Entry#2 5",
                "type Entry#3 2", "type Entry#4 1", "type Entry#7 3", "type Entry#8 2", "type Entry#9 2", "tap btnConfirm", "back", "tap bPostInventory",
                "tap lvInventoryProducts 0", "type eQuantity ", "back", "tap lvInventoryProducts 0", "type eQuantity 4", "tap Confirm", "swipe lvInventoryProducts 1", "tap deleteIcon.png", "answer Yes",
                "tap bCompleteInventory", "type eNotesPromoChanged One cartridge sold out", "tap btnConfirmPromoChanged", "answer OK" }));
            Assert.Contains("lblPromoName text=\"Back to school ink bundle\"", After(output, "tap bCompleteInventory"));
            // After the deletion no second row is listed.
            Assert.DoesNotContain("#1", After(output, "answer Yes", 2));
            using var db = phone.Db();
            // The deleted promoted product stays stored, moved to row 0 and column 0 with its
            // quantity. The edited product keeps quantity 4 at row 2, column 1.
            Assert.Equal(new[] { (2L, 1L, 4L), (0L, 0L, 3L) }, db.Table<InventoryProduct>().ToList().Select(p => (p.row, p.column, p.qty)));
            var evaluation = db.Table<ExternalPromotionEvaluation>().Single();
            // The evaluation keeps level 2 and the note typed in the popup.
            Assert.Equal((2L, "One cartridge sold out"), (evaluation.EvaluationLevel, evaluation.Notes));
        }

        [Fact]
        public void APromotionIsStoredWithItsPhotosAndInsertsItsProduct()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // A product is filled in, its rows blanked, and then the promotion switch carries the
            // barcode over. The promotion's price of 19.90 replaces the typed 24.90, and two
            // photos are taken before Confirm.
            var output = phone.Run(Visit(Shelf, new[] { "tap bPostInventory", "type eBarcode 8001234500054", "type eQuantity 6", "type ePrice 24.90", "type eRows ",
                "check sPromotion", "pick cbPromotionRange 1", "pick cbPromotionType Bundle", "type eName Ink week", "type eDescription Two for one",
                "pick dpDateFrom 2026-12-10", "pick dpDateTo 2026-12-24", "type ePrice 19.90", "type eOriginalPrice 24.90" },
                Shots(2, "tap camera.png"), new[] { "tap Confirm", "check sPromotion", "back" }));
            Assert.Contains("Entry eBarcode text=\"8001234500054\"", After(output, "check sPromotion"));
            // The product lands at row 1, column 1 despite the blank rows, and the second box
            // marks it as promoted.
            Assert.Contains($"#0 \"R 1\\nC 1 | 8001234500054 | 6 | 19.90 {Currency()} | [ ] | [x] | Mivolix I1 colour ink cartridge\"", After(output, "tap Confirm"));
            // Confirm resets the switch, so a further check opens a fresh promotion.
            Assert.Contains("Switch sPromotion toggled=false", After(output, "tap Confirm"));
            Assert.StartsWith("> back\nSCREEN ProductsInsertProductScreen", Last(output)); // back closes the promotion popup
            using var db = phone.Db();
            var promo = db.Table<InventoryPromotion>().Single();
            // The promotion is stored with the visit and brand of the open space, the picked range
            // and type values, and the typed texts and prices.
            Assert.Equal((1002L, 1L, 2, 2, "Ink week", "Two for one", "8001234500054", 19.90m, 24.90m),
                (promo.idVisit, promo.idBrand, promo.promotionRange, promo.promotionTypeId, promo.name, promo.description, promo.barcode, promo.price, promo.originalPrice));
            Assert.Equal((new DateTime(2026, 12, 10), new DateTime(2026, 12, 24)), (promo.dateFrom.Value, promo.dateTo.Value));
            Assert.Equal(2, db.Table<Photo>().Count(p => p.idPromotion == promo.id));
            Assert.Equal(19.90m, db.Table<InventoryProduct>().Single(p => p.barcode == "8001234500054").price);
        }

        [Fact]
        public void APromotionWithoutProductIsListedOnItsOwnAndCanBeEditedOrDeleted()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // The close button unticks the switch without saving. The next promotion has no
            // product, is edited through its list row, and a third one is made and then deleted by
            // swipe.
            var output = phone.Run(Visit(Shelf, new[] { "tap bPostInventory", "check sPromotion", "tap closeButton.png", "check sPromotion",
                "pick cbPromotionType Cashback", "type eName Spring cashback", "tap Confirm", "tap lvInventoryProducts 0", "type eName Spring cashback 20",
                "tap Confirm", "check sPromotion", "type eName Summer", "tap Confirm", "swipe lvInventoryProducts 1", "tap deleteIcon.png", "answer Yes" }));
            Assert.Contains("Switch sPromotion toggled=false", After(output, "tap closeButton.png"));
            // A promotion without a product is listed as type, two boxes, range and name.
            Assert.Contains("#0 \"Cashback | [ ] | [x] | National - Spring cashback 20\"", After(output, "tap Confirm", 1));
            Assert.Contains("message=\"Do you want to delete this promotion?\"", After(output, "tap deleteIcon.png"));
            Assert.DoesNotContain("Summer", Last(output));
            using var db = phone.Db();
            var promo = db.Table<InventoryPromotion>().Single();
            // A promotion without a product keeps an empty barcode and adds no inventory product.
            Assert.Equal(("Spring cashback 20", "", 3), (promo.name, promo.barcode, promo.promotionTypeId));
            Assert.Empty(db.Table<InventoryProduct>());
        }

        [Fact]
        public void SpacePhotosAreCountedUpToTheLimitAndKeepTheirEditedCopy()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Three shots are kept through the edit popup, and a fourth camera tap stays on the
            // home screen. The delete icon is then tapped, and a final shot is rotated before
            // being kept.
            var output = phone.Run(Visit(Shelf, Shots(3, "tap buttonCamera.png", "tap ieImage"), Shots(1, "tap buttonCamera.png"), new[] { "tap deleteIcon.png" },
                Shots(1, "tap buttonCamera.png", "pick ieImage Rotate", "tap ieImage")));
            // The first camera tap opens the image editor before the photo counts.
            Assert.Contains("POPUP EditImagePopup", After(output, "tap buttonCamera.png"));
            Assert.Contains("Label lPhotosPostInventory text=\"1/3\"", After(output, "tap ieImage"));
            Assert.Contains("Label lPhotosPostInventory text=\"3/3\"", After(output, "tap ieImage", 2));
            // At three photos the camera tap no longer opens the editor, so the home screen is
            // shown.
            Assert.StartsWith("SCREEN ProductsHomeSpaceScreen", After(output, "tap buttonCamera.png", 3));
            // The delete icon leaves the counter at 0 of 3, and the last kept shot brings it to 1.
            Assert.Contains("Label lPhotosPostInventory text=\"0/3\"", After(output, "tap deleteIcon.png"));
            Assert.Contains("Label lPhotosPostInventory text=\"1/3\"", Last(output));
            using var db = phone.Db();
            var photos = db.Table<Photo>().Where(p => p.idSpaceVisit > 0).ToList();
            Assert.Equal(2, photos.Count);
            // Only two space photos remain. The first is main, with type 2 and visit 1002; the
            // second is a non-main copy whose idParent is the first.
            Assert.Equal((true, 2, 1002L), (photos[0].Main, photos[0].type, photos[0].idVisit));
            Assert.Equal((false, photos[0].id), (photos[1].Main, photos[1].idParent));
        }

        [Fact]
        public void MarketingMaterialIsStoredWithItsCategoriesAndPhotos()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // With only the short barcode and two categories set, Insert is disabled. A known
            // product with a description is inserted, and a second item gets another category.
            // Four shots follow, of which only three fit, before the second item is deleted.
            var output = phone.Run(Visit(Shelf, new[] { "tap bMktg", "type eBarcode 12345", "tap lMktgCategory", "tap Poster", "tap Leaflet", "back",
                "type eBarcode 8001234500047", "type eDescription Ink week poster", "tap Insert", "tap lMktgCategory", "tap Shelf talker", "back",
                "type eDescription Price tag", "tap Insert" }, Shots(4, "tap camera.png", "tap ieImage"), new[] { "answer OK", "tap deleteIcon.png#1", "answer Yes" }));
            Assert.Contains("Button text=\"Insert\" disabled", After(output, "back"));
            // A material row reads product, description, photo count against the limit, and
            // category names.
            Assert.Contains("#0 \"Mivolix I1 black ink cartridge | Ink week poster | 3/3 | Poster, Leaflet\"", After(output, "tap ieImage", 2));
            // The fourth photo is refused once three are attached.
            Assert.Contains("message=\"The maximum number of photos has been reached.\"", After(output, "tap ieImage", 3));
            Assert.DoesNotContain("Price tag", Last(output));
            using var db = phone.Db();
            var material = db.Table<InventoryMktgMaterial>().Single();
            Assert.Equal(("8001234500047", "Ink week poster"), (material.barcode, material.description));
            // Only the first material remains, linked to its two categories as ids 2 and 4.
            Assert.Equal(new[] { 2, 4 }, db.Table<InventoryMktgMaterialsCategories>().Where(c => c.IdInvMktgMaterial == material.id).Select(c => c.IdInvMktgMaterialCategory));
            Assert.Equal(3, db.Table<Photo>().Count(p => p.idMktgMaterial == material.id));
        }

        [Fact]
        public void CompetitorSpacesUseCompetitorBrandsProductsAndPromotions()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // The other-brand option is picked with a free-text name, then the first competitor
            // space is opened. One product is picked by searching 4007, a second is entered by
            // barcode as a promotion, and the inventory is completed.
            var output = phone.Run(Visit(new[] { "tap Competitors", "tap bAdd", "pick cbBrands OTH", "type eBrands Canonix", "type eName Canonix corner",
                "tap bAddSpace", "tap lvInventorySpaces 0", "tap bAddSpace", "tap bPostInventory", "tap magnifier.png", "type eInput 4007", "wait 1200",
                "tap lvPriceListProducts 1", "type eQuantity 3", "type ePrice 89", "tap Insert", "type eBarcode 5901123400010", "type eQuantity 2",
                "type ePrice 12.5", "check sPromotion", "tap Confirm", "tap bCompleteInventory", "answer OK" }));
            // The competitor brand picker starts on the first code and offers two brand codes plus
            // the other-brand code.
            Assert.Contains("cbBrands text=\"PTC\" selected=\"TelviNix.Model.Brand\" choices=\"PTC|INK|OTH\"", After(output, "tap bAdd"));
            // The other-brand space lists the typed name after the other-brand label.
            Assert.Contains("#2 \"Shelf | Other brand - Canonix | Canonix corner\"", After(output, "tap bAddSpace"));
            Assert.StartsWith("SCREEN ProductsHomeSpaceScreen title=\"Shelf Printeco\"", After(output, "tap bAddSpace", 1));
            Assert.Contains("#1 \"4007654300025 - Printeco C5 black cartridge\"", After(output, "wait 1200"));
            Assert.Contains($"#1 \"R 1\\nC 2 | 5901123400010 | 2 | 12.5 {Currency()} | [ ] | [x] | Inkora 44XL\"", After(output, "tap Confirm"));
            Assert.Contains("bPostInventory source=\"buttonPostInventaryCompleted.png\"", Last(output));
            using var db = phone.Db();
            var corner = db.Table<InventorySpace>().Single(s => s.name == "Canonix corner");
            // The other-brand space is stored with brand id 9 and the typed brand name in its
            // note.
            Assert.Equal((9L, "Canonix"), (corner.idBrand, corner.note));
            // The promotion entered in the competitor space is stored under brand 2.
            Assert.Equal(2L, db.Table<InventoryPromotion>().Single().idBrand);
            Assert.Equal(new[] { "4007654300025", "5901123400010" }, db.Table<InventoryProduct>().Select(p => p.barcode));
        }

        [Fact]
        public void ThePriceListOffersLastProductsSearchScanPhotosAndNewProducts()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Opens the price list and scans a barcode. It then views a product photo, searches an
            // unknown barcode and picks the offered new product, and finally reopens the list and
            // cancels.
            var output = phone.Run(Visit(Shelf, new[] { "tap bPostInventory", "tap magnifier.png", "tap camera.png", "scan 8001234500047", "wait 1200",
                "tap Photo.png", "tap Close", "type eInput 9999999999999", "wait 1200", "tap lvPriceListProducts 0", "tap magnifier.png", "tap Cancel" }));
            // Before any search the list already shows recent products, at least three of them.
            Assert.Contains("#2 \"MVX-P100 - Mivolix P100 inkjet printer\"", After(output, "tap magnifier.png"));
            Assert.Contains("#0 \"MVX-I1BK - Mivolix I1 black ink cartridge - I1\"\n", After(output, "wait 1200"));
            var photo = After(output, "tap Photo.png");
            Assert.Contains("lProductName text=\"Mivolix I1 black ink cartridge\"", photo);
            // The photo source is the backend base URL followed by files/ and the product's image
            // name.
            Assert.Contains($"CachedImage image source=\"{backend.Url}files/p-mvx-i1bk.png\"", photo);
            Assert.Contains("#0 \"New product: 9999999999999\"", After(output, "wait 1200", 1));
            Assert.Contains("Entry eBarcode text=\"9999999999999\"", After(output, "tap lvPriceListProducts 0"));
            // Cancelling a reopened price list leaves the barcode entry empty.
            Assert.Contains("Entry eBarcode text=\"\"", Last(output));
        }
    }
}
