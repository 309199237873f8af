using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using Xamarin.Forms;

namespace DALVINOR.MAP.Views
{
    /// <summary>
    /// Asks whether to get the latest copy of a document before the stored one is shown. The answer
    /// can be kept as the setting "GetLatest{document}Answer" (e.g. GetLatestLogbookAnswer). Sends
    /// "ModalGetAnswerAndDismiss" once answered, or "ModalCancelAll".
    /// </summary>
    public class ModalView : Frame
    {
        private readonly string _documentName;
        private readonly string _pageName;

        public readonly ModalViewModel ViewModel;

        public ModalView(string documentName, string pageName)
        {
            _documentName = documentName;
            _pageName = pageName;
            ViewModel = new ModalViewModel { LabelText = $"Get the latest {documentName}?" };

            var saveAnswerSwitch = new Switch { StyleId = "Remember my answer" };
            saveAnswerSwitch.Toggled += (sender, e) => ViewModel.SaveAnswerSetting = e.Value;

            var yesButton = new Button { Text = "Yes", StyleId = "Button_1" };
            yesButton.Clicked += (sender, e) => Answer(yesButton, true);
            var noButton = new Button { Text = "No", StyleId = "Button_2" };
            noButton.Clicked += (sender, e) => Answer(noButton, false);
            var cancelButton = new Button { Text = "Cancel", StyleId = "Button_3" };
            cancelButton.Clicked += async (sender, e) =>
            {
                await TrackingEventHelper.SaveTrackingEventAsync(_pageName, cancelButton.StyleId, ElementType.Button);
                MessagingCenter.Send(this, ConstantKeys.ModalCancelAll);
            };

            BackgroundColor = Color.White;
            Content = new StackLayout
            {
                Children =
                {
                    new Label { Text = ViewModel.LabelText },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { new Label { Text = "Remember my answer" }, saveAnswerSwitch }
                    },
                    yesButton,
                    noButton,
                    cancelButton
                }
            };
        }

        private async void Answer(Button button, bool getLatest)
        {
            ViewModel.GetLatestAnswer = getLatest;
            if (ViewModel.SaveAnswerSetting)
            {
                App.SettingsInstance.AddOrUpdateValue($"GetLatest{_documentName}Answer", getLatest);
            }

            await TrackingEventHelper.SaveTrackingEventAsync(_pageName, button.StyleId, ElementType.Button);
            MessagingCenter.Send(this, ConstantKeys.ModalGetAnswerAndDismiss);
        }
    }
}
