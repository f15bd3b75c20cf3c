/*
 * Hosts the Forms app and publishes itself through the static Instance so the dependency
 * implementations can reach the activity. OnActivityResult finishes the picture picker's pending
 * task.
 */
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace TelviNix.Droid
{
    [Activity(Label = "TelviNix", Theme = "@style/MainTheme")]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Request code that matches the gallery result in OnActivityResult to the picker's
        /// request.
        /// </summary>
        public const int PickImageId = 1000;
        public static MainActivity Instance { get; private set; }
        public TaskCompletionSource<Stream> PickImageTaskCompletionSource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Set before LoadApplication so services called during startup already find the
            // activity.
            Instance = this;
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // The task gets a content stream only for Result.Ok with data; a cancel gets null.
            if (requestCode == PickImageId)
                PickImageTaskCompletionSource.SetResult(resultCode == Result.Ok && data != null ? ContentResolver.OpenInputStream(data.Data) : null);
        }
    }
}
