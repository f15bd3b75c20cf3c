// Stands in for the TelviNix sales backend: the Azure Mobile App custom login (.auth/login/custom) and the
// api/... calls of Manager/ConnectionManager.cs, answered from the in-memory Store in the shapes of the app's Model.
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelviNix.Server;

public static class ServerApp
{
    public static WebApplication Build(string[] args, string dataFile = null)
    {
        var b = WebApplication.CreateBuilder(args);
        if (b.Configuration["urls"] == null) b.WebHost.UseUrls("http://127.0.0.1:5080");
        // Uploads carry photos as base64 and sendError carries stack traces in the query.
        b.WebHost.ConfigureKestrel(k => { k.Limits.MaxRequestBodySize = null; k.Limits.MaxRequestLineSize = 64 * 1024; k.Limits.MaxRequestHeadersTotalSize = 128 * 1024; });
        b.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var s = new Store(dataFile ?? b.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
        b.Services.AddSingleton(s);
        var outbox = Path.GetFullPath(b.Configuration["outbox"] ?? "outbox");
        var app = b.Build();

        // Every api/ call but CheckVisit carries the key pair (the login carries none).
        app.Use(async (c, next) =>
        {
            var path = c.Request.Path.Value ?? "";
            if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) && !path.Equals("/api/synchronization/CheckVisit", StringComparison.OrdinalIgnoreCase)
                && (c.Request.Headers["KeyName"] != (string)s.Db["keyName"] || c.Request.Headers["KeySecret"] != (string)s.Db["keySecret"]))
            {
                c.Response.StatusCode = 401;
                return;
            }
            await next();
        });
        Map(app, s, outbox);
        return app;
    }

    static IResult Json(object o) => o as IResult ?? Results.Content(JsonConvert.SerializeObject(o is JToken t ? Store.Out(t) : o), "application/json");
    static string Q(HttpRequest r, string k) => r.Query[k].ToString();
    static long N(HttpRequest r, string k) => long.TryParse(Q(r, k), out var n) ? n : 0;
    static JArray A(IEnumerable<JObject> rows) => new(rows);

    static void Map(WebApplication app, Store s, string outbox)
    {
        void Get(string p, Func<HttpRequest, object> f) => app.MapGet(p, (HttpRequest r) => { lock (s) return Json(f(r)); });
        void Post(string p, Func<HttpRequest, JObject, object> f) => app.MapPost(p, async (HttpRequest r) =>
        {
            var body = Store.Parse(await new StreamReader(r.Body).ReadToEndAsync()) as JObject ?? new JObject();
            lock (s) return Json(f(r, body));
        });
        bool Record(string table, JObject row) { row["date"] = Store.Now; s.Add(table, row); return true; }
        JArray Delta(string table, HttpRequest r, string since = "lastUpdate", string lang = null) => A(s.Changed(table, Q(r, since)).Select(x => Store.Loc(x, lang == null ? null : Q(r, lang))));

        // Sign-in: email and password against the users; the user id is the key of every later call.
        foreach (var p in new[] { "/.auth/login/custom", "/login/custom" })
            Post(p, (r, b) =>
            {
                var u = s.Rows("users").FirstOrDefault(u => string.Equals((string)u["UserName"], (string)b["email"], StringComparison.OrdinalIgnoreCase) && (string)u["_password"] == (string)b["password"]);
                if (u == null) return Results.Content("{\"error\":\"Wrong email or password\"}", "application/json", null, 401);
                return new JObject { ["authenticationToken"] = Guid.NewGuid().ToString("N"), ["user"] = new JObject { ["userId"] = u["Id"] } };
            });
        Get("/api/account/getUserByUserIdAndSetVersionOs", r =>
        {
            if (s.User(Q(r, "userId")) is not JObject u) return Results.NotFound();
            u["_appVersion"] = Q(r, "appVersion");
            u["_os"] = Q(r, "os");
            return u;
        });
        Post("/api/account/setUser", (r, b) =>
        {
            if (s.User((string)b["Id"]) is not JObject u) return false;
            foreach (var k in new[] { "Email", "Name", "Surname", "Country", "MainCultureCode", "ProfileImage" }) u[k] = b[k];
            u["DateUpd"] = Store.Now;
            return true;
        });

        // Reference data: rows changed after lastUpdate, in the device's language.
        Get("/api/country/getEnabledCountries", r => Delta("countries", r));
        Get("/api/country/getEnabledCultures", r => Delta("cultures", r));
        Get("/api/brand/getBrands", r => Delta("brands", r));
        Get("/api/datafeed/getProductsNew", r => Delta("products", r, lang: "languageA2"));
        Get("/api/datafeed/getProductsCompetitors", r => Delta("competitorProducts", r));
        Get("/api/inventoryMktgMaterial/getCategories", r => A(Delta("mktgCategories", r, "lastInsert", "language").OfType<JObject>().OrderBy(c => (long)c["Id"])));
        Get("/api/inventorySpaces/getInventorySpacesTypes", r => Delta("spaceTypes", r, lang: "language"));
        Get("/api/promotions/getPromotionType", r => Delta("promotionTypes", r, lang: "language"));
        Get("/api/orders/getFulfillmentTypesLocalization", r => A(s.Rows("fulfillmentTypes").Select(x => Store.Loc(x, Q(r, "ISOLanguageCode")))));

        // Visits of the user, each with its shop and the date of the shop's last uploaded visit.
        JObject VisitOut(JObject v)
        {
            var o = (JObject)v.DeepClone();
            o["pos"] = s.Pos((long)v["idPos"])?.DeepClone();
            if (s.LastSynced((long)v["idPos"]) is JObject last) o["lastVisitDate"] = last["dateCheckOut"];
            return o;
        }
        JArray Visits(HttpRequest r, int type, string state) => A(s.Rows("visits").Where(v => (string)v["userAccepted"] == Q(r, "userId") && (long?)v["type"] == type
            && Store.Date(v["dateDeleted"]) == null && (state == null || (long?)v["state"] == s.State(state))).Select(VisitOut));
        Get("/api/visit/getPlannedVisits", r => Visits(r, 1, "planned"));
        Get("/api/visit/getConfirmedVisits", r => Visits(r, 1, "confirmed"));
        Get("/api/visit/getAutoschedulableVisitsWithLastVisit", r => Visits(r, 2, null));
        Post("/api/visit/scheduleVisit", (r, b) =>
        {
            var tpl = s.Visit((long?)b["id"] ?? 0);
            if ((long?)tpl?["type"] != 2) return Results.NotFound();
            Store.NormDates(b);
            var v = (JObject)b.DeepClone();
            foreach (var k in new[] { "pos", "InventorySpaces", "inventorySpaces", "lastVisitDate" }) v.Remove(k);
            v["id"] = s.NextId("visits", "id");
            v["type"] = 1;
            v["state"] = s.State("confirmed");
            v["userReq"] = tpl["userReq"];
            v["userAccepted"] = tpl["userAccepted"];
            if (Store.Date(v["dateAccepted"]) == null) v["dateAccepted"] = Store.Now;
            v["dateSynchroUpload"] = null;
            v["dateIns"] = v["dateUpd"] = Store.Now;
            return s.Add("visits", v)["id"];
        });
        Post("/api/visit/updateVisitDateConfirmedForExec", (r, b) =>
        {
            var v = s.Visit((long?)b["id"] ?? 0);
            if (v == null || v["_synced"] != null || (long?)v["state"] == s.State("finished") || Store.Date(v["dateDeleted"]) != null) return false;
            Store.NormDates(b);
            v["dateConfirmedForExec"] = b["dateConfirmedForExec"];
            v["dateAccepted"] = Store.Date(b["dateAccepted"]) == null ? Store.Now : b["dateAccepted"];
            v["state"] = s.State("confirmed");
            v["dateUpd"] = Store.Now;
            return true;
        });
        // The e-mail of a visit report goes to an outbox; only an uploaded visit has a report.
        Post("/api/visit/reportVisit", (r, b) =>
        {
            var v = s.Visit((long?)b["idVisit"] ?? 0);
            if (v?["_synced"] == null) return Results.NotFound();
            Report.Send(s, v, b, outbox);
            return true;
        });
        Get("/api/visit/getUtcNow", r => Store.Now);

        // What the app downloads for the shops of its visits.
        Get("/api/inventorySpaces/getEnabledInventorySpaces", r => A(s.Rows("spaces", "idPos", N(r, "idPos")).Where(x => (bool?)x["isEnabled"] == true).Select(x => new JObject(x) { ["localId"] = 0 })));
        Get("/api/planograms/getPlanograms", r =>
        {
            var pos = s.Pos(N(r, "idPos"));
            if (pos == null) return new JArray();
            return A(s.Rows("planograms").Where(p => JToken.DeepEquals(p["IdChain"], pos["IdChain"]) && (bool?)p["IsEnabled"] == true).Select(p =>
            {
                var o = new JObject(p);
                var bind = s.Rows("planogramBindings").FirstOrDefault(x => JToken.DeepEquals(x["IdPlano"], p["Id"]) && JToken.DeepEquals(x["IdPos"], pos["Id"]));
                if (bind != null) o["BindedToPos"] = bind["BindedToPos"];
                return o;
            }));
        });
        Get("/api/survey/getSurveysNew", r => Surveys(s, Q(r, "userId"), N(r, "posId")));
        Get("/api/pos/getContacts", r => A(s.Rows("contacts", "idPos", N(r, "idPos")).Select(x => new JObject(x) { ["localId"] = 0, ["toBeInserted"] = false, ["toBeUpdated"] = false })));
        Get("/api/inventorySpaces/getInventoryProductsLastVisit", r => Sync.LastInventory(s, N(r, "idPos"), N(r, "idVisit")));
        Get("/api/externalPromotion/getExternalPromotionsMobile", r =>
        {
            var day = Store.Stamp(Q(r, "date")) ?? DateTime.UtcNow.Date;
            // The chains (and their country) of the shops the user visits.
            var chains = s.Rows("visits").Where(v => (string)v["userAccepted"] == Q(r, "userId")).Select(v => s.Pos((long)v["idPos"])).Where(p => p != null)
                .Select(p => $"{p["IdChain"]}/{p["Country"]}").ToHashSet();
            return A(s.Rows("externalPromotions").Where(p => chains.Contains($"{p["IdChain"]}/{p["Country"]}")
                && Store.Date(p["DateFrom"])?.Date <= day && day <= Store.Date(p["DateTo"])?.Date && (Q(r, "onlyEnabled") != "1" || (bool?)p["IsEnabled"] == true)).Select(p =>
            {
                var o = new JObject(p) { ["Chain"] = s.Row("chains", "Id", p["IdChain"])?["Name"] };
                if (o["PromotionProducts"] is not JArray) o["PromotionProducts"] = new JArray();
                foreach (var pp in o["PromotionProducts"].OfType<JObject>()) if (pp["ExternalOrders"] is not JArray) pp["ExternalOrders"] = new JArray();
                o["PromotionProductsMemo"] = string.Join("<br />", o["PromotionProducts"].Select(pp => $"{pp["SkuProduct"]} - {pp["ProductName"]}"));
                return o;
            }));
        });

        // Files: planogram PDFs as base64, product pictures as a URL the server serves.
        Get("/api/file/getFileBlobStorage", r => s.File(Q(r, "uri")) is string f ? Convert.ToBase64String(File.ReadAllBytes(f)) : "");
        Get("/api/datafeed/getPricelistPhotos", r =>
        {
            string sku = Q(r, "sku"), code = Q(r, "barcode");
            var p = s.Rows("products").FirstOrDefault(p => (string)p["Sku"] == sku || (string)p["Ean"] == sku || (string)p["Ean"] == code);
            return p?["_photo"] == null || s.File((string)p["_photo"]) == null ? "" : $"{r.Scheme}://{r.Host}/files/{Uri.EscapeDataString((string)p["_photo"])}";
        });
        var types = new FileExtensionContentTypeProvider();
        app.MapGet("/files/{*name}", (string name) => s.File(name) is string f ? Results.File(f, types.TryGetContentType(f, out var t) ? t : "application/octet-stream") : Results.NotFound());

        // History and analytics of the shop's last uploaded visit; stock and sell-out from the data file.
        IEnumerable<JObject> OfShop(string table, HttpRequest r)
        {
            var visits = s.Rows("visits", "idPos", N(r, "posId")).Select(v => (long)v["id"]).ToHashSet();
            return s.Rows(table).Where(x => visits.Contains((long)x["visitId"]));
        }
        Get("/api/inventory/getVisitNotes", r => A(OfShop("visitNotes", r)));
        Get("/api/inventory/getVisitRating", r => A(OfShop("visitRatings", r)));
        JArray Feed(string table, HttpRequest r) => A(s.Rows(table).Where(x => (string)x["posNumber"] == (string)s.Pos(N(r, "posId"))?["PosNumber"]).Select(x =>
        {
            var o = new JObject(x);
            if (o["weekRef"] == null && Store.Date(o["dateRef"]) is DateTime d) { o["weekRef"] = System.Globalization.ISOWeek.GetWeekOfYear(d); o["yearRef"] = System.Globalization.ISOWeek.GetYear(d); }
            return o;
        }));
        Get("/api/report/getStock", r => Feed("stock", r));
        Get("/api/report/getSellOut", r => Feed("sellOut", r));
        Get("/api/report/getShare", r => Sync.Share(s, Q(r, "userId"), N(r, "posId")));
        Get("/api/inventory/getLastVisitOOS", r => Sync.Oos(s, N(r, "posId")));
        Get("/api/inventory/getLastVisitPromotions", r => Sync.Promotions(s, N(r, "posId")));
        Get("/api/report/getLastInventoryPhotos", r => Sync.Photos(s, N(r, "posId")));
        Get("/api/inventory/getLastVisitPlanogramCompliances", r => Sync.Compliances(s, N(r, "posId")));

        // Synchronization.
        Get("/api/synchronization/CheckVisit", r => s.Visit(N(r, "idVisit"))?["_synced"] != null);
        Post("/api/synchronization/synchronize", (r, b) => Sync.Run(s, b));
        Post("/api/synchronization/reportError", (r, b) =>
        {
            b["fileName"] = ((string)b["fileName"] ?? "").Replace(':', '-').Replace(' ', '_');
            return Record("syncReports", b);
        });

        // Push token, check-in/out events, error log, test string.
        Get("/api/push/registerForPushNotifications", r =>
        {
            if (s.User(Q(r, "userId")) is not JObject u) return Results.NotFound();
            u["PushNotificationsToken"] = Q(r, "registrationToken");
            u["DateUpd"] = Store.Now;
            return true;
        });
        Get("/api/push/lookForPushNotifications", r => Record("events", new JObject { ["userId"] = Q(r, "userId"), ["type"] = N(r, "type"), ["posId"] = N(r, "posId") }));
        Get("/api/error/sendError", r => Record("errors", new JObject { ["userId"] = Q(r, "userId"), ["error"] = Q(r, "error") }));
        Get("/api/test/stringTest", r => $"{s.Db["serverName"]} {Store.Now}");
    }

    // Surveys scheduled for the shop's chain (or for every chain) today, nested as the app reads them.
    static JArray Surveys(Store s, string userId, long posId)
    {
        var pos = s.Pos(posId);
        var result = new JArray();
        if (pos == null) return result;
        var now = DateTime.UtcNow;
        var answered = s.Rows("answers").Where(a => (string)a["UserId"] == userId).Select(a => (long)a["QuestionId"]).ToHashSet();
        // State 3 = SurveyHeader.surveyState.Scheduled.
        foreach (var h in s.Rows("surveyHeaders").Where(h => (int)h["State"] == 3 && (string)h["Country"] == (string)pos["Country"]))
        {
            var schedules = s.Rows("surveySchedules", "SurveyHeaderId", (long)h["Id"]).Where(x => (bool?)x["IsEnabled"] == true
                && Store.Date(x["DateFrom"]) <= now && now <= Store.Date(x["DateTo"]) && (x["ChainId"]?.Type is null or JTokenType.Null || JToken.DeepEquals(x["ChainId"], pos["IdChain"]))).ToList();
            if (schedules.Count == 0) continue;
            var sections = s.Rows("surveySections", "SurveyHeaderId", (long)h["Id"]).OrderBy(x => (int)x["Order"]).Select(sec => new JObject
            {
                ["Section"] = sec,
                ["Questions"] = A(s.Rows("surveyQuestions", "SurveySectionId", (long)sec["Id"]).OrderBy(q => (int)q["Order"]).Select(q =>
                {
                    var group = s.Row("surveyOptionGroups", "Id", q["OptionGroupId"] ?? JValue.CreateNull());
                    var choices = group == null ? null : s.Rows("surveyOptionChoices", "OptionGroupId", (long)group["Id"]).OrderBy(c => (int)c["Order"]).ToList();
                    return new JObject
                    {
                        ["Question"] = q, ["InputType"] = s.Row("surveyInputTypes", "Id", q["InputTypeId"]), ["Answer"] = null,
                        ["OptionGroups"] = new JObject { ["OptionGroup"] = group, ["OptionChoices"] = choices == null ? null : A(choices) },
                        ["QuestionOptions"] = A(s.Rows("surveyQuestionOptions", "QuestionId", (long)q["Id"])
                            .OrderBy(o => choices?.FindIndex(c => JToken.DeepEquals(c["Id"], o["OptionChoiceId"])) ?? 0))
                    };
                }))
            }).ToList();
            // A schedule for every chain counts as compiled once the user has answered the survey.
            bool done = sections.SelectMany(x => x["Questions"]).Any(q => answered.Contains((long)q["Question"]["Id"]));
            result.Add(new JObject
            {
                ["header"] = h, ["Sections"] = A(sections),
                ["Schedule"] = A(schedules.Select(x => new JObject(x) { ["Compiled"] = x["ChainId"]?.Type is null or JTokenType.Null ? done : (bool?)x["Compiled"] ?? false }))
            });
        }
        return result;
    }
}
