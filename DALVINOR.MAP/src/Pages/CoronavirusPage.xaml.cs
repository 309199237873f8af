/*
 * Displays the coronavirus news web page in a web view, wiring its XAML popup and web view into
 * the base page's ActivityPopup and WebViewItem properties.
 */
using System;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DALVINOR.MAP.Pages
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class CoronavirusPage : WebViewDownloadPage
  {

    public CoronavirusPage()
    {
      InitializeComponent();

      // GetType().Name yields the runtime class name, so this is "CoronavirusPage" unless a
      // subclass is instantiated.
      CoronavirusWebItem.ParentPageName = GetType().Name;

      // this approach seems better, where we specify the non-specific custom controls
      ActivityPopup = CoronavirusActivityPopup;
      WebViewItem = CoronavirusWebItem;
    }


    protected override void OnAppearing()
    {
      base.OnAppearing();

      // Unlike the contract page, the base handler runs first and the Uri is assigned afterwards.
      CoronavirusWebItem.Uri = new Uri("https://www.member-portal.example/News/Coronavirus");
    }
  }
}
