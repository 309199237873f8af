using DALVINOR.MAP.Data.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PDFWebViewPage : ContentPage
    {
        public PDFWebViewPage(string uri, bool needsDownload)
        {
            InitializeComponent();
            // The XAML binds the web view's Uri and NeedsDownload to this view model's properties
            // of the same names.
            BindingContext = new PDFWebViewPageViewModel(uri, needsDownload);
        }
    }
}
