/*
 * Opens the system content chooser for any image type and returns a task that finishes with a
 * stream of the chosen image, or with null when nothing is chosen.
 */
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using TelviNix.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(TelviNix.Droid.Implementation.PicturePicker))]
namespace TelviNix.Droid.Implementation
{
    public class PicturePicker : IPicturePicker
    {
        // The gallery answers through MainActivity.OnActivityResult.
        public Task<Stream> GetImageStreamAsync()
        {
            var intent = new Intent(Intent.ActionGetContent).SetType("image/*");
            // A new completion source replaces any earlier one before the chooser starts, so only
            // the latest request is awaited.
            MainActivity.Instance.PickImageTaskCompletionSource = new TaskCompletionSource<Stream>();
            MainActivity.Instance.StartActivityForResult(intent, MainActivity.PickImageId);
            return MainActivity.Instance.PickImageTaskCompletionSource.Task;
        }
    }
}
