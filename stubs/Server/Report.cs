// Stands in for the sales backend's visit report and its mail sending: the visit's PDF, e-mailed to an outbox on disk.
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TelviNix.Server;

public static class Report
{
    // Writes the message {subject, emailText, emailAddresses} for the uploaded visit v as a new .eml file in dir,
    // with the visit's report attached as a PDF.
    public static void Send(Store s, JObject v, JObject mail, string dir)
    {
        long vid = (long)v["id"];
        var pos = s.Pos((long)v["idPos"]);
        string When(JToken t) => Store.Date(t)?.ToString("yyyy-MM-dd HH:mm 'UTC'") ?? "-";
        var text = new List<string>
        {
            "Visit report", "", $"Shop: {pos?["BusinessName"]}", $"Address: {pos?["Address"]}, {pos?["ZipCode"]} {pos?["City"]} ({pos?["StateProvince"]})",
            $"Check-in: {When(v["dateCheckIn"])}", $"Check-out: {When(v["dateCheckOut"])}"
        };
        text.AddRange(s.Rows("visitRatings", "visitId", vid).Select(r => $"Rating: {r["rating"]}"));
        text.AddRange(s.Rows("visitNotes", "visitId", vid).Select(n => $"Note: {n["note"]}"));
        text.AddRange(new[] { "", "Products counted:" });
        // A quantity of -9999 marks an inventory completed without products.
        text.AddRange(s.Rows("inventoryProducts", "_visit", vid).Where(p => (long)p["qty"] != -9999).OrderBy(p => (int)p["inventoryType"])
            .Select(p => $"{p["barcode"]} {Sync.Product(s, p)?["ProductName"]}: {p["qty"]}{((int)p["inventoryType"] == 1 ? " (pre-visit)" : "")}"));

        // The PDF: one page, Helvetica 10 pt; strings in WinAnsi with ( ) \ escaped.
        var content = "BT\n/F1 10 Tf\n50 800 Td\n" + string.Concat(text.Select((l, i) =>
            $"{(i == 0 ? "" : "0 -13 Td\n")}({Regex.Replace(Regex.Replace(l, @"[^\x20-\x7E\xA0-\xFF]", "?"), @"[()\\]", @"\$0")}) Tj\n")) + "ET";
        var objs = new List<string>
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [4 0 R] /Count 1 >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents 5 0 R >>",
            $"<< /Length {content.Length} >>\nstream\n{content}\nendstream"
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var at = new List<int>();
        foreach (var o in objs) { at.Add(pdf.Length); pdf.Append($"{at.Count} 0 obj\n{o}\nendobj\n"); }
        int xref = pdf.Length;
        pdf.Append($"xref\n0 {objs.Count + 1}\n0000000000 65535 f \n").Append(string.Concat(at.Select(a => $"{a:D10} 00000 n \n")));
        pdf.Append($"trailer\n<< /Size {objs.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");

        // The message: multipart/mixed, the text and the PDF each as base64, 76 characters a line.
        static string B64(byte[] b) => Regex.Replace(Convert.ToBase64String(b), ".{76}", "$0\r\n");
        string subject = (string)mail["subject"] ?? "";
        if (Regex.IsMatch(subject, @"[^\x20-\x7E]")) subject = $"=?utf-8?B?{Convert.ToBase64String(Encoding.UTF8.GetBytes(subject))}?=";
        string boundary = "=_" + Guid.NewGuid().ToString("N"), from = (string)s.User((string)v["userAccepted"])?["Email"];
        var eml = new StringBuilder()
            .Append(from == null ? "" : $"From: {from}\r\n")
            .Append($"To: {string.Join(", ", (mail["emailAddresses"] as JArray ?? new JArray()).Select(a => Regex.Replace((string)a ?? "", @"\s", "")))}\r\n")
            .Append($"Subject: {subject}\r\nDate: {DateTime.UtcNow:r}\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"{boundary}\"\r\n\r\n")
            .Append($"--{boundary}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n")
            .Append(B64(Encoding.UTF8.GetBytes((string)mail["emailText"] ?? ""))).Append("\r\n")
            .Append($"--{boundary}\r\nContent-Type: application/pdf; name=\"visit-{vid}.pdf\"\r\nContent-Transfer-Encoding: base64\r\n")
            .Append($"Content-Disposition: attachment; filename=\"visit-{vid}.pdf\"\r\n\r\n")
            .Append(B64(Encoding.Latin1.GetBytes(pdf.ToString()))).Append($"\r\n--{boundary}--\r\n");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-visit{vid}-{Guid.NewGuid():N}.eml"), eml.ToString(), Encoding.ASCII);
    }
}
