// Stands in for the sales backend's synchronization (api/synchronization/synchronize) and for the history and
// analytics it computes from the visits uploaded that way.
using Newtonsoft.Json.Linq;

namespace TelviNix.Server;

public static class Sync
{
    static readonly string[] SpaceLocal = { "InventoryProducts", "InventoryPromotions", "InventoryMktgMaterials", "visit", "visits", "dateSynchro", "localDateIns", "localDateUpd" };

    static JObject Reply(bool ok, string error, JArray ids = null, JArray ins = null, JArray upd = null) => new()
    {
        ["result"] = ok, ["newInventorySpaceIds"] = ids ?? new JArray(), ["dateIns"] = ins ?? new JArray(), ["dateUpd"] = upd ?? new JArray(), ["errorSync"] = error
    };

    static JObject Strip(JObject r, params string[] keys) { foreach (var k in keys) r.Remove(k); return r; }

    static long M(Dictionary<long, long> map, JToken id) => map.TryGetValue((long?)id ?? 0, out var n) ? n : 0;

    // One visit per call. New rows and changes are gathered first and applied together at the end, so a
    // failing upload leaves nothing behind; a visit already stored gets its first answer again.
    public static JObject Run(Store s, JObject so)
    {
        try
        {
            Store.NormDates(so);
            var pv = (JObject)so["visits"]?.FirstOrDefault();
            if (pv == null) return Reply(false, "No visit in the upload");
            long vid = (long)pv["id"];
            var v = s.Visit(vid);
            if (v?["_reply"] is JObject done) return done;
            string now = Store.Now;
            var adds = new List<(string, JObject)>();
            var apply = new List<Action>();
            JArray L(string k) => so[k] as JArray ?? new JArray();

            // Spaces, in the order sent: dateIns null (or an unknown Id) = new, with a server id; else an update.
            JArray ids = new(), ins = new(), upd = new();
            var temp = new Dictionary<long, long>();
            var local = new Dictionary<long, long>();
            var fresh = new List<JObject>();
            long next = s.NextId("spaces", "Id");
            foreach (JObject sp in L("inventorySpaces"))
            {
                long id = (long)sp["Id"];
                var old = sp["dateIns"]?.Type is JTokenType.String ? s.Row("spaces", "Id", id) : null;
                if (sp["dateIns"]?.Type is not JTokenType.String) ins.Add(now);
                if (sp["dateUpd"]?.Type is not JTokenType.String) upd.Add(now);
                var row = Strip((JObject)sp.DeepClone(), SpaceLocal);
                if (old == null)
                {
                    temp[id] = next;
                    row["Id"] = next++;
                    row["localId"] = 0;
                    row["dateIns"] = row["dateUpd"] = now;
                    row["_visit"] = vid;
                    adds.Add(("spaces", row));
                    fresh.Add(row);
                }
                else
                    apply.Add(() =>
                    {
                        foreach (var p in Strip(row, "Id", "localId", "parentId", "dateIns").Properties()) old[p.Name] = p.Value;
                        old["dateUpd"] = now;
                    });
                ids.Add((long)(old?["Id"] ?? row["Id"]));
                local[(long)sp["localId"]] = (long)ids.Last;
            }
            foreach (var r in fresh)
                if (temp.TryGetValue((long)r["parentId"], out var p)) r["parentId"] = p;
            long Space(JToken id) => temp.TryGetValue((long)id, out var n) ? n : (long)id;

            Dictionary<long, long> Take(string key, string table, string idKey, Action<JObject> fix)
            {
                var map = new Dictionary<long, long>();
                long n = s.NextId(table, idKey);
                foreach (JObject r0 in L(key))
                {
                    var r = (JObject)r0.DeepClone();
                    map[(long)r[idKey]] = n;
                    r[idKey] = n++;
                    r["_visit"] = vid;
                    fix?.Invoke(r);
                    adds.Add((table, r));
                }
                return map;
            }

            var joins = Take("inventorySpacesVisits", "spaceVisits", "id", r => { r["idVisit"] = vid; r["idInvSpace"] = Space(r["idInvSpace"]); });
            Take("inventoryProducts", "inventoryProducts", "id", r => r["idInvSpaceVisit"] = M(joins, r["idInvSpaceVisit"]));
            var mats = Take("inventoryMktgMaterials", "mktgMaterials", "id", r => r["idInvSpaceVisit"] = M(joins, r["idInvSpaceVisit"]));
            Take("inventoryMktgMaterialsCategories", "mktgMaterialCategories", "Id", r => r["IdInvMktgMaterial"] = M(mats, r["IdInvMktgMaterial"]));
            var promos = Take("inventoryPromotions", "inventoryPromotions", "id", r => r["idVisit"] = vid);
            var photoRows = new List<JObject>();
            var photos = Take("photos", "photos", "id", r =>
            {
                r["idSpace"] = M(local, r["idSpace"]);
                r["idSpaceVisit"] = M(joins, r["idSpaceVisit"]);
                r["idPromotion"] = M(promos, r["idPromotion"]);
                r["idMktgMaterial"] = M(mats, r["idMktgMaterial"]);
                photoRows.Add(r);
            });
            foreach (var r in photoRows) r["idParent"] = M(photos, r["idParent"]);
            Take("orders", "orders", "Id", r => r["IdVisit"] = vid);
            Take("answers", "answers", "Id", r => r["VisitId"] = vid);
            void Dated(JObject r) { r["visitId"] = vid; if (Store.Date(r["dateIns"]) is not DateTime d || d.Year == 1) r["dateIns"] = now; }
            Take("visitsNotes", "visitNotes", "id", Dated);
            Take("visitsRatings", "visitRatings", "id", Dated);
            Take("externalPromotionEvaluations", "evaluations", "Id", r => { r["IdVisit"] = vid; r["IdInvSpaceVisit"] = M(joins, r["IdInvSpaceVisit"]); });
            Take("inventorySpacesUpdate", "spaceUpdates", "Id", r =>
            {
                r["IdVisit"] = vid;
                if (s.Row("spaces", "Id", r["IdInventorySpace"]) is JObject sp) apply.Add(() => { sp["isEnabled"] = r["isEnabled"]; sp["dateUpd"] = now; });
            });

            long nextContact = s.NextId("contacts", "Id");
            foreach (JObject c0 in L("contacts"))
            {
                var c = Strip((JObject)c0.DeepClone(), "toBeInserted", "toBeUpdated");
                c["localId"] = 0;
                c["dateUpd"] = now;
                var same = (bool?)c0["toBeInserted"] != true && (long)c["Id"] != 0 ? s.Row("contacts", "Id", c["Id"]) : null;
                same ??= s.Rows("contacts").FirstOrDefault(o => new[] { "idPos", "name", "surname", "area", "role" }.All(k => JToken.DeepEquals(o[k], c[k])));
                if (same != null) apply.Add(() => { foreach (var p in Strip(c, "Id", "dateIns").Properties()) same[p.Name] = p.Value; });
                else { c["Id"] = nextContact++; c["_visit"] = vid; adds.Add(("contacts", c)); }
            }

            long nextCompliance = s.NextId("planogramCompliances", "Id");
            foreach (JObject pu in L("planograms"))
            {
                var b = new JObject { ["IdPlano"] = pu["IdPlano"], ["IdPos"] = pu["IdPos"], ["BindedToPos"] = pu["BindedToPos"], ["UserId"] = pu["UserId"] };
                apply.Add(() =>
                {
                    s.T("planogramBindings").Where(o => JToken.DeepEquals(o["IdPlano"], b["IdPlano"]) && JToken.DeepEquals(o["IdPos"], b["IdPos"])).ToList().ForEach(o => o.Remove());
                    s.Add("planogramBindings", b);
                });
                adds.Add(("planogramCompliances", new JObject
                {
                    ["Id"] = nextCompliance++, ["IdVisit"] = vid, ["IdPlano"] = pu["IdPlano"], ["ComplianceLevel"] = pu["ComplianceLevel"],
                    ["ComplianceNotes"] = pu["ComplianceNotes"], ["DateIns"] = now, ["_visit"] = vid
                }));
            }

            var reply = Reply(true, null, ids, ins, upd);
            var nv = Strip((JObject)pv.DeepClone(), "pos", "InventorySpaces", "inventorySpaces");
            nv["dateSynchroUpload"] = nv["dateUpd"] = nv["_synced"] = now;
            nv["_reply"] = reply;
            foreach (var (t, r) in adds) s.Add(t, r);
            apply.ForEach(a => a());
            if (v == null) s.Add("visits", nv);
            else foreach (var p in nv.Properties().ToList()) v[p.Name] = p.Value;
            return reply;
        }
        catch (Exception e)
        {
            return Reply(false, e.Message);
        }
    }

