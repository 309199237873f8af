/*
 * Handles the user actions of the hotel and transport survey page: page sizing, the answer-list
 * popup, the comment fields and the three ways out (cancel, remind later, submit). Each way out
 * asks for confirmation and works through _viewModel to save, submit or delete the survey. It then
 * removes the survey from App.CurrentlyDisplayedSurveys, records a tracking event, shrinks the
 * three section grids with AnimateAsync(false) and pops the modal page. Whether the answer popup
 * is open is kept in _currentAnswersBeingShown: OnSizeChanged rebuilds the popup while it is not
 * None, and the OK handler closes it and resets it. The OK, remind-later and submit handlers do
 * nothing while _infoFilled is false.
 */
using DALVINOR.MAP.Helpers.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Core;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Helpers;

namespace DALVINOR.MAP.Pages
{
    public partial class HotelSurveyPage
    {
        /// <summary>
        /// Returning true consumes the hardware back press, so the back button does not close this
        /// modal page; the cancel, remind-later and submit handlers leave it through PopModalAsync.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaches the size, list-selection and OK handlers so the page stops reacting once it
            // is gone, then dismisses any popup still open on the main thread.
            SizeChanged -= OnSizeChanged;
            _answerListView.ItemSelected -= DisableItemSelected;
            _okButton.Clicked -= OnAnswerListOkButtonClicked;

            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }

        void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            // A square page counts as portrait, since only a strictly greater width means
            // landscape.
            var isLandscape = Width > Height;

            _answerListViewFrame.HeightRequest = Height * 0.7;

            double imageHeight, topBottomHeight;

            // Sizes are fractions of the page, larger on phones. For example, a phone in portrait
            // at 400 by 800 gets imageHeight 80, topBottomHeight 80 and an answer list 320 wide.
            if (App.IsPhone)
            {
                imageHeight = isLandscape ? Width * .15 : Width * .2;
                topBottomHeight = isLandscape ? Height * 0.2 : Height * 0.1;
                _answerListView.WidthRequest = Width * 0.8;
            }
            else
            {
                imageHeight = isLandscape ? Width * .1 : Width * .15;
                topBottomHeight = isLandscape ? Height * 0.15 : Height * 0.05;
                _answerListView.WidthRequest = Width * 0.6;
            }

