/*
 * Code-behind constructor that builds the page's XAML-defined interface.
 */
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    public partial class PasscodeEntryPage
    {
        public PasscodeEntryPage()
        {
            // XAML-named controls stay null until this call loads the markup.
            InitializeComponent();
        }
    }
}
