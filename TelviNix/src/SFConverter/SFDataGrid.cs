using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelviNix.SFConverter
{
    /// <summary>
    /// Colour of a sell-out cell: light red when nothing was sold (zero or returns), light green otherwise.
    /// </summary>
    public class SFDataGrid : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToInt32(value) <= 0 ? Color.FromHex("#FFCDD2") : Color.FromHex("#C8E6C9");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
