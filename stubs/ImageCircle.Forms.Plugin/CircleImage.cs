// Stand-in for ImageCircle.Forms.Plugin's CircleImage: an Image drawn in a circle (the border and fill are kept as data).
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
        public Color BorderColor { get; set; }
        public float BorderThickness { get; set; }
        public Color FillColor { get; set; }
    }
}
