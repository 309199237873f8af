/*
 * Lets the page dial an emergency number when it is tapped: the tap logs a tracking event, asks
 * the device to call, and alerts if it cannot.
 */
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmergencyContactPage : ContentPage
    {
        public ICommand PhoneNumberTappedCommand { get; set; }

        public EmergencyContactPage()
        {
            InitializeComponent();

            PhoneNumberTappedCommand = new Command(async (phoneObj) =>
            {
                // The parameter packs the number and a label, for example "112_+_Police" splits
                // into ["112", "Police"]; at least two parts are needed.
                var objParts = phoneObj.ToString().Split(new string[] { "_+_" }, StringSplitOptions.RemoveEmptyEntries);

                await TrackingEventHelper.SaveTrackingEventAsync(nameof(EmergencyContactPage), objParts[1], ElementType.TapGestureRecognizer, objParts[0]);

                var phoneSet = await NetworkHelper.ToDevicePhoneAsync(objParts[0]);

                if (!phoneSet)
                {
                    await DisplayAlert("ERROR", "This device seems to be unable to make phone calls at this time.", "OK");
                }
            });

            // Set after the command is assigned, because the property raises no change
            // notification for bindings.
            BindingContext = this;
        }
    }
}
