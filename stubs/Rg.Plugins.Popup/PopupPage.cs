// Stand-in for Rg.Plugins.Popup's PopupPage: a ContentPage shown above the app by PopupNavigation.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public IPopupAnimation Animation { get; set; }
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        protected internal virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;
        protected internal virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;
        protected override bool OnBackButtonPressed() => false;

        /// <summary>The device: a finger taps the dimmed background around the popup.</summary>
        public void DeviceTap() { if (OnBackgroundClicked()) PopupNavigation.Instance.RemovePageAsync(this); }
        /// <summary>The device: the hardware back button while this popup is on top.</summary>
        public void DeviceBack() { if (!SendBackButtonPressed()) PopupNavigation.Instance.RemovePageAsync(this); }
    }
}
