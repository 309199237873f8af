/*
 * Shows PDFs in the pdf.js viewer bundled under android_asset, downloading the file first when the
 * element asks for it. OnElementChanged sets file access on the WebView. It then either asks the
 * user to download and loads the saved file, pops the page when no file comes back, or loads the
 * element's Uri directly.
 */
using System;
using Android.Content;
using System.Net;
using System.Threading.Tasks;
using DALVINOR.MAP;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Droid;
using DALVINOR.MAP.Droid.Implementations;
using DALVINOR.MAP.Droid.Renderer;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Views.WebViews;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(PDFWebView), typeof(PDFWebViewRenderer))]
namespace DALVINOR.MAP.Droid.Renderer
{
    public class PDFWebViewRenderer : WebViewRenderer
    {
        /// <summary>
        /// Resolved once for the type through DependencyService and shared by all instances.
        /// </summary>
        private static readonly IFileHelper _fileHelper = DependencyService.Get<IFileHelper>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">The context</param>
        public PDFWebViewRenderer(Context context) : base(context)
		{}

        /// <summary>
        /// The override returns void, so the download and page load after the first await finish
        /// after the method has returned.
        /// </summary>
        protected override async void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                PDFWebView pdfWv = Element as PDFWebView;

                // The viewer page is loaded from a file URL; it may read other file URLs but not
                // URLs of any other origin.
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                Control.Settings.AllowFileAccessFromFileURLs = true;
                Control.Settings.AllowFileAccess = true;

                if (pdfWv.NeedsDownload)
                {
                    BaseFile file = await DownloadFileAsync(pdfWv.Uri, DownloadHelper.GetFileType(pdfWv.Uri), "");
                    if (file != null)
                    {
                        string path = _fileHelper.GetPathForFileType(FileType.DownloadedPdf, file.Name);
                        Control.LoadUrl($"file:///android_asset/pdfjs/web/viewer.html?file={$"file:///{WebUtility.UrlEncode(path)}"}");
                    }
                    else
                    {
                        // When no file comes back, for whatever reason, the page is popped.
                        await App.Current.MainPage.Navigation.PopAsync();
                    }
                }
                else
                {
                    Control.LoadUrl($"file:///android_asset/pdfjs/web/viewer.html?file={$"file:///{WebUtility.UrlEncode(pdfWv.Uri)}"}");
                }
            }
        }

        protected async Task<BaseFile> DownloadFileAsync(string url, FileType fileType, string pageName)
        {
            // DisplayAlert yields true only for Yes; Cancel returns null without downloading.
            if (await App.AppNavPage.CurrentPage.DisplayAlert("INFO", "Do you want to download the file?", "Yes", "Cancel"))
            {
                return await ServiceHelpers.DownloadLinkClickDocumentAsync(url, fileType, pageName);
            }

            return null;
        }
    }
}
