/*
 * Hides the soft keyboard for shared code through the Android input method service, using
 * MainActivity.Instance as the context.
 */
using Android.Content;
using Android.Views.InputMethods;
using TelviNix.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(TelviNix.Droid.Implementation.KeyboardHelper))]
namespace TelviNix.Droid.Implementation
{
    public class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            var activity = MainActivity.Instance;
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            // When no view has focus, the window token passed is null.
            inputMethodManager.HideSoftInputFromWindow(activity.CurrentFocus?.WindowToken, HideSoftInputFlags.None);
        }
    }
}
