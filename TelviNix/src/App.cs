using TelviNix.Manager;
using TelviNix.Screens;
using Xamarin.Forms;

namespace TelviNix
{
    public class App : Application
    {
        static Database database;

        // One Database for the whole app, made on first use.
        public static Database Database => database ?? (database = new Database());

        public App()
        {
            MainPage = new LoginScreen();
        }
    }
}
