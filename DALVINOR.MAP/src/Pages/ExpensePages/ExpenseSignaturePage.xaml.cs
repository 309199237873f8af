/*
 * Lets the user draw a signature, choose its line color and pen width, clear it and save it.
 * Saving first checks storage-write permission, then shows an activity popup, takes the drawn
 * image as bytes from the drawing view and hands them to the view model to store. A toast follows
 * on success, an alert on failure. The drawing areas are resized to the page's width and to a
 * share of its height each time the page's size changes.
 */
using System;

using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpenseSignaturePage : BaseContentPage
    {
        // Fields
        //*******
        private readonly bool _exitAfterSave;
        /// <summary>
        /// Set just before the drawing is read for saving and cleared after either save outcome, so
        /// it is true only while a save is running.
        /// </summary>
        private bool _isSaveInProgress;
        private readonly ExpenseSignatureViewModel _viewModel;

        // Constructor
        //*************
        public ExpenseSignaturePage(bool exitAfterSave = true)
        {
            InitializeComponent();

            _viewModel = new ExpenseSignatureViewModel();
            // Defaults to true; when true, a successful save sends a navigation message to the
            // dashboard.
            _exitAfterSave = exitAfterSave;
        }

        // Event Handlers
        //***************

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Called once with null arguments, which the handler ignores, so sizes apply before
            // any SizeChanged event fires; the handler is detached in OnDisappearing so repeated
            // appearances don't attach it twice.
            OnSizeChanged(null, null);
            SizeChanged += OnSizeChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            SizeChanged -= OnSizeChanged;
        }

        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            SignatureLineContentView.WidthRequest = Width;
            ImageWithTouchContentView.WidthRequest = Width;

            // Phones give each area 25% of the page height and other devices 20%, so an
            // 800-unit-high page gives 200 on a phone and 160 otherwise.
            if (App.IsPhone)
            {
                SignatureLineContentView.HeightRequest = Height * .25;
                ImageWithTouchContentView.HeightRequest = Height * .25;
            }
            else
            {
                SignatureLineContentView.HeightRequest = Height * .20;
                ImageWithTouchContentView.HeightRequest = Height * .20;
            }
        }

        private void OnLineColorButtonClicked(object sender, EventArgs e)
        {
            // Each color button's background color is the line color it selects.
            ImageWithTouch.CurrentLineColor = ((Button)sender).BackgroundColor;
        }

        private void OnPenWidthChanged(object sender, ValueChangedEventArgs e)
        {
            // The slider's new value becomes the pen width unchanged.
            ImageWithTouch.CurrentPenWidth = e.NewValue;
        }

        private async void OnClearButtonClicked(object sender, EventArgs e)
        {
            if (_isSaveInProgress)
            {
                await DisplayAlert("ERROR", "Your signature is already in the process of being saved.", "OK");
            }

            ImageWithTouch.ClearViewAction.Invoke();
            ForceLayout();
        }

        private async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            if (_isSaveInProgress)
            {
                await DisplayAlert("ERROR", "Your signature is already in the process of being saved.", "OK");
            }

            bool permissionGranted = false;
            try
            {
                permissionGranted = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
            }
            catch (Exception)
            {
            }

            // If the permission check returns false or throws, the click does nothing further.
            if (permissionGranted)
            {
                //show activity indicator until save completes then display message

                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.ShowIndicatorPopup();
                });

                _isSaveInProgress = true;
                _viewModel.SignatureBytes = ImageWithTouch.SaveViewAction.Invoke();

                // Null or empty bytes skip the view model save entirely and take the error branch.
                if (_viewModel.SignatureBytes != null && _viewModel.SignatureBytes.Length > 0 && _viewModel.SaveSignatureImageAsync()) // save succeeded
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityPopup.DismissPopup();
                    });

                    App.SuccessToastConfig.Message = "Your signature has been saved successfully.";
                    UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                    if (_exitAfterSave)
                    {
                        // The message goes through MessagingCenter under the "Dashboard" key as a
                        // new navigation.
                        MessagingCenter.Send(new NavMessage { Page = "Dashboard", ViewType = NavMessage.Type.NewNavigation }, "Dashboard");
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityPopup.DismissPopup();
                    });

                    await DisplayAlert("ERROR", "An unknown error occurred while attempting to save your signature. Try again and contact the IT Help Desk if the problem persists.", "OK");
                }

                _isSaveInProgress = false;
            }
        }
    }
}
