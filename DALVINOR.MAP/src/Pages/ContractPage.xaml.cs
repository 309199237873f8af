/*
 * Displays the contract resources web page in a web view, wiring its XAML popup and web view into
 * the base page's ActivityPopup and WebViewItem properties.
 */
using System;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DALVINOR.MAP.Pages
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ContractPage : WebViewDownloadPage
  {
    public ContractPage()
    {
      InitializeComponent();

      // GetType().Name yields the runtime class name, so this is "ContractPage" unless a subclass
      // is instantiated.
      ContractWebViewItem.ParentPageName = GetType().Name;

      // this approach seems better, where we specify the non-specific custom controls
      ActivityPopup = ContractActivityPopup;
      WebViewItem = ContractWebViewItem;
    }

    protected override void OnAppearing()
    {
      // A new Uri is assigned on every appearance, before the base handler runs.
      ContractWebViewItem.Uri = new Uri("https://www.member-portal.example/ContractResources");
      base.OnAppearing();
    }
  }
}
