// Stand-in for FFImageLoading.Forms' CachedImage: an image view; the device prints its Source file name.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage),
            propertyChanged: (b, o, n) => { var image = (CachedImage)b; image.SetLoading(n != null); image.SetLoading(false); });

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        public Aspect Aspect { get; set; }

        /// <summary>True while a new Source loads; nothing is drawn here, so the load ends at once.</summary>
        public bool IsLoading { get; private set; }

        public void Cancel() => SetLoading(false);

        void SetLoading(bool loading)
        {
            if (IsLoading == loading) return;
            IsLoading = loading;
            OnPropertyChanged(nameof(IsLoading));
        }
    }
}
