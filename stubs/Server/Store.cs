// Stands in for the sales backend's database: every table lives in memory as JSON rows, loaded at start from
// the data file (data.json); what the app uploads is added to the same tables.
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelviNix.Server;

public class Store
{
    static readonly JsonSerializerSettings Js = new() { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal };
    static readonly Regex Rel = new(@"^@([+-]?\d+)(?:T(\d\d:\d\d))?$");
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    readonly string[] dirs;

    public JObject Db { get; }

    public Store(string file)
    {
        Db = (JObject)Parse(System.IO.File.ReadAllText(file));
        dirs = new[] { Path.GetDirectoryName(Path.GetFullPath(file)), AppContext.BaseDirectory };
        // "@N" / "@NTHH:MM" = N days from today (UTC), so the visits and promotions stay current.
        foreach (var v in Db.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
        {
            var m = Rel.Match((string)v.Value);
            if (m.Success) v.Value = Iso(DateTime.UtcNow.Date.AddDays(int.Parse(m.Groups[1].Value)) + (m.Groups[2].Success ? TimeSpan.Parse(m.Groups[2].Value, Inv) : TimeSpan.Zero));
        }
    }

    public static JToken Parse(string s) => JsonConvert.DeserializeObject<JToken>(s, Js);
    public static string Iso(DateTime d) => d.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", Inv);
    public static string Now => Iso(DateTime.UtcNow);

    // No suffix counts as UTC; Z and offsets are honoured.
    public static DateTime? Date(JToken t) =>
        t?.Type == JTokenType.String && DateTime.TryParse((string)t, Inv, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? d : null;

    // "yyyyMMddHHmmss" (lastUpdate) or "yyyyMMdd" (date); empty or unreadable = no limit.
    public static DateTime? Stamp(string s) =>
        DateTime.TryParseExact(s, new[] { "yyyyMMddHHmmss", "yyyyMMdd" }, Inv, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? d : null;

    // Dates of an upload stored as UTC.
    public static void NormDates(JContainer t)
    {
        foreach (var p in t.Descendants().OfType<JProperty>().Where(p => p.Name.Contains("date", StringComparison.OrdinalIgnoreCase)).ToList())
            if (Date(p.Value) is DateTime d) p.Value = Iso(d);
    }

    // What goes on the wire: server-only fields (_…) left out.
    public static JToken Out(JToken t)
    {
        var c = t.DeepClone();
        if (c is JContainer k)
            foreach (var p in k.Descendants().OfType<JProperty>().Where(p => p.Name.StartsWith('_')).ToList()) p.Remove();
        return c;
    }

    // A row in the language asked for (its _i18n entry), else as stored.
    public static JObject Loc(JObject r, string lang)
    {
        var c = (JObject)r.DeepClone();
        if (!string.IsNullOrEmpty(lang) && c["_i18n"]?[lang.ToLowerInvariant()] is JObject o) c.Merge(o);
        return c;
    }

    public JArray T(string n) => Db[n] as JArray ?? (JArray)(Db[n] = new JArray());
    public IEnumerable<JObject> Rows(string n) => T(n).OfType<JObject>();
    public IEnumerable<JObject> Rows(string n, string key, long val) => Rows(n).Where(r => (long?)r[key] == val);
    public JObject Row(string n, string key, JToken val) => Rows(n).FirstOrDefault(r => JToken.DeepEquals(r[key], val));
    public long NextId(string n, string key) => Rows(n).Select(r => (long?)r[key] ?? 0).DefaultIfEmpty().Max() + 1;
    public JObject Add(string n, JObject r) { T(n).Add(r); return r; }
    public int State(string name) => (int)Db["visitStates"][name];

    // Rows changed after the instant (their _upd, else the data file's dataDate).
    public IEnumerable<JObject> Changed(string n, string since) =>
        Rows(n).Where(r => Stamp(since) is not DateTime t || Date(r["_upd"] ?? Db["dataDate"]) > t);

    public JObject Pos(long id) => Rows("pos", "Id", id).FirstOrDefault();
    public JObject User(string id) => Rows("users").FirstOrDefault(u => (string)u["Id"] == id);
    public JObject Visit(long id) => Rows("visits", "id", id).FirstOrDefault();

    // The shop's visit last uploaded by synchronize.
    public JObject LastSynced(long idPos, long except = 0) =>
        Rows("visits", "idPos", idPos).Where(v => v["_synced"] != null && (long)v["id"] != except).OrderByDescending(v => Date(v["_synced"])).FirstOrDefault();

    // A file the server holds (files/ beside the data file, else beside the server).
    public string File(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (var d in dirs)
        {
            var root = Path.GetFullPath(Path.Combine(d, "files")) + Path.DirectorySeparatorChar;
            var f = Path.GetFullPath(Path.Combine(root, name));
            if (f.StartsWith(root) && System.IO.File.Exists(f)) return f;
        }
        return null;
    }
}
