// Stand-in for Plugin.Media: the stand-in device's camera takes the photo file set by its `camera` command.
using System.IO;
using System.Threading.Tasks;
using Android.StandIn;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small }

    public class StoreCameraMediaOptions
    {
        public int CompressionQuality { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;
        public string Path { get; }
        public Stream GetStream() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        /// <summary>The photo, or null when the user cancels.</summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Device();

        class Device : IMedia
        {
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                var file = DeviceState.TakePhoto();
                return Task.FromResult(file == null ? null : new MediaFile(file));
            }
        }
    }
}
