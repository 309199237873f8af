/*
 * Hosts a XAML-host WebView as the native control and passes each string a page script sends
 * through ScriptNotify to the element's Handle method. The control is made once, and the handler
 * moves with element changes.
 */
using System;
using System.Diagnostics;
using DALVINOR.MAP.WindowsPlatform.Views;
using DALVINOR.Map.WindowsPlatform;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using WebView = Microsoft.Toolkit.Forms.UI.XamlHost.WebView;

namespace DALVINOR.MAP.WindowsPlatform.Views
{
    public class WebViewWindows : ViewRenderer<WebViewRenderer, WebView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<WebViewRenderer> e)
        {
            base.OnElementChanged(e);
            // Creates the native control only on the first element change; later changes reuse it.
            if (Control == null)
            {
                SetNativeControl(new WebView());
            }
            // Removing the handler before adding it keeps one subscription when the element is
            // swapped.
            if (e.OldElement != null)
            {
                Control.ScriptNotify -= OnWebViewNavigated;
            }

            if (e.NewElement != null)
            {
                Control.ScriptNotify += OnWebViewNavigated;
            }
        }
        void OnWebViewNavigated(object sender, NotifyEventArgs e)
        {
 
            // Stays null when reading the value throws, so Handle then receives null.
            string results = null;

            try
            {
                results = e.Value;
            }
            catch (Exception exception)
            {
                Debug.WriteLine($"Error calling Windows Javascript Function: {exception.Message}");
            }

            ((ItemsListViewMockup)Element).Handle(results);
        }
    }
}