            // The open popup is dismissed and shown again with constraints for the new Width and
            // Height, so it keeps covering the whole page after a resize or rotation.
            if (_currentAnswersBeingShown != AnswerBeingShown.None)
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                    ActivityPopup.ShowCustomPopup(_popupBackground, Constraint.Constant(0),
                        Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                });


            // All five colour rectangles share the one computed height.
            GreenHotelRatingRectangle.HeightRequest = RedHotelRatingRectangle.HeightRequest =
                WhiteHotelRatingRectangle.HeightRequest = YellowHotelRatingRectangle.HeightRequest =
                GeneralHotelRectangle.HeightRequest = topBottomHeight;

            // Each circle gets the same width and height, imageHeight, so it stays round.
            GreenTransportToCircle.WidthRequest = GreenTransportToCircle.HeightRequest =
                YellowTransportToCircle.WidthRequest = YellowTransportToCircle.HeightRequest =
                RedTransportToCircle.WidthRequest = RedTransportToCircle.HeightRequest =
                GreenTransportFromCircle.WidthRequest = GreenTransportFromCircle.HeightRequest =
                YellowTransportFromCircle.WidthRequest = YellowTransportFromCircle.HeightRequest =
                RedTransportFromCircle.WidthRequest = RedTransportFromCircle.HeightRequest = imageHeight;
        }

        void OnAnswerListOkButtonClicked(object sender, EventArgs eventArgs)
        {
            if (!_infoFilled)
                return;

            var animationButton = (Button)sender;
            // The press animation (scale to 0.8, then back to 1) runs only when DisplayHelper
            // yields a length and no ScaleTo is already running on the button, so rapid taps don't
            // stack animations. The popup is dismissed below either way.
            if (DisplayHelper.ConvertToAnimationLength(100, out var animationLength) &&
                !animationButton.AnimationIsRunning("ScaleTo"))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await animationButton.ScaleTo(0.8, animationLength, Easing.CubicInOut);
                    await animationButton.ScaleTo(1, animationLength, Easing.CubicInOut);
                });
            }

            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

            // Resetting to None stops OnSizeChanged from reopening the popup, then the main
            // sections are shown again.
            _currentAnswersBeingShown = AnswerBeingShown.None;
            ToggelHotelSections(false);
        }

        /// <summary>
        /// Shows either the rating section or the hotel and transport sections with their
        /// separators, never both; the submit button is visible only with the main sections.
        /// </summary>
        void ToggelHotelSections(bool isRatingSectionVisible)
        {
            if (isRatingSectionVisible)
            {
                RootHotelRatingGrid.IsVisible = true;

                //Hide everything else
                RootHotelGrid.IsVisible = false;
                HotelSeparator.IsVisible = false;
                RootTransportToGrid.IsVisible = false;
                TransToSeparator.IsVisible = false;
                RootTransportFromGrid.IsVisible = false;

                SubmitButton.IsVisible = false;
            }
            else
            {
                RootHotelRatingGrid.IsVisible = false;

                RootHotelGrid.IsVisible = true;
                HotelSeparator.IsVisible = true;
                RootTransportToGrid.IsVisible = true;
                TransToSeparator.IsVisible = true;
                RootTransportFromGrid.IsVisible = true;

                SubmitButton.IsVisible = true;
            }
        }

        /// <summary>
        /// Unlike the other exit handlers, this one does not wait for _infoFilled. If the cancel
        /// notification fails, the page stays open and an error is shown only when ValidationErrors
        /// has text.
        /// </summary>
        async void OnCancelClicked(object sender, EventArgs e)
        {
            var executeCancelSurvey = await DisplayAlert("CANCEL",
                "Are you sure that you want to cancel out of the survey? You will not be able to take this survey again if you cancel.",
                "Yes", "No");

            if (!executeCancelSurvey)
                return;

            var success = await _viewModel.CancelSurveyNotificationAsync(_viewModel.AnsweredSurvey);

            if (!success)
            {
                if (!string.IsNullOrEmpty(_viewModel.ValidationErrors))
                    await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");
                return;
            }

            // Runs only after the cancel notification succeeded: the local survey is deleted and
            // unscheduled, then its remote notification is removed.
            await _viewModel.DeleteAndUnscheduleSurveyAsync(_viewModel.AnsweredSurvey, true);

            await _viewModel.DeleteHotelSurveyRemoteNotification();

            // The displayed survey is matched by Id; if it is not in the list, nothing is removed.
            var survey = App.CurrentlyDisplayedSurveys.FirstOrDefault(x => x.Id == _viewModel.AnsweredSurvey.Id);
            if (survey != null)
                App.CurrentlyDisplayedSurveys.Remove(survey);

            // The sender's StyleId names the button in the tracking event, which is saved only on
            // the successful path.
            await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, ((Element)sender).StyleId, ElementType.Button);

            await AnimateAsync(false);

            await Navigation.PopModalAsync();
        }

        async void OnRemindMeLaterClicked(object sender, EventArgs e)
        {
            if (!_infoFilled)
                return;

            // The settings are read only to show the current remind-later interval in the prompt.
            var generalSettings = await GeneralSettingsRepository.Instance.GetAsync();

            var continueWithReminder = await DisplayAlert("REMIND LATER",
                $"Are you sure that you want to temporarily minimize the survey? The survey will prompt you again in {generalSettings.HotelSurveyRemindLaterMinutes} minutes. This can be changed from the General Settings page.", "Yes",
                "No");

            if (!continueWithReminder)
                return;

            // Copies every current selection and comment into AnsweredSurvey with status
            // RemindLater, so the partly answered survey is saved as it stands. The three colour
            // answers are stored as the upper-cased ToString of each clicked value.
            _viewModel.AnsweredSurvey.Status = HotelTransportAnsweredSurvey.HotelTransSurveyStatus.RemindLater;
            _viewModel.AnsweredSurvey.HotelRatingDisplayAnswer = _viewModel.SelectedHotelRatingDisplayAnswer;
            _viewModel.AnsweredSurvey.HotelRatingAnswer = _viewModel.SelectedHotelRatingAnswer;
            _viewModel.AnsweredSurvey.HotelColorAnswer =
                _viewModel.HotelRectangleClicked.ToString().ToUpperInvariant();
            _viewModel.AnsweredSurvey.TransportToColorAnswer =
                _viewModel.TransportToCircleClicked.ToString().ToUpperInvariant();
            _viewModel.AnsweredSurvey.TransportFromColorAnswer =
                _viewModel.TransportFromCircleClicked.ToString().ToUpperInvariant();
            _viewModel.AnsweredSurvey.HotelEvalAnswer = _viewModel.SelectedHotelRatingRectangleAnswer;
            _viewModel.AnsweredSurvey.TransportToEvalAnswer = _viewModel.SelectedTransportToCircleAnswer;
            _viewModel.AnsweredSurvey.TransportFromEvalAnswer = _viewModel.SelectedTransportFromCircleAnswer;
            _viewModel.AnsweredSurvey.HotelCommentAnswer = _viewModel.HotelComment;
            _viewModel.AnsweredSurvey.TransportToCommentAnswer = _viewModel.TransportToComment;
            _viewModel.AnsweredSurvey.TransportFromCommentAnswer = _viewModel.TransportFromComment;

            _viewModel.AnsweredSurvey.NotificationId = _viewModel.NotificationId;

            // The reminder time is recorded in UTC.
            _viewModel.AnsweredSurvey.LastRemindedDateTime = DateTime.UtcNow;

            // Existing remind-later entries for this survey Id are deleted before the new entry is
            // saved and its notification rescheduled.
            await _viewModel.DeleteAndUnscheduleAllRemindLaterSurveysAsync(_viewModel.AnsweredSurvey.Id);

            await _viewModel.SaveHotelTransAnsweredAsync(_viewModel.AnsweredSurvey);

            // A non-empty result is an error message. The page then stays open, although the
            // survey has already been saved with RemindLater status.
            var result = await _viewModel.RescheduleHotelNotificationAsync(_viewModel.AnsweredSurvey);

            if (!string.IsNullOrEmpty(result))
            {
                await DisplayAlert("ERROR", result, "OK");
                return;
            }

            else
            {
                await _viewModel.DeleteHotelSurveyRemoteNotification();

                var survey = App.CurrentlyDisplayedSurveys.FirstOrDefault(surv =>
                    surv.Id == _viewModel.AnsweredSurvey.Id);

                if (survey != null)
                    App.CurrentlyDisplayedSurveys.Remove(survey);
            }

            await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, ((Element)sender).StyleId, ElementType.Button);

            await AnimateAsync(false);

            await Navigation.PopModalAsync();
        }

        async void OnSubmitClicked(object sender, EventArgs e)
        {
            if (!_infoFilled)
                return;

            // CanSubmitSurvey returns null when the survey can be sent, otherwise the message to
            // show.
            var errors = _viewModel.CanSubmitSurvey();
            if (errors != null)
            {
                await DisplayAlert("ERROR", errors, "OK");
                return;
            }

            var continueToSubmit = await DisplayAlert("SUBMIT", "Are you sure that you want to submit the survey?",
                "Yes", "No");

            if (!continueToSubmit)
                return;

            // The busy indicator stays up during the submit request and is dismissed on both
            // outcomes.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

            await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, ((Element)sender).StyleId, ElementType.Button);

            // A Cancel toolbar item is added only if none exists, so repeated submits don't add
            // duplicates. Its command calls CancelSurveySubmissionRequest while SubmitSurveyAsync
            // is running.
            if (ToolbarItems.All(item => item.Text != "Cancel"))
            {
                ToolbarItems.Add(new ToolbarItem()
                {
                    Text = "Cancel",
                    Command = new Command(() => { _viewModel.CancelSurveySubmissionRequest(); })
                });
            }

            var cancelItem = ToolbarItems.FirstOrDefault(item => item.Text == "Cancel");

            // On failure the Cancel item is removed, the error is shown and the indicator is
            // dismissed, leaving the survey open for another try.
            if (!(await _viewModel.SubmitSurveyAsync()))
            {
                if (cancelItem != null)
                    ToolbarItems.Remove(cancelItem);
                await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");
                Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                return;
            }

            if (cancelItem != null)
                ToolbarItems.Remove(cancelItem);

            await _viewModel.DeleteAndUnscheduleSurveyAsync(_viewModel.AnsweredSurvey, true);

            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

            var survey = App.CurrentlyDisplayedSurveys.FirstOrDefault(surv => surv.Id == _viewModel.AnsweredSurvey.Id);

            await _viewModel.DeleteHotelSurveyRemoteNotification();

            if (survey != null)
                App.CurrentlyDisplayedSurveys.Remove(survey);

            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

            await AnimateAsync(false);

            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Maps a rating answer shaped like "N - text" to a colour by its leading number: above 4
        /// gives SuccessColor, 3 or 4 gives WarningColor, and lower values give DalvinorRedColor.
        /// "5 - x" is success and "3 - x" is warning. "4 - " is blue, because RemoveEmptyEntries
        /// leaves a single part; text with no " - " or with a non-numeric prefix is also blue.
        /// </summary>
        static Color ChangeRatingAnswerToColor(string answer)
        {
            if (!answer.Contains(" - ")) return ConstantColors.DalvinorBlueOpaqueColor;

            var split = answer.Split(new[] { " - " }, StringSplitOptions.RemoveEmptyEntries);

            if (split.Length <= 1 || !int.TryParse(split[0], out var answerNumericValue))
                return ConstantColors.DalvinorBlueOpaqueColor;

            return answerNumericValue > 4 ? ConstantColors.SuccessColor :
                answerNumericValue > 2 ? ConstantColors.WarningColor : ConstantColors.DalvinorRedColor;
        }

        /// <summary>
        /// After a fixed 250 ms delay the three section grids scale to 1 when opening or to 0 when
        /// closing. If no animation length is available or any grid is already scaling, the final
        /// scale is set at once instead. Opening is dispatched to the main thread without being
        /// awaited; closing is awaited, so callers pop the page only after the grids have shrunk.
        /// </summary>
        async Task AnimateAsync(bool opening)
        {
            var easing = Easing.CubicInOut;
            var scale = opening ? 1 : 0;

            await Task.Delay(250);

            if (!DisplayHelper.ConvertToAnimationLength(200, out var animationLength) || RootHotelGrid.AnimationIsRunning("ScaleTo") ||
                RootTransportToGrid.AnimationIsRunning("ScaleTo") || RootTransportFromGrid.AnimationIsRunning("ScaleTo"))
            {
                RootHotelGrid.Scale = RootTransportToGrid.Scale = RootTransportFromGrid.Scale = scale;
                return;
            }

            if (opening)
            {
                Device.BeginInvokeOnMainThread(async () => await Task.WhenAll(
                    RootHotelGrid.ScaleTo(1, animationLength, easing),
                    RootTransportToGrid.ScaleTo(1, animationLength, easing),
                    RootTransportFromGrid.ScaleTo(1, animationLength, easing)
                ));
            }
            else
            {
                await Task.WhenAll(
                    RootHotelGrid.ScaleTo(0, animationLength, easing),
                    RootTransportToGrid.ScaleTo(0, animationLength, easing),
                    RootTransportFromGrid.ScaleTo(0, animationLength, easing)
                );
            }
        }

        /// <summary>
        /// Clearing the selection keeps the answer list from holding a highlighted row.
        /// </summary>
        void DisableItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            _answerListView.SelectedItem = null;
        }

        /// <summary>
        /// Swaps the placeholder ContentView and the disabled Entry for the editor and its
        /// character counter, with an editor height of 50 on phones and 75 otherwise. When setFocus
        /// is true, focus is requested after a 100 ms delay that follows the visibility change.
        /// </summary>
        static async Task ShowCommentFieldAsync(ContentView hiddenContentView, Entry disabledEntry,
            Editor expandingEditor, Label characterCountLabel, bool setFocus)
        {
            hiddenContentView.IsVisible = false;
            disabledEntry.IsVisible = false;
            expandingEditor.IsVisible = true;
            characterCountLabel.IsVisible = true;
            expandingEditor.HeightRequest = App.IsPhone ? 50 : 75;
            if (!setFocus)
                return;
            await Task.Delay(100);
            expandingEditor.Focus();
        }
    }
}
