/*
 * Carries a PDF address and a flag saying whether it needs downloading, both set by the
 * constructor and left writable afterwards.
 */
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class PDFWebViewPageViewModel
    {
        public PDFWebViewPageViewModel(string uri, bool needsDownload)
        {
            Uri = uri;
            NeedsDownload = needsDownload;
        }
        public string Uri { get; set; }
        public bool NeedsDownload { get; set; }
    }
}
