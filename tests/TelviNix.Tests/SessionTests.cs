/*
 * Checks login and session handling on the simulated phone. It covers the first screen, a login
 * that stores the user and reference tables locally, the Remember me round trip across launches,
 * and the refusals for a wrong password or a locked account. Each Run call prints a start screen
 * before its commands on the same device data, which is what lets a later run show stored
 * credentials.
 */
using System.IO;
using System.Linq;
using TelviNix.Model;
using Xunit;

using static TelviNix.Tests.Phone;

namespace TelviNix.Tests
{
    public class SessionTests
    {
        [Fact]
        public void TheDeviceStartsOnTheLoginScreen()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // The screen after the only command begins with the echoed command and then the screen
            // name, which the StartsWith check relies on.
            var screen = Last(phone.Run("type eUsername ana@example.com"));
            Assert.StartsWith("> type eUsername ana@example.com\nSCREEN LoginScreen", screen);
            Assert.Contains("Entry eUsername text=\"ana@example.com\"", screen);
            Assert.Contains("Entry ePassword", screen);
            Assert.Contains("SfCheckBox cbRememberMe text=\"Remember me\"", screen);
            Assert.Contains("Button text=\"Login\"", screen);
            Assert.Contains("Label text=\"Forgot your password?\" tap", screen);
        }

        [Fact]
        public void LoggingInStoresTheUserAndMasterDataAndOpensHome()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // Prepend ticks Remember me before the login commands, so the next run starts with the
            // fields filled.
            var screen = Last(phone.Run(LogIn().Prepend("check cbRememberMe").ToArray()));
            Assert.Contains("SCREEN HomeScreen", screen);
            Assert.Contains("Label lTitle text=\"Welcome, Anna\"", screen);
            // The phone's push token is registered at its first login only; Remember me fills the login of the next start.
            var anna = backend.Db["users"][0];
            // Saved so the test can show, further down, that a second login leaves the user's
            // server record unchanged.
            var registered = (string)anna["DateUpd"];
            Assert.Equal(File.ReadAllText(Path.Combine(phone.Data, "firebase-token")), (string)anna["PushNotificationsToken"]);
            // The persisted app properties must not contain this literal, even with Remember me
            // ticked.
            Assert.DoesNotContain("Shelf-2024", File.ReadAllText(Path.Combine(phone.Data, "Documents", "PropertyStore.forms")));
            var again = phone.Run("tap Login");
            // The text before the first prompt is the start screen, printed before any command
            // runs.
            var start = again.Split("\n> ")[0];
            Assert.Contains("Entry eUsername text=\"anna.rossi@mivolix.example\"", start);
            Assert.Contains("Entry ePassword text=\"••••••••••\"", start);
            Assert.Contains("SfCheckBox cbRememberMe text=\"Remember me\" checked=true", start);
            Assert.Contains("SCREEN HomeScreen", After(again, "tap Login"));
            Assert.Equal(registered, (string)anna["DateUpd"]);
            // Unticking Remember me before logging in means the next run opens on a login screen
            // with only placeholders.
            phone.Run("check cbRememberMe", "tap Login");
            // Run with no commands returns just the start screen.
            var unticked = phone.Run();
            Assert.Contains("Entry eUsername placeholder=\"Username\"", unticked);
            Assert.Contains("Entry ePassword placeholder=\"Password\"", unticked);
            using var db = phone.Db();
            var user = db.Table<AspNetUser>().Single();
            Assert.Equal("Anna", user.Name);
            // The local user must hold a password hash, since the next start can fill the login
            // from stored data.
            Assert.NotEmpty(user.PasswordHashPclCrypto);
            Assert.NotEmpty(db.Table<Country>());
            Assert.NotEmpty(db.Table<Brand>());
            Assert.NotEmpty(db.Table<DataFeedProduct>());
            Assert.NotEmpty(db.Table<PromotionType>());
        }

        [Fact]
        public void AWrongPasswordAndALockedAccountAreRefused()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            // answer OK dismisses the first failure alert before the second account is tried on
            // the same screen.
            var output = phone.Run("type eUsername anna.rossi@mivolix.example", "type ePassword wrong", "tap Login", "answer OK",
                "type eUsername marco.bianchi@mivolix.example", "type ePassword Locked-2024", "tap Login");
            Assert.Contains("ALERT title=\"Login\" message=\"The login failed. Try again.\"", output);
            Assert.Contains("message=\"Your account is locked. Contact your administrator.\"", Last(output));
            // Neither attempt may reach the home screen anywhere in the output.
            Assert.DoesNotContain("SCREEN HomeScreen", output);
        }
    }
}
