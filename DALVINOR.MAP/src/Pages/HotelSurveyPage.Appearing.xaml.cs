/*
 * Runs the hotel survey page's appearing sequence. It checks whether the view model's answered
 * survey is among the app's currently displayed surveys. If it is, the page wires its handlers,
 * refetches questions and answers for a New survey, fills the view, reveals non-empty comment
 * fields, saves the survey and unschedules it. If it is not, the page animates in and then pops
 * itself off the modal stack.
 */
using System;
using System.Linq;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Data.ViewModels;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    public partial class HotelSurveyPage : ContentPage
    {
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Stays false until the save at the end of the viewing branch completes, so it only
            // turns true after a full fill-and-save pass.
            _infoFilled = false;

            // Calls the handler directly with null arguments so sizing is applied once before the
            // handler is subscribed below.
            OnSizeChanged(null, null);

            // Any returns false for an empty list, which sends the page straight to the closing
            // path below.
            var wasViewingAnswers = App.CurrentlyDisplayedSurveys.Any(x =>
                x.NotificationId == _viewModel.AnsweredSurvey.NotificationId);

            if (wasViewingAnswers)
            {
                SizeChanged += OnSizeChanged;
                _answerListView.ItemSelected += DisableItemSelected;
                _okButton.Clicked += OnAnswerListOkButtonClicked;

                // get the answer passed through the view model
                var answeredSurvey = _viewModel.AnsweredSurvey;

                if (answeredSurvey.Status == HotelTransportAnsweredSurvey.HotelTransSurveyStatus.New)
                {
                    // These answers are captured before the refetch because the survey object is
                    // replaced below, and they are carried into the new one.
                    var cityCodeAnswer = answeredSurvey.CityCodeAnswer;
                    var hotelNameAnswer = answeredSurvey.HotelNameAnswer;
                    var layoverDateAnswer = answeredSurvey.LayoverDateAnswer;
                    var departureDateTime = answeredSurvey.DepartureDateTime;

                    // get the questions and answers from the _viewModel so that we have them in local scope first
                    var previousResponse = await _viewModel.GetHotelTransportInfoQuestionsAndAnswersAsync();

                    if (string.IsNullOrEmpty(_viewModel.ValidationErrors) == false)
                    {
                        // Trim removes periods at both ends, so "Bad input." becomes "Bad input.
                        // Showing previously saved data." with no doubled period.
                        await DisplayAlert("ERROR", $"{_viewModel.ValidationErrors.Trim(new[] { '.' })}. Showing previously saved data.", "OK");
                    }

                    // re-assign the models questions and answers as the questions and answers we fetched need to
                    // be the ones we passed
                    _viewModel.QuestionsAndAnswers = previousResponse;

                    // Rebuilt from the fetched questions. It keeps the old Id, takes
                    // NotificationId from the view model and forces the status to New.
                    answeredSurvey = new HotelTransportAnsweredSurvey(previousResponse, cityCodeAnswer, hotelNameAnswer, layoverDateAnswer, departureDateTime)
                    {
                        Id = _viewModel.AnsweredSurvey.Id,
                        Status = HotelTransportAnsweredSurvey.HotelTransSurveyStatus.New,
                        NotificationId = _viewModel.NotificationId
                    };
                };

                // Stays null on success and is set only in the catch, so the alert below appears
                // only after a failed fill.
                string pollyRetryExpMessage = null;

                try
                {
                    // fill all the info with the data
                    await _viewModel.FillInfoAsync(answeredSurvey);
                }
                catch (Exception exception)
                {
                    // something happend trying to copy the data from the model to the xaml
                    Crashes.TrackError(exception);

                    pollyRetryExpMessage = exception.GetInnerExceptionsForDebugOrQa(
                        "An error occurred while attempting to parse survey data.",
                        "Contact the IT Help Desk if the problem persists.");
                }

                if (string.IsNullOrEmpty(pollyRetryExpMessage) == false)
                {
                    await DisplayAlert("ERROR", pollyRetryExpMessage, "OK");
                }

                // Each comment field is revealed only when its stored answer has text.
                if (string.IsNullOrEmpty(answeredSurvey.HotelCommentAnswer) == false)
                {
                    await ShowCommentFieldAsync(HiddenHotelCommentContentView, HotelCommentEntry, HotelCommentEditor, HotelCharacterCountLabel, false);
                }
                if (string.IsNullOrEmpty(answeredSurvey.TransportToCommentAnswer) == false)
                {
                    await ShowCommentFieldAsync(HiddenTransportToCommentContentView, TransportToCommentEntry, TransportToCommentEditor, TransportToCharacterCountLabel, false);
                }
                if (string.IsNullOrEmpty(answeredSurvey.TransportFromCommentAnswer) == false)
                {
                    await ShowCommentFieldAsync(HiddenTransportFromCommentContentView, TransportFromCommentEntry, TransportFromCommentEditor, TransportFromCharacterCountLabel, false);
                }


                // The save runs even when filling failed, using whichever survey object was built
                // above.
                await _viewModel.SaveHotelTransAnsweredAsync(answeredSurvey);
                _infoFilled = true;

                _viewModel.UnscheduleSurvey(answeredSurvey.Id);
            }

            // Dismissal is posted to the main thread, so it may run after the animation starts.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

            await AnimateAsync(true); // show whole content

            if (wasViewingAnswers == false)
            {
                // Popping happens only after the content animation has finished.
                await Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// None is 11 rather than 0, so a default value of this enum is HotelRatingAnswers, not
        /// None.
        /// </summary>
        private enum AnswerBeingShown
        {
            HotelRatingAnswers = 0,
            HotelRatingGreenRectangleAnswers = 1,
            HotelRatingWhiteRectangleAnswers = 2,
            HotelRatingYellowRectangleAnswers = 3,
            HotelRatingRedRectangleAnswers = 4,
            TransportToGreenCircleAnswers = 5,
            TransportToYellowCircleAnswers = 6,
            TransportToRedCircleAnswers = 7,
            TransportFromGreenCircleAnswers = 8,
            TransportFromYellowCircleAnswers = 9,
            TransportFromRedCircleAnswers = 10,
            None = 11,
        }
    }
}
