using Xamarin.Forms;

namespace DALVINOR.MAP.Views.WebViews
{
    /// <summary>
    /// Shows a PDF file. Uri is a file path, or an address to download first when NeedsDownload
    /// is set.
    /// </summary>
    public class PDFWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(PDFWebView));

        public static readonly BindableProperty NeedsDownloadProperty =
            BindableProperty.Create(nameof(NeedsDownload), typeof(bool), typeof(PDFWebView), false);

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        public bool NeedsDownload
        {
            get => (bool)GetValue(NeedsDownloadProperty);
            set => SetValue(NeedsDownloadProperty, value);
        }
    }
}
