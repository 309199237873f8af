using DALVINOR.MAP.Data.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    /// <summary>
    /// The inbox onboarding shown over the Dashboard: page one offers to activate the inbox, page
    /// two waits while it is activated, page three says it is ready. At start-up it can be turned
    /// off for later start-ups.
    /// </summary>
    public class ScreenOverlayPage : PopupPage
    {
        public ScreenOverlayPage(bool isStartup)
        {
            BindingContext = new InboxScreenOverlayViewModel(isStartup);

            var close = new Command(async () => await PopupNavigation.Instance.PopAsync(true));

            var firstPage = new StackLayout
            {
                Children =
                {
                    new Label { Text = "Introducing the DALVINOR Inbox", FontAttributes = FontAttributes.Bold },
                    new Label { Text = "Union messages, broadcasts and hotel surveys in one place. Activate the inbox to receive them." },
                    new Button { Text = "Activate Inbox", StyleId = "Button_ActivateInbox" },
                    new Button { Text = "Not Now", StyleId = "Button_NotNow", Command = close },
                }
            };
            firstPage.Children[2].SetBinding(Button.CommandProperty, nameof(InboxScreenOverlayViewModel.ActivateInboxCommand));
            firstPage.SetBinding(IsVisibleProperty, nameof(InboxScreenOverlayViewModel.IsFirstPage));

            var dontShowAtStartup = new Button
            {
                Text = "Don't show at startup",
                StyleId = "Button_DontShowAtStartup",
                Command = new Command(async () =>
                {
                    App.SettingsInstance.AddOrUpdateValue("DontShowOnboardingAtStartup", true);
                    await PopupNavigation.Instance.PopAsync(true);
                })
            };
            dontShowAtStartup.SetBinding(IsVisibleProperty, nameof(InboxScreenOverlayViewModel.DontShowAtStartupVisible));
            firstPage.Children.Add(dontShowAtStartup);

            var secondPage = new StackLayout
            {
                Children =
                {
                    new Label { Text = "Activating your inbox…" },
                    new ActivityIndicator { IsRunning = true },
                }
            };
            secondPage.SetBinding(IsVisibleProperty, nameof(InboxScreenOverlayViewModel.IsSecondPage));

            var thirdPage = new StackLayout
            {
                Children =
                {
                    new Label { Text = "Your inbox is ready. Tap the bell on the Dashboard to read your messages." },
                    new Button { Text = "Done", StyleId = "Button_Done", Command = close },
                }
            };
            thirdPage.SetBinding(IsVisibleProperty, nameof(InboxScreenOverlayViewModel.IsThirdPage));

            Content = new Frame
            {
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout { Children = { firstPage, secondPage, thirdPage } }
            };
        }
    }
}