    // Rows uploaded with the shop's last synchronized visit.
    static IEnumerable<JObject> Last(Store s, string table, long idPos) =>
        s.LastSynced(idPos) is JObject v ? s.Rows(table, "_visit", (long)v["id"]) : Enumerable.Empty<JObject>();

    public static JArray Oos(Store s, long idPos)
    {
        var rows = Last(s, "inventoryProducts", idPos).ToList();
        int type = rows.Any(r => (int)r["inventoryType"] == 2) ? 2 : 1;
        return new JArray(rows.Where(r => (int)r["inventoryType"] == type && (long)r["qty"] == 0));
    }

    public static JArray Promotions(Store s, long idPos) => new(Last(s, "inventoryPromotions", idPos));

    public static JArray Photos(Store s, long idPos) =>
        new(Last(s, "photos", idPos).Where(p => (bool?)p["checkIn"] != true && (bool?)p["checkOut"] != true));

    public static JArray Compliances(Store s, long idPos) =>
        new(Last(s, "planogramCompliances", idPos).Where(c => (int)c["ComplianceLevel"] != -1));

    // The own or competitor product of an inventory row, by SKU or barcode.
    public static JObject Product(Store s, JToken p) => new[] { "products", "competitorProducts" }.SelectMany(n => s.Rows(n))
        .FirstOrDefault(d => (string)d["Sku"] == (string)p["sku"] || (string)d["Ean"] == (string)p["barcode"]);

