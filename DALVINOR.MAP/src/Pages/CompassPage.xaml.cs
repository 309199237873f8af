/*
 * Hosts a web view on a download-capable base page, passes its XAML-declared web view and activity
 * popup to the base class, and sets the view's address each time the page appears.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALVINOR.MAP.Core;

namespace DALVINOR.MAP.Pages
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class CompassPage : WebViewDownloadPage
   {
       public CompassPage()
       {
           InitializeComponent();
           // Tags the web view with this page's runtime type name, here "CompassPage".
           CompassWebViewItem.ParentPageName = this.GetType().Name;
           ActivityPopup = CompassActivityPopup;
           WebViewItem = CompassWebViewItem;
       }

       protected override void OnAppearing()
       {
           // The address is assigned before the base OnAppearing call runs.
           CompassWebViewItem.Uri = new Uri("https://www.members.example/Committees/Membership/Compass");
           base.OnAppearing();
       }
   }
}
