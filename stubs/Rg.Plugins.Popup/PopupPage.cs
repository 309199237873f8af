// Stand-in for Rg.Plugins.Popup.Pages.PopupPage: a page shown over the current page (see PopupNavigation).
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>A popup does not handle back itself unless it says so: back closes it.</summary>
        protected override bool OnBackButtonPressed() => false;
    }
}
