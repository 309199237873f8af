// Stand-in for Rg.Plugins.Popup.Services.PopupNavigation: a real stack of popup pages, the last pushed on top.
// A pushed page gets the application as parent (for its resources) and its Appearing; a popped page its
// Disappearing. Nothing is animated; the stand-in device shows PopupStack on its screen.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static IPopupNavigation instance;

        public static IPopupNavigation Instance => instance ?? (instance = new PopupNavigationImpl());
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (stack.Contains(page))
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");

            if (page.Parent == null && Application.Current != null)
                page.Parent = Application.Current;
            stack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
                throw new InvalidOperationException("No Page in PopupStack");

            Remove(stack[stack.Count - 1]);
            return Task.CompletedTask;
        }

        public Task PopAllAsync(bool animate = true)
        {
            if (stack.Count == 0)
                throw new InvalidOperationException("No Page in PopupStack");

            while (stack.Count > 0)
                Remove(stack[stack.Count - 1]);
            return Task.CompletedTask;
        }

        void Remove(PopupPage page)
        {
            stack.Remove(page);
            page.SendDisappearing();
            if (page.Parent == Application.Current)
                page.Parent = null;
        }
    }
}
