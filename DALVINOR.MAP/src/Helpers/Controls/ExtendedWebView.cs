/*
 * A WebView subclass with no added members or behaviour.
 */
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers.Controls {
	public class ExtendedWebView : WebView { }
}
