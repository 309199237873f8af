/*
 * Builds one dashboard tile from a DashBoardSquare: a vertical stack with an icon, a caption and,
 * when the square has notifications and the count is nonzero, a badge. Tapping the stack runs a
 * handler that uses IsEnabled to ignore taps while it is busy. It records a click, plays a
 * shrink-and-restore animation, and applies guards for two page types. It then creates the target
 * page by reflection and pushes it. Icon padding comes from the stored dashboard size setting,
 * both at construction and in SizeDashboardIcons. Two size handlers adjust the icon: one clears
 * its padding, the other forces a relayout while the view has a parent.
 */
using System;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Views
{
    public class DashWidgetView : ContentView
    {
        /// <summary>
        /// Display only: it is input transparent, so taps fall through to the stack's tap
        /// recognizer.
        /// </summary>
        private readonly ImageButton _iconImage;
        private readonly StackLayout _layout;
        private const int _phoneHeight = 10;
        private const int _autoHeight = -1;
        /// <summary>
        /// Caption font size on phones; other devices use the platform's default named label size.
        /// </summary>
        private const int _smallFontSize = 13;

        private Thickness _iconPadding;
        /// <summary>
        /// specifies the padding amount to create the appearance for icon size.
        /// </summary>
        public Thickness IconPadding
        {
            get { return _iconPadding; }
            set
            {
                // Skips PropertyChanged when the new padding equals the current one.
                if (value == _iconPadding)
                    return;

                _iconPadding = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Content and the SizeChanged subscription are set last, after all children are added.
        /// </summary>
        public DashWidgetView(DashBoardSquare square)
        {
            _layout = new StackLayout
            {
                Spacing = 2,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            _layout.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new CustomCommand(square.StyleId, 
                    square.ClassId, ElementType.TapGestureRecognizer,new Action(
                async() => {

                // IsEnabled acts as a busy flag: a second tap while the first is still awaiting
                // returns at once. Each early return and the normal end set it back to true.
                if (!IsEnabled)
                    return;

                IsEnabled = false;

                // The click is counted under the target page's full type name before any guard
                // runs, so taps stopped by a guard still count.
                await DashboardViewModel.UpdateClickCountAsync(square.NavigateType.FullName);

                // Runs only when the helper yields a length and no ScaleTo is already running on
                // the layout; the animation is queued without being awaited, so navigation goes on
                // while it plays.
                if (DisplayHelper.ConvertToAnimationLength(100, out uint length) && !_layout.AnimationIsRunning(nameof(ViewExtensions.ScaleTo)))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await _layout.ScaleTo(.85, length, Easing.CubicInOut);
                        await _layout.ScaleTo(1, length, Easing.CubicInOut);
                    });
                }

                // For SabrePage, the stored account for App.AccountId must have a nonempty
                // DecPassword; otherwise an alert is shown and nothing is pushed.
                if (square.NavigateType == typeof(SabrePage) && string.IsNullOrEmpty((await App.GenericAccountRepo.GetAsync(App.AccountId)).DecPassword))
                {
                    // DisplayAlert returns true only for the accept button, "To Account Settings";
                    // "OK" just closes the alert.
                    if (await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "You must enter a DECS Password in your Account Settings.", "To Account Settings", "OK"))
                    {
                        ApplicationSettingsTabbedPage settingsPage = new ApplicationSettingsTabbedPage();
                        await Navigation.PushAsync(settingsPage);
                        // Waits 300 ms after the push before switching the settings page to its
                        // account section.
                        await Task.Delay(300);
                        settingsPage.ToAccountSettings();
                    }
                    IsEnabled = true;
                    return;
                }

                // This checks if permission has been granted or not, if not, asks for permissions.
                if (square.NavigateType == typeof(LogbookPage))
                {
                    // If a permission request is already under way, the tap is dropped instead of
                    // starting a second request.
                    if (NetworkHelper.PermissionCheckInProgress)
                    {
                        IsEnabled = true;
                        return;
                    }

                    if (!await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>())
                    {
                        IsEnabled = true;
                        return;
                    }
                }

                // CreateInstance needs a public parameterless constructor on the page type.
                await Navigation.PushAsync(Activator.CreateInstance(square.NavigateType) as Page);
                IsEnabled = true;
            }), null) });

            // Smaller icons come from larger side padding. For example, Small on a phone gives 35
            // per side against 25 for Large, and non-phones add 50 per side. Any stored string
            // other than the three names falls to the default 10, 10, 10, 0.
            switch (App.SettingsInstance.GetValueOrDefault<string>("DashboardIconSize", DashboardIconSize.Medium))
            {
                case "Small":
                    IconPadding = App.IsPhone ? new Thickness(35, 0, 35, 0) : new Thickness(85, 0, 85, 0);
                    break;

                case "Medium":
                    IconPadding = App.IsPhone ? new Thickness(30, 0, 30, 0) : new Thickness(80, 0, 80, 0);
                    break;

                case "Large":
                    IconPadding = App.IsPhone ? new Thickness(25, 0, 25, 0) : new Thickness(75, 0, 75, 0);
                    break;

                default:
                    IconPadding = new Thickness(10, 10, 10, 0);
                    break;
            }

            // Padding is copied from IconPadding here; later changes to IconPadding reach the icon
            // only through SizeDashboardIcons or LayoutSizeChanged.
            _iconImage = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Padding = IconPadding,
                Source = ImageSource.FromFile(square.IconImage),
                InputTransparent = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsOpaque = true,
                Aspect = Aspect.AspectFit,
            };
            _layout.Children.Add(_iconImage);

            _layout.Children.Add(new Label
            {
                Text = square.Text,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                TextColor = ConstantColors.DalvinorNeutralTextColor,
                FontSize = App.IsPhone ? _smallFontSize : Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                InputTransparent = true,
            });

            // The badge grid is added to the layout when the notification count is nonzero.
            if (square.HasNotification)
            {
                // The bubble image and the count label both go in cell 0, 0, so the label is drawn
                // over the bubble.
                Grid grid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };

                Image helpOrange = new Image
                {
                    Source = "Notification_bubble.png",
                    HorizontalOptions = LayoutOptions.Center,
                };
                
                // Waits synchronously for the count, and asks again below for the label text, so
                // the test and the shown number come from two separate calls.
                if(SharedNotificationHelper.GetLocalNotificationCount().Result != 0){
                    grid.Children.Add(helpOrange, 0, 0);
                    
                    Label warningLabel = new Label
                    {
                        Text = SharedNotificationHelper.GetLocalNotificationCount().Result.ToString(),
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = Color.FromHex("#FFFFFF"),
                        InputTransparent = true,
                    };
                    grid.Children.Add(warningLabel, 0, 0);
                    _layout.Children.Add(grid);
                }
                
            }

            Content = _layout;

            _layout.SizeChanged += LayoutSizeChanged;
        }

        private void LayoutSizeChanged(object sender, EventArgs e)
        {
            DisplayInfo info = DeviceDisplay.MainDisplayInfo;

            // Compares the main display's pixel area with App.DeviceWitdhHeight; for example, 1080
            // by 1920 gives 2073600. Any difference clears the icon padding.
            if (App.DeviceWitdhHeight != info.Width * info.Height)
                _iconImage.Padding = 0;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Unsubscribes when the view leaves its parent. On attach it removes the handler
            // before adding it, so repeated parent changes never subscribe it twice.
            if (Parent == null)
            {
                _iconImage.SizeChanged -= IconImageOnSizeChanged;
                return;
            }

            _iconImage.SizeChanged -= IconImageOnSizeChanged;
            _iconImage.SizeChanged += IconImageOnSizeChanged;
        }

        /// <summary>
        /// Forces the stack to recompute its layout on the main thread whenever the icon's size
        /// changes.
        /// </summary>
        private void IconImageOnSizeChanged(object sender, EventArgs eventArgs)
            => Device.BeginInvokeOnMainThread(() => _layout.ForceLayout());

        /// <summary>
        /// Settings the the size of each dashboard icon.
        /// </summary>
        public void SizeDashboardIcons()
        {
            // These paddings use the same values as the constructor and are copied onto the
            // icon's Padding.
            switch (App.SettingsInstance.GetValueOrDefault<string>("DashboardIconSize", DashboardIconSize.Medium))
            {
                case "Small":
                    IconPadding = App.IsPhone ? new Thickness(35, 0, 35, 0) : new Thickness(85, 0, 85, 0);
                    break;

                case "Medium":
                    IconPadding = App.IsPhone ? new Thickness(30, 0, 30, 0) : new Thickness(80, 0, 80, 0);
                    break;

                case "Large":
                    IconPadding = App.IsPhone ? new Thickness(25, 0, 25, 0) : new Thickness(75, 0, 75, 0);
                    break;

                default:
                    IconPadding = new Thickness(10, 10, 10, 0);
                    break;
            }

            _iconImage.Padding = IconPadding;
            // No name is passed, so PropertyChanged is raised with the caller's name,
            // SizeDashboardIcons.
            OnPropertyChanged();
        }
    }
}
