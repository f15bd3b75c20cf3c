/*
 * Lets shared code close the app: FinishAffinity ends MainActivity and the activities below it in
 * its task that share its affinity.
 */
using TelviNix.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(TelviNix.Droid.Implementation.CloseApplication))]
namespace TelviNix.Droid.Implementation
{
    public class CloseApplication : ICloseApplication
    {
        public void closeApplication()
        {
            MainActivity.Instance.FinishAffinity();
        }
    }
}
