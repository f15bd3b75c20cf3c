/*
 * Drives a scripted phone against a test backend through the work done inside a visit: promotion
 * feedback, surveys, product orders and planogram compliance. Each test then checks both the
 * screen text the phone printed and the rows left in its local database. Every test builds a fresh
 * Backend and a Phone on it and runs one list of step strings. Results are read by finding a step
 * in the output and looking at what follows it. Tests that change backend.Db do so before the
 * Phone is built and the steps run, and the last test follows the stored rows through a
 * synchronize to the server tables.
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
    // Jobs 22-25 in visit 1002 at shop 2 (ElectroMarket Milano Navigli, chain 10): promotion 31 with SKUs MVX-I1BK and
    // MVX-I1CL, surveys 1 (chain 10) and 2 (any chain), planograms 101 (bound to the shop) and 102.
    public class EvaluationTests
    {
        /// <summary>
        /// Every visit test starts from the same point: the LogIn and CheckIn(1) steps come first,
        /// then the given steps, all joined into one array for Phone.Run.
        /// </summary>
        static string[] Visit(params string[] then) => LogIn().Concat(CheckIn(1)).Concat(then).ToArray();

        /// <summary>
        /// Opens promotion feedback from the first inventory space: the brand entry, space row 0,
        /// add space, the promotions button, then feedback; evaluation tests append their own steps
        /// after these.
        /// </summary>
        static readonly string[] Promo = { "tap Mivolix", "tap lvInventorySpaces 0", "tap bAddSpace", "tap btnPromo", "tap Give feedback" };

        [Fact]
        public void AGreenEvaluationStoresThePromotionsProductsAtTheirPlaces()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // The first confirm is refused because the price is typed with a comma (15,90). The
            // retyped 14.9 passes, but both products now sit on row 1, column 2, so the second
            // confirm reports a clash. Moving the second product to column 3 lets the third
            // confirm store.
            var output = phone.Run(Visit(Promo.Concat(new[] { "tap imgGreenTick", "tap btnEvaluate", "type eNotes Endcap with signs",
                "type Entry#1 15,90", "type Entry#2 6", "type Entry#3 1", "type Entry#4 2", "type Entry#7 4", "type Entry#8 1", "type Entry#9 2",
                "tap btnConfirm", "answer OK", "type Entry#1 14.9", "tap btnConfirm", "answer OK", "type Entry#9 3", "tap btnConfirm", "back" }).ToArray()));
            Assert.Contains("message=\"Fill in the fields correctly.\"", After(output, "tap btnConfirm"));
            Assert.Contains("message=\"Another product is already in this position.\"", After(output, "tap btnConfirm", 1));
            // Once the evaluation is saved and the phone goes back, the promotions counter reads
            // 0.
            Assert.Contains("Button btnPromotionsCount text=\"0\"", Last(output));
            using var db = phone.Db();
            var evaluation = db.Table<ExternalPromotionEvaluation>().Single();
            // A green tick is stored as evaluation level 1, with shop 2, chain 10 and the country
            // of the visit, and it stays unsynchronized until an upload.
            Assert.Equal((31, 1L, 2L, 10L, "IT", "Endcap with signs", false), (evaluation.IdExternalPromotion, evaluation.EvaluationLevel, evaluation.IdPos,
                evaluation.IdChain, evaluation.Country, evaluation.Notes, evaluation.Synchronized));
            var products = db.Table<InventoryProduct>().OrderBy(p => p.sku).ToList();
            // Sorting by SKU fixes the order. The entries map to these values: Entry#1 to #4 give
            // the first product 14.9, 6, row 1, column 2, and Entry#7 to #9 give the second 4, row
            // 1, column 3. The second price, 19.9, is never typed, so it comes from data the phone
            // already holds.
            Assert.Equal(new[] { ("MVX-I1BK", "8001234500047", 14.9m, 6L, 1L, 2L), ("MVX-I1CL", "8001234500054", 19.9m, 4L, 1L, 3L) },
                products.Select(p => (p.sku, p.barcode, p.price, p.qty, p.row, p.column)));
            // Both rows are saved as inventory type 2, tied to promotion 31, with a
            // three-character currency.
            Assert.All(products, p => Assert.Equal((2, 31L, 3), (p.inventoryType, p.idExternalPromotion, p.currency.Length)));
        }

        [Fact]
        public void ARedEvaluationNeedsANoteAndAPromotionIsEvaluatedOncePerVisit()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // The first note is only spaces, so it counts as empty and the confirm is refused.
            // After a real note the confirm saves and returns, and the final Give feedback tries
            // the same promotion again.
            var output = phone.Run(Visit(Promo.Concat(new[] { "tap imgRedTick", "tap btnEvaluate", "type eNotesPromoNotPresent  ",
                "tap btnConfirmPromoNotPresent", "answer OK", "type eNotesPromoNotPresent Not on the shelf", "tap btnConfirmPromoNotPresent", "tap Give feedback" }).ToArray()));
            Assert.Contains("message=\"Fill in the fields correctly.\"", After(output, "tap btnConfirmPromoNotPresent"));
            Assert.Contains("message=\"This promotion has already been evaluated.\"", Last(output));
            using var db = phone.Db();
            var evaluation = db.Table<ExternalPromotionEvaluation>().Single();
            // A red tick is stored as level 3 together with its note.
            Assert.Equal((31, 3L, "Not on the shelf"), (evaluation.IdExternalPromotion, evaluation.EvaluationLevel, evaluation.Notes));
            // A red evaluation records no products at all.
            Assert.Empty(db.Table<InventoryProduct>());
        }

        [Fact]
        public void TheInfoOfAProductMissingFromThePriceListIsEmpty()
        {
            using var backend = new Backend();
            // Reaches into the seeded JSON for the product list of the first promotion.
            var promoted = (JArray)backend.Db["externalPromotions"][0]["PromotionProducts"];
            // Copies the second promoted product with a new id and a SKU absent from the price
            // list, so the promotion gains a third product with no price-list data.
            var product = (JObject)promoted[1].DeepClone();
            (product["Id"], product["SkuProduct"]) = (313, "MVX-I9");
            promoted.Add(product);
            using var phone = new Phone(backend);
            // Info button #1 shows the first product and #3 the added one, as the expected titles
            // show; the OK closes the first alert before the second opens.
            var output = phone.Run(Visit(Promo.Concat(new[] { "tap imgGreenTick", "tap btnEvaluate", "tap iconInfo.png#1", "answer Ok", "tap iconInfo.png#3" }).ToArray()));
            Assert.Contains("ALERT title=\"MVX-I1BK\" message=\"Barcode: 8001234500047 - Mivolix I1 black ink cartridge\"", After(output, "tap iconInfo.png#1"));
            // With no price-list entry the alert still has the SKU as its title and an empty
            // message.
            Assert.Contains("ALERT title=\"MVX-I9\" message=\"\"", Last(output));
        }

        [Fact]
        public void ASurveyWithAFollowUpIsStoredTickedAndClosed()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Survey 0: No on the first question opens a follow-up, which gets a typed answer,
            // then Window, Counter and Endcap are ticked and the confirm is refused. Unticking
            // Endcap and picking Yes in the dropdown lets the next confirm, answered Yes, save.
            // Tapping row 0 again then tries to reopen the saved survey.
            var output = phone.Run(Visit("tap Questionnaires", "tap lvSurveys 0", "check No", "type Answer#0 Removed by the store",
                "check Window", "check Counter", "check Endcap", "tap Confirm", "answer OK", "check Endcap", "pick SfComboBox Yes",
                "tap Confirm", "answer Yes", "tap lvSurveys 0", "back"));
            // The asterisk marks the follow-up as required, and it appears as soon as No is
            // checked.
            Assert.Contains("Label text=\"* Why is the display missing?\"\n  Entry placeholder=\"Answer\"", After(output, "check No"));
            Assert.Contains("message=\"Some answers are missing or not valid. Check the questions marked in red.\"", After(output, "tap Confirm"));
            // The second tap on row 0 leaves the phone on the survey list, so a saved survey
            // cannot be opened again.
            Assert.StartsWith("SCREEN SurveyChooseSurveyScreen", After(output, "tap lvSurveys 0", 1));
            Assert.Contains("Button bQuestionnairesCount text=\"1\"", Last(output));
            using var db = phone.Db();
            // Rows in answer-id order. A single choice stores its option id with empty text (111
            // gives 1112, 121 gives 1211). Free text stores option 0 with the text (112). Each
            // ticked box of a multi-choice question is its own row (113 gives 1131 and 1132;
            // Endcap was unticked). Question 122 gets option 0 and null text.
            Assert.Equal(new[] { (111L, 1112L, ""), (112L, 0L, "Removed by the store"), (113L, 1131L, ""), (113L, 1132L, ""), (121L, 1211L, ""), (122L, 0L, null) },
                db.Table<SurveyAnswer>().OrderBy(a => a.Id).ToList().Select(a => (a.QuestionId, a.QuestionOptionId, a.AnswerText)));
        }

        [Fact]
        public void AnOptionalDropdownLeftEmptyStoresNoAnswer()
        {
            using var backend = new Backend();
            // Makes dropdown question 121 optional before the phone is built.
            backend.Db["surveyQuestions"].Single(q => (int)q["Id"] == 121)["AnswerRequired"] = false;
            using var phone = new Phone(backend);
            // Answers Yes, ticks Window and never picks the dropdown; with 121 optional the
            // confirm goes through.
            var output = phone.Run(Visit("tap Questionnaires", "tap lvSurveys 0", "check Yes", "check Window", "tap Confirm", "answer Yes"));
            Assert.StartsWith("> answer Yes\nSCREEN SurveyChooseSurveyScreen", Last(output));
            using var db = phone.Db();
            // No row exists for 121, where the required run stored 121 with 1211; Yes on question
            // 111 is option 1111.
            Assert.Equal(new[] { (111L, 1111L), (113L, 1131L), (122L, 0L) }, db.Table<SurveyAnswer>().OrderBy(a => a.Id).ToList().Select(a => (a.QuestionId, a.QuestionOptionId)));
        }

        [Fact]
        public void MissingRequiredAnswersAreRefusedAndAHiddenFollowUpIsCleared()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Survey 1 confirmed blank is refused. Back on the list, survey 0 gets No and a typed
            // follow-up answer. Yes then hides the follow-up, No shows it again, and the confirm
            // is refused.
            var output = phone.Run(Visit("tap Questionnaires", "tap lvSurveys 1", "tap Confirm", "answer OK", "back",
                "tap lvSurveys 0", "check No", "type Answer#0 Removed", "check Yes", "check No", "tap Confirm", "answer OK"));
            Assert.Contains("message=\"Some answers are missing or not valid. Check the questions marked in red.\"", After(output, "tap Confirm"));
            Assert.DoesNotContain("Why is the display missing?", After(output, "check Yes"));
            // The follow-up comes back with an empty entry, because its earlier answer was cleared
            // when it was hidden.
            Assert.Contains("Entry text=\"\" placeholder=\"Answer\"", After(output, "check No", 1));
            Assert.Contains("message=\"Some answers are missing or not valid.", After(output, "tap Confirm", 1));
            using var db = phone.Db();
            // Neither refused confirm stores any answer.
            Assert.Empty(db.Table<SurveyAnswer>());
        }

        [Fact]
        public void AnOrderLineIsStoredShownWithItsCurrencyAndDeletedBySwipe()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // First line: a quantity typed before any product is chosen, a search for P100, a wait
            // for results, then row 0. Then quantity 3x and then 3, price 129,90 and then 129.90,
            // a fulfillment, a note and insert. Second line: a search for cartridge, row 1,
            // quantity 10, a cleared price, Total cost, Direct delivery, an empty note and insert.
            // Last, the first line is swiped away and the delete is confirmed.
            var output = phone.Run(Visit("tap Orders", "type eQty 3", "tap lSku", "type eInput P100", "wait 1500", "tap lvPriceListProducts 0", "type eQty 3x",
                "type eQty 3", "type ePrice 129,90", "type ePrice 129.90", "pick pFulfillmentType Through distributor", "type eNote first order", "tap bInsertProductOrder",
                "tap lSku", "type eInput cartridge", "wait 1500", "tap lvPriceListProducts 1", "type eQty 10", "type ePrice ", "pick pPriceTypes Total cost",
                "pick pFulfillmentType Direct delivery", "type eNote ", "tap bInsertProductOrder", "swipe lvOrder 0", "tap deleteIcon.png", "answer Yes"));
            // The currency text is read from Currency() instead of being written here, so the row
            // checks hold whatever it returns.
            var currency = Currency();
            // Insert stays disabled while no product is chosen, while the quantity is not a plain
            // number, and while the price uses a comma.
            foreach (var typed in new[] { "type eQty 3", "type eQty 3x", "type ePrice 129,90" })
                Assert.Contains("Button bInsertProductOrder text=\"Insert\" disabled", After(output, typed));
            // A row reads SKU | quantity | fulfillment | price and currency | price type | note,
            // and the typed 129.90 shows as 129.9.
            Assert.Contains($"#0 \"MVX-P100 | 3 | Through distributor | 129.9 {currency} | Cost per unit | first order\"", After(output, "tap bInsertProductOrder"));
            Assert.Contains("message=\"Do you want to delete this row?\" buttons=\"Yes|No\"", After(output, "tap deleteIcon.png"));
            // After the swipe delete only the second line remains, now at #0. Its cleared price
            // shows as 0 and its empty note adds no final field.
            Assert.Contains($"SfListView lvOrder\n    #0 \"MVX-I1CL | 10 | Direct delivery | 0 {currency} | Total cost\"\n  Menu", Last(output));
            using var db = phone.Db();
            var order = db.Table<Order>().Single();
            // The kept line has quantity 10, price 0, Total cost as price type 2, Direct delivery
            // as fulfillment 1, and its note stored as an empty string rather than null.
            Assert.Equal((1002L, "MVX-I1CL", 10, 0m, 2, 1L, ""), (order.IdVisit, order.Sku, order.Qty, order.Price, order.PriceType, order.FulFillmentId, order.Note));
        }

        [Fact]
        public void PlanogramsAreDownloadedShownAndTheirComplianceStored()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // The first confirm, with no levels given, is refused. A green tick, note and checkbox
            // #1 on the first planogram still leave the second without a level, so the next
            // confirm is refused too. A red tick with a note on the second lets the last confirm
            // return home.
            var output = phone.Run(Visit("tap iconPlanogram.png", "tap Confirm", "answer OK",
                "tap planogramGreenTick.png", "type Note Complete", "check SfCheckBox#1", "tap Confirm", "answer OK",
                "tap planogramRedTick.png#1", "type Note#1 Island removed", "tap Confirm"));
            Assert.Contains("message=\"Give a compliance level for every planogram.\"", After(output, "tap Confirm"));
            Assert.Contains("message=\"Give a compliance level for every planogram.\"", After(output, "tap Confirm", 1));
            Assert.Contains("SCREEN VisitHomeScreen", Last(output));
            // Exactly one copy of each planogram PDF must exist anywhere under the phone's data
            // folder, and it must match its fixture byte for byte.
            foreach (var id in new[] { 101, 102 })
                Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "files", $"pl-{id}.pdf")),
                    File.ReadAllBytes(Directory.GetFiles(phone.Data, $"planogram_{id}.pdf", SearchOption.AllDirectories).Single()));
            using var db = phone.Db();
            // Green is stored as level 1 and red as level 3, and both rows carry chain 10 and shop
            // 2.
            Assert.Equal(new[] { (101, 10, 2, true, 1, "Complete"), (102, 10, 2, true, 3, "Island removed") },
                db.Table<PlanogramUpdate>().OrderBy(u => u.IdPlano).ToList().Select(u => (u.IdPlano, u.IdChain, u.IdPos, u.BindedToPos, u.ComplianceLevel, u.ComplianceNotes)));
        }

        [Fact]
        public void TheNextSynchronizeUploadsTheEvaluationAnswersOrderAndPlanogramsToTheServer()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Saves a red evaluation, a free-text answer in survey 1, an order of 2 at 79 and a
            // yellow planogram level. It then checks out with notes, a rating and a photo, and
            // synchronizes the one finished visit.
            phone.Run(Visit(Promo.Concat(new[] { "tap imgRedTick", "tap btnEvaluate", "type eNotesPromoNotPresent Not on the shelf",
                "tap btnConfirmPromoNotPresent", "back", "back", "back", "tap Questionnaires", "tap lvSurveys 1", "type Answer Photo paper",
                "tap Confirm", "answer Yes", "back", "tap Orders", "tap lSku", "type eInput P200", "wait 1500", "tap lvPriceListProducts 0",
                "type eQty 2", "type ePrice 79", "tap bInsertProductOrder", "back", "tap iconPlanogram.png", "tap planogramYellowTick.png",
                "type Note Top shelf half empty", "tap Confirm", "tap Check-out", "type eNotes Done", "pick rVisitRate 4", "camera " + PhotoFile,
                "tap bConfirm", "tap Visits to synchronize: 1", "answer Yes" }).ToArray()));
            // Finds the single server row in a table whose key matches and that belongs to visit
            // 1002. Keys are compared as strings, so numeric and text keys both work. The visit id
            // is read from IdVisit, or else VisitId. Single fails if the upload sent the row twice
            // or not at all.
            JObject Held(string table, string key, object value) => backend.Db[table].OfType<JObject>().Single(r => r[key]?.ToString() == value.ToString() && (long?)(r["IdVisit"] ?? r["VisitId"]) == 1002);
            Assert.Equal((3, "Not on the shelf"), ((int)Held("evaluations", "IdExternalPromotion", 31)["EvaluationLevel"], (string)Held("evaluations", "IdExternalPromotion", 31)["Notes"]));
            Assert.Equal("Photo paper", (string)Held("answers", "QuestionId", 211)["AnswerText"]);
            // The order reaches the server with quantity 2 and price 79.
            Assert.Equal((2, 79m), ((int)Held("orders", "Sku", "MVX-P200")["Qty"], (decimal)Held("orders", "Sku", "MVX-P200")["Price"]));
            // A yellow tick is uploaded as compliance level 2.
            Assert.Equal((2, "Top shelf half empty"), ((int)Held("planogramCompliances", "IdPlano", 101)["ComplianceLevel"], (string)Held("planogramCompliances", "IdPlano", 101)["ComplianceNotes"]));
        }
    }
}
