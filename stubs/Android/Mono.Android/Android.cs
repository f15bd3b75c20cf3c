// Stand-in for Mono.Android (Android.App, Android.Content, Android.OS, Android.Runtime, Android.Net,
// Android.Views, Java.Util): activities, intents and services as the device program of Android.Device runs them.
using System;
using System.Globalization;
using System.IO;
using Android.Content;
using Android.Device;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public string Label { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        internal void Create() => OnCreate(null);
        /// <summary>
        /// Unlike Android, where CurrentFocus is the view holding focus, this stub returns a new
        /// View whenever its keyboard is shown and null otherwise.
        /// </summary>
        public View CurrentFocus => DeviceHost.KeyboardShown ? new View() : null;
        public void StartActivity(Type type) => DeviceHost.Post(() => DeviceHost.Launch(type));
        /// <summary>
        /// Finish here only drops the activity from the host's list; no OnPause, OnStop or
        /// OnDestroy runs, unlike Android.
        /// </summary>
        public void Finish() => DeviceHost.Finish(this);
        public void FinishAffinity() => DeviceHost.FinishAll();

        // The only activity started for a result is the gallery: it answers with the picked file.
        public void StartActivityForResult(Intent intent, int requestCode) => DeviceHost.Post(() =>
        {
            var file = intent.Action == Intent.ActionGetContent ? StandIn.DeviceState.GalleryFile : null;
            OnActivityResult(requestCode, file == null ? Result.Canceled : Result.Ok,
                file == null ? null : new Intent(null) { Data = Net.Uri.Parse(new System.Uri(Path.GetFullPath(file)).AbsoluteUri) });
        });
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string InputMethodService = "input_method";
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        /// <summary>
        /// Only the input method service exists here; every other name gives null, while Android
        /// also returns its other system services.
        /// </summary>
        public object GetSystemService(string name) => name == InputMethodService ? new InputMethodManager() : null;
    }

    public class ContentResolver
    {
        public Stream OpenInputStream(Net.Uri uri) => File.OpenRead(new System.Uri(uri.ToString()).LocalPath);
    }

    public class Intent
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public Intent(string action) => Action = action;
        public string Action { get; }
        public string Type { get; private set; }
        public Net.Uri Data { get; set; }
        public Intent SetType(string type) { Type = type; return this; }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) => this.text = text;
        public static Uri Parse(string text) => new Uri(text);
        public override string ToString() => text;
    }
}

namespace Android.OS
{
    public class Bundle { }
    public interface IBinder { }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // Resource ids of the app are final as built; there are no library ids to renumber.
        public static void UpdateIdValues() { }
    }
}

namespace Android.Views
{
    public class View : IBinder
    {
        public IBinder WindowToken => this;
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            var shown = windowToken != null && DeviceHost.KeyboardShown;
            DeviceHost.KeyboardShown = false;
            return shown;
        }
    }
}

namespace Java.Util
{
    public class Locale
    {
        public string Country { get; private set; }
        // The phone's language setting: the user's culture, en-US on a phone never set to one.
        public static Locale Default => new Locale
        {
            Country = CultureInfo.CurrentCulture.Name.Contains("-") ? new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName : "US"
        };
    }

    public class Currency
    {
        public string CurrencyCode { get; private set; }
        public static Currency GetInstance(Locale locale) => new Currency { CurrencyCode = new RegionInfo(locale.Country).ISOCurrencySymbol };
    }
}
