/*
 * Code-behind for a XAML content page that only builds its XAML-defined layout on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvancedSettingsPage : ContentPage
    {
        public AdvancedSettingsPage()
        {
            InitializeComponent();
        }
    }
}
