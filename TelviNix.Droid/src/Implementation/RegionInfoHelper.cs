/*
 * Returns the ISO 4217 currency code for the device's default locale through Java's Currency
 * class.
 */
using Java.Util;
using TelviNix.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(TelviNix.Droid.Implementation.RegionInfoHelper))]
namespace TelviNix.Droid.Implementation
{
    public class RegionInfoHelper : IRegionInfoHelper
    {
        public string GetCurrentCurrency()
        {
            return Currency.GetInstance(Locale.Default).CurrencyCode;
        }
    }
}
