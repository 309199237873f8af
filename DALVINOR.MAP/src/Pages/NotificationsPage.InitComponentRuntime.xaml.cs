/*
 * Loads this page's XAML markup at runtime, then looks up the element named "CollectionView" and
 * stores it in a field so the code-behind can use it.
 */
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    public partial class NotificationsPage : ContentPage
    {
        private void __InitComponentRuntime() {
        Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::DALVINOR.MAP.Pages.NotificationsPage));
        // This lookup must come after LoadFromXaml, because the named element only exists once the
        // markup has been loaded into the page.
        CollectionView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.CollectionView>(
    	(global::Xamarin.Forms.Element)this, "CollectionView");
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.CollectionView CollectionView;
    }
}
