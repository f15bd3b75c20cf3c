using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using SQLite;
using TelviNix.Server;

// One phone at a time: the device settles on timing, which parallel runs on two cores would disturb.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TelviNix.Tests
{
    /// <summary>The replacement backend, in this process on a free loopback port.</summary>
    public sealed class Backend : IDisposable
    {
        readonly WebApplication app;
        public string Url { get; }
        public JObject Db => app.Services.GetRequiredService<Store>().Db;
        public string Outbox { get; } = Directory.CreateTempSubdirectory("telvinix-outbox-").FullName;

        public Backend()
        {
            app = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--outbox", Outbox });
            app.StartAsync().GetAwaiter().GetResult();
            Url = app.Urls.First() + "/";
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(Outbox, true);
        }
    }

    /// <summary>The stand-in phone: the device program, run as the README starts it, on its own data folder.</summary>
    public sealed class Phone : IDisposable
    {
        static readonly string bin = AppContext.BaseDirectory.TrimEnd('/');
        static readonly string device = Path.GetFullPath(Path.Combine(bin, "../../../../../stubs/Android/Device/bin",
            Path.GetFileName(Path.GetDirectoryName(bin)), "net10.0/Device.dll"));
        readonly string url;
        public string Data { get; } = Directory.CreateTempSubdirectory("telvinix-phone-").FullName;

        public Phone(Backend backend) => url = backend.Url;

        /// <summary>Types the commands, one a line, and returns all that the device printed.</summary>
        public string Run(params string[] commands)
        {
            var psi = new ProcessStartInfo("dotnet", $"\"{device}\" --data \"{Data}\"")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            psi.Environment["TELVINIX_URL"] = url;
            using var p = Process.Start(psi);
            var err = p.StandardError.ReadToEndAsync();
            p.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
            p.StandardInput.Close();
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output + err.Result;
        }

        /// <summary>A small picture for the camera and the gallery.</summary>
        public static readonly string PhotoFile = Path.Combine(AppContext.BaseDirectory, "files", "p-mvx-i1bk.png");

        /// <summary>Logs in, as the data file's user unless another is given.</summary>
        public static string[] LogIn(string user = "anna.rossi@mivolix.example", string password = "Shelf-2024") =>
            new[] { "type eUsername " + user, "type ePassword " + password, "tap Login" };

        /// <summary>Checks in at row `row` of the mandatory visits, the phone at `gps` with its photo, downloading the shop's last inventories or not.</summary>
        public static string[] CheckIn(int row, bool download = true, string gps = "45.45 9.17") =>
            new[] { "gps " + gps, "camera " + PhotoFile, "tap lvVisits 0", "tap lvPointOfSales " + row, "answer Yes" }
                .Concat(download ? new[] { "answer Yes", "answer OK" } : new[] { "answer No" }).ToArray();

        /// <summary>The phone's currency: its region's, US on a phone without one.</summary>
        public static string Currency() => new RegionInfo(CultureInfo.CurrentCulture.Name.Contains("-") ? CultureInfo.CurrentCulture.Name : "en-US").ISOCurrencySymbol;

        /// <summary>The screen printed after the nth (from 0) run of the command.</summary>
        public static string After(string output, string command, int nth = 0)
        {
            int at = -1;
            for (int i = 0; i <= nth; i++) at = output.IndexOf("\n> " + command + "\n", at + 1);
            at = output.IndexOf('\n', at + 1) + 1;
            var end = output.IndexOf("\n> ", at);
            return output.Substring(at, (end < 0 ? output.Length : end) - at);
        }

        /// <summary>The screen printed after the last command.</summary>
        public static string Last(string output) => output.Substring(output.LastIndexOf("\n> ", output.LastIndexOf("\n> quit") - 1) + 1);

        public SQLiteConnection Db() => new SQLiteConnection(Directory.GetFiles(Data, "TelviNix.db3", SearchOption.AllDirectories).Single());

        public void Dispose() => Directory.Delete(Data, true);
    }
}
