using System;
using TelviNix.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix
{
    /// <summary>
    /// {i18n:Translate Key}: the text of Key in AppResources for the current culture (the key itself when there is none).
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";
            return AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
