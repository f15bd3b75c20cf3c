/*
 * Launcher activity that shows the splash theme, starts MainActivity at once and closes itself.
 */
using Android.App;
using Android.OS;


namespace TelviNix.Droid
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));
            // With NoHistory set, pressing back never returns to this screen.
            Finish();
        }
    }
}