    // The products of the shop's last synchronized visit other than idVisit, with their space and name.
    public static JArray LastInventory(Store s, long idPos, long idVisit)
    {
        var v = s.LastSynced(idPos, idVisit);
        if (v == null) return new JArray();
        return new JArray(s.Rows("inventoryProducts", "_visit", (long)v["id"]).Select(p =>
        {
            var name = Product(s, p);
            return new JObject
            {
                ["id"] = p["id"], ["idInvSpaceVisit"] = p["idInvSpaceVisit"], ["inventoryType"] = p["inventoryType"], ["barcode"] = p["barcode"],
                ["sku"] = p["sku"], ["row"] = p["row"], ["column"] = p["column"], ["qty"] = p["qty"], ["price"] = p["price"], ["currency"] = p["currency"],
                ["dateIns"] = (string)p["dateIns"], ["productName"] = (string)name?["ProductName"],
                ["idInvSpace"] = s.Row("spaceVisits", "id", p["idInvSpaceVisit"])?["idInvSpace"] ?? 0, ["idVisit"] = v["id"], ["idPos"] = idPos
            };
        }));
    }

    // Share of shelf/pegs: the spaces of the last synchronized visit of each shop of the chain the user visits.
    public static JArray Share(Store s, string userId, long posId)
    {
        var pos = s.Pos(posId);
        var result = new JArray();
        if (pos == null) return result;
        var mine = s.Rows("visits").Where(v => (string)v["userAccepted"] == userId).Select(v => (long)v["idPos"]).Append(posId).ToHashSet();
        foreach (var p in s.Rows("pos").Where(p => JToken.DeepEquals(p["IdChain"], pos["IdChain"]) && mine.Contains((long)p["Id"])))
        {
            var v = s.LastSynced((long)p["Id"]);
            if (v == null) continue;
            long vid = (long)v["id"];
            var linked = s.Rows("spaceVisits", "idVisit", vid).Select(j => (long)j["idInvSpace"]).ToHashSet();
            var off = s.Rows("spaceUpdates", "IdVisit", vid).Where(u => (bool?)u["isEnabled"] == false).Select(u => (long)u["IdInventorySpace"]).ToHashSet();
            foreach (var sp in s.Rows("spaces", "idPos", (long)p["Id"]).Where(sp => (bool?)sp["isEnabled"] == true || linked.Contains((long)sp["Id"])))
            {
                var brand = s.Row("brands", "Id", sp["idBrand"]);
                var type = s.Row("spaceTypes", "Id", sp["typeId"]);
                long slots = (long)sp["slots"] > 0 ? (long)sp["slots"] : (long)sp["rows"] * (long)sp["columns"];
                result.Add(new JObject
                {
                    ["VisitId"] = vid, ["VisitDateCheckIn"] = v["dateCheckIn"], ["BrandId"] = sp["idBrand"], ["BrandName"] = brand?["Name"],
                    ["ChainId"] = p["IdChain"], ["ChainBusinessName"] = s.Row("chains", "Id", p["IdChain"])?["Name"],
                    ["PosId"] = p["Id"], ["PosBusinessName"] = p["BusinessName"], ["PosCountry"] = p["Country"],
                    ["FullNameCountry"] = s.Row("countries", "countryA2", p["Country"])?["isoName"],
                    ["Pegs"] = sp["pegs"], ["PegsCalculated"] = sp["pegs"], ["Slots"] = sp["slots"], ["SlotsCalculated"] = slots,
                    ["SpaceTypeId"] = sp["typeId"], ["SpaceTypeDescription"] = type?["Description"],
                    ["SpaceConfirmed"] = linked.Contains((long)sp["Id"]) && !off.Contains((long)sp["Id"]),
                    ["BrandShareOfPegs"] = (bool?)brand?["Enabled"] == true, ["BrandShareOfShelf"] = (bool?)brand?["Enabled"] == true,
                    ["SpaceTypeShareOfPegs"] = (bool?)type?["InputPegs"] == true, ["SpaceTypeShareOfShelf"] = (bool?)type?["InputSlots"] == true
                });
            }
        }
        return result;
    }
}
