// Stand-in for Rg.Plugins.Popup's PopupNavigation: the stack of popups shown above the app's pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();
        readonly HashSet<PopupPage> removing = new HashSet<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (stack.Contains(page)) throw new InvalidOperationException("The page is already on the popup stack.");
            // Parented to the main page and shown on its platform, the popup's Navigation and DisplayAlert reach the app's.
            page.Parent = Application.Current.MainPage;
            page.IsPlatformEnabled = Application.Current.MainPage.IsPlatformEnabled;
            stack.Add(page);
            page.SendAppearing();
            if (animate) await page.OnAppearingAnimationEndAsync();
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0) throw new InvalidOperationException("The popup stack is empty.");
            return RemovePageAsync(stack.Last(), animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            if (stack.Count == 0) throw new InvalidOperationException("The popup stack is empty.");
            foreach (var page in Enumerable.Reverse(stack).ToList()) await RemovePageAsync(page, animate);
        }

        /// <summary>Does nothing for a page already being removed (or gone).</summary>
        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!stack.Contains(page) || !removing.Add(page)) return;
            try
            {
                if (animate) await page.OnDisappearingAnimationBeginAsync();
                stack.Remove(page);
                page.SendDisappearing();
            }
            finally { removing.Remove(page); }
        }
    }
}
