using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Logging;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// Hotel/transport surveys. Instance does the app-wide work that start, resume and coming back
    /// online call: removing duplicate surveys and sending the answers and cancellations that are
    /// still waiting to go. A page's own instance holds one survey's questions and answers.
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public partial class HotelTransportSurveyViewModel : ViewModelBase
    {
        private static HotelTransportSurveyViewModel _instance;

        private readonly IHotelTransSurveyServices _hotelTransSurveyServices;

        private string _selectedHotelRatingDisplayAnswer;
        private string _selectedHotelRatingRectangleAnswer;
        private string _selectedTransportToCircleAnswer;
        private string _selectedTransportFromCircleAnswer;
        private RectangleColors _hotelRectangleClicked;
        private CircleColors _transportToCircleClicked;
        private CircleColors _transportFromCircleClicked;
        private string _hotelComment;
        private string _transportToComment;
        private string _transportFromComment;

        /// <summary>
        /// The tile picked for the hotel; its name is sent upper-cased as the hotel colour.
        /// </summary>
        public enum RectangleColors
        {
            None,
            Green,
            White,
            Yellow,
            Red,
        }

        public enum CircleColors
        {
            None,
            Green,
            Yellow,
            Red,
        }

        public HotelTransportAnsweredSurvey AnsweredSurvey { get; private set; }
        public HotelTransportSurveyQuestionsAndAnswers QuestionsAndAnswers { get; set; }
        public int? NotificationId { get; }
        public string ValidationErrors { get; private set; }

        public List<string> HotelRatingDisplayAnswers { get; private set; }
        public List<string> HotelRatingAnswers { get; private set; }
        public List<string> HotelGreenAnswers { get; private set; }
        public List<string> HotelYellowAnswers { get; private set; }
        public List<string> HotelRedAnswers { get; private set; }
        public List<string> TransportToGreenAnswers { get; private set; }
        public List<string> TransportToYellowAnswers { get; private set; }
        public List<string> TransportToRedAnswers { get; private set; }
        public List<string> TransportFromGreenAnswers { get; private set; }
        public List<string> TransportFromYellowAnswers { get; private set; }
        public List<string> TransportFromRedAnswers { get; private set; }

        /// <summary>
        /// The highlighted row of each answer list, so a new pick can clear the old one.
        /// </summary>
        public ViewCell SelectedRatingViewCell { get; set; }
        public ViewCell SelectedGreenHotelRectangleViewCell { get; set; }
        public ViewCell SelectedYellowHotelRectangleViewCell { get; set; }
        public ViewCell SelectedRedHotelRectangleViewCell { get; set; }
        public ViewCell SelectedGreenTransportToViewCell { get; set; }
        public ViewCell SelectedYellowTransportToViewCell { get; set; }
        public ViewCell SelectedRedTransportToViewCell { get; set; }
        public ViewCell SelectedGreenTransportFromViewCell { get; set; }
        public ViewCell SelectedYellowTransportFromViewCell { get; set; }
        public ViewCell SelectedRedTransportFromViewCell { get; set; }

        /// <summary>
        /// The numeric rating sent ("10" … "1"); SelectedHotelRatingDisplayAnswer is its label.
        /// </summary>
        public string SelectedHotelRatingAnswer { get; set; }

        public string SelectedHotelRatingDisplayAnswer
        {
            get => _selectedHotelRatingDisplayAnswer;
            set { _selectedHotelRatingDisplayAnswer = value; OnPropertyChanged(); }
        }

        public string SelectedHotelRatingRectangleAnswer
        {
            get => _selectedHotelRatingRectangleAnswer;
            set { _selectedHotelRatingRectangleAnswer = value; OnPropertyChanged(); }
        }

        public string SelectedTransportToCircleAnswer
        {
            get => _selectedTransportToCircleAnswer;
            set { _selectedTransportToCircleAnswer = value; OnPropertyChanged(); }
        }

        public string SelectedTransportFromCircleAnswer
        {
            get => _selectedTransportFromCircleAnswer;
            set { _selectedTransportFromCircleAnswer = value; OnPropertyChanged(); }
        }

        public RectangleColors HotelRectangleClicked
        {
            get => _hotelRectangleClicked;
            set { _hotelRectangleClicked = value; OnPropertyChanged(); OnPropertyChanged(nameof(HotelColor)); }
        }

        public CircleColors TransportToCircleClicked
        {
            get => _transportToCircleClicked;
            set { _transportToCircleClicked = value; OnPropertyChanged(); OnPropertyChanged(nameof(TransportToColor)); }
        }

        public CircleColors TransportFromCircleClicked
        {
            get => _transportFromCircleClicked;
            set { _transportFromCircleClicked = value; OnPropertyChanged(); OnPropertyChanged(nameof(TransportFromColor)); }
        }

        public Color HotelColor => ToColor(HotelRectangleClicked.ToString());
        public Color TransportToColor => ToColor(TransportToCircleClicked.ToString());
        public Color TransportFromColor => ToColor(TransportFromCircleClicked.ToString());

        public string HotelComment
        {
            get => _hotelComment;
            set { _hotelComment = value; OnPropertyChanged(); OnPropertyChanged(nameof(HotelCommentCount)); }
        }

        public string TransportToComment
        {
            get => _transportToComment;
            set { _transportToComment = value; OnPropertyChanged(); OnPropertyChanged(nameof(TransportToCommentCount)); }
        }

        public string TransportFromComment
        {
            get => _transportFromComment;
            set { _transportFromComment = value; OnPropertyChanged(); OnPropertyChanged(nameof(TransportFromCommentCount)); }
        }

        public string HotelCommentCount => $"{HotelComment?.Length ?? 0}/{ConstantHotelTransportSurveyValues.CommentCharacterMax}";
        public string TransportToCommentCount => $"{TransportToComment?.Length ?? 0}/{ConstantHotelTransportSurveyValues.CommentCharacterMax}";
        public string TransportFromCommentCount => $"{TransportFromComment?.Length ?? 0}/{ConstantHotelTransportSurveyValues.CommentCharacterMax}";

        public static HotelTransportSurveyViewModel Instance => _instance ?? (_instance = new HotelTransportSurveyViewModel(new HotelTransSurveyServices()));

        private HotelTransportSurveyViewModel(IHotelTransSurveyServices hotelTransSurveyServices)
        {
            _hotelTransSurveyServices = hotelTransSurveyServices;
        }

        public HotelTransportSurveyViewModel(HotelTransportAnsweredSurvey answeredSurvey, RemoteNotification hotelSurveyRemoteNotification) : this(new HotelTransSurveyServices())
        {
            AnsweredSurvey = answeredSurvey;
            NotificationId = answeredSurvey.NotificationId;
        }

        /// <summary>
        /// Keeps one answered survey per notification, the first stored.
        /// </summary>
        public async Task DeleteDuplicateSurveysAsync()
        {
            var surveys = await App.HotelTransAnsweredSurveyRepo.AllAsync();
            var duplicates = surveys.Where(survey => survey.NotificationId != null)
                .GroupBy(survey => survey.NotificationId)
                .SelectMany(group => group.OrderBy(survey => survey.Id).Skip(1));

            foreach (var duplicate in duplicates)
            {
                await App.HotelTransAnsweredSurveyRepo.DeleteAsync(duplicate);
            }
        }

        /// <summary>
        /// Sends the answers stored while they could not be sent; each sent one is deleted, each
        /// failure counted in its RetryCount.
        /// </summary>
        public async Task ProcessPendingAnsweredHotelSurveysAsync()
        {
            foreach (var answers in await App.HotelTransAnsweredDtoSurveyRepo.AllAsync())
            {
                answers.QuestionAnswerDict = answers.QuestionAnswerDict ?? JsonConvert.DeserializeObject<List<HotelTransportSurveyDebriefQuestionAnswerDict>>(answers.QuestionAnswerDictJson ?? "[]");
                var result = await _hotelTransSurveyServices.SendHotelSurveyDebriefAsync(answers, default);
                if (result.Result)
                {
                    await App.HotelTransAnsweredDtoSurveyRepo.DeleteAsync(answers);
                }
                else
                {
                    Logger.Instance.Info(() => $"Pending hotel survey {answers.Id} not sent: {result.ValidationErrors}");
                    answers.RetryCount++;
                    await App.HotelTransAnsweredDtoSurveyRepo.UpdateAsync(answers);
                }
            }
        }

        /// <summary>
        /// Sends the survey cancellations stored while they could not be sent; each sent one is
        /// deleted.
        /// </summary>
        public async Task ProcessPendingHotelTransCanceledSurveysAsync()
        {
            foreach (var canceled in await App.HotelTransSurveyCanceledNotifRepo.AllAsync())
            {
                var result = await _hotelTransSurveyServices.CancelHotelSurveyNotificationAsync(canceled.NotificationId, default);
                if (result.Result)
                {
                    await App.HotelTransSurveyCanceledNotifRepo.DeleteAsync(canceled);
                }
            }
        }

        /// <summary>
        /// The stored question set, replaced by the latest one from the server at most once in
        /// HotelTransQuesAnswerRequestLimit. When the server can't be asked, ValidationErrors says
        /// why and the stored set is returned.
        /// </summary>
        public async Task<HotelTransportSurveyQuestionsAndAnswers> GetHotelTransportInfoQuestionsAndAnswersAsync()
        {
            ValidationErrors = null;

            // A new hard-coded version replaces whatever was stored.
            var questionsAndAnswers = (await App.HotelTransSurveyQuestionsAndAnswersRepo.AllAsync()).LastOrDefault();
            if (questionsAndAnswers == null || App.SettingsInstance.GetValueOrDefault(ConstantKeys.HotelTransportSurveyHardcodedVersionKey, 0) != ConstantHotelTransportSurveyValues.HotelSurveyHardcodedVersion)
            {
                questionsAndAnswers = await SaveQuestionsAndAnswersAsync(HotelTransportSurveyQuestionsAndAnswers.GetHardCodedVersion());
                App.SettingsInstance.AddOrUpdateValue(ConstantKeys.HotelTransportSurveyHardcodedVersionKey, ConstantHotelTransportSurveyValues.HotelSurveyHardcodedVersion);
            }

            var lastRequest = App.SettingsInstance.GetValueOrDefault(ConstantKeys.HotelTransportSurveyQuesAnswerTimeoutKey, DateTime.MinValue);
            if (DateTime.UtcNow - lastRequest < ConstantHotelTransportSurveyValues.HotelTransQuesAnswerRequestLimit)
            {
                return questionsAndAnswers;
            }

            ResetCancelTokenSource();
            var result = await _hotelTransSurveyServices.GetHotelTransSurveyInfoAsync(questionsAndAnswers.DebriefId, questionsAndAnswers.VersionNumber.ToString(), CancelTokenSource.Token);
            if (!result.Result)
            {
                ValidationErrors = result.ValidationErrors;
                return questionsAndAnswers;
            }

            var debrief = JsonConvert.DeserializeObject<HotelTransportSurveyDebriefDto>(result.JsonResponse);
            if (!debrief.Found)
            {
                ValidationErrors = debrief.ErrorMessage;
                return questionsAndAnswers;
            }

            App.SettingsInstance.AddOrUpdateValue(ConstantKeys.HotelTransportSurveyQuesAnswerTimeoutKey, DateTime.UtcNow);
            return await SaveQuestionsAndAnswersAsync(debrief.ToSurveyQuestionAnswer());
        }

        /// <summary>
        /// Shows the survey's answer lists and its answers so far. A prefilled survey carries no
        /// questions yet: it gets the current question set and becomes New.
        /// </summary>
        public async Task FillInfoAsync(HotelTransportAnsweredSurvey answeredSurvey)
        {
            if (answeredSurvey.DebriefId == Guid.Empty)
            {
                QuestionsAndAnswers = await GetHotelTransportInfoQuestionsAndAnswersAsync();
                foreach (var property in typeof(HotelTransportSurveyQuestionsAndAnswers).GetProperties().Where(property => property.Name != nameof(HotelTransportSurveyQuestionsAndAnswers.Id)))
                {
                    property.SetValue(answeredSurvey, property.GetValue(QuestionsAndAnswers));
                }

                answeredSurvey.Status = HotelTransportAnsweredSurvey.HotelTransSurveyStatus.New;
            }

            AnsweredSurvey = answeredSurvey;

            HotelRatingDisplayAnswers = answeredSurvey.HotelRatingDisplayAnswers ?? FromJson(answeredSurvey.HotelRatingDisplayAnswersJson);
            HotelRatingAnswers = answeredSurvey.HotelRatingAnswers ?? FromJson(answeredSurvey.HotelRatingAnswersJson);
            HotelGreenAnswers = answeredSurvey.GreenHotelAnswers ?? FromJson(answeredSurvey.GreenHotelAnswersJson);
            HotelYellowAnswers = answeredSurvey.YellowHotelAnswers ?? FromJson(answeredSurvey.YellowHotelAnswersJson);
            HotelRedAnswers = answeredSurvey.RedHotelAnswers ?? FromJson(answeredSurvey.RedHotelAnswersJson);
            TransportToGreenAnswers = answeredSurvey.GreenTransportToAnswers ?? FromJson(answeredSurvey.GreenTransportToAnswersJson);
            TransportToYellowAnswers = answeredSurvey.YellowTransportToAnswers ?? FromJson(answeredSurvey.YellowTransportToAnswersJson);
            TransportToRedAnswers = answeredSurvey.RedTransportToAnswers ?? FromJson(answeredSurvey.RedTransportToAnswersJson);
            TransportFromGreenAnswers = answeredSurvey.GreenTransportFromAnswers ?? FromJson(answeredSurvey.GreenTransportFromAnswersJson);
            TransportFromYellowAnswers = answeredSurvey.YellowTransportFromAnswers ?? FromJson(answeredSurvey.YellowTransportFromAnswersJson);
            TransportFromRedAnswers = answeredSurvey.RedTransportFromAnswers ?? FromJson(answeredSurvey.RedTransportFromAnswersJson);

            SelectedHotelRatingDisplayAnswer = answeredSurvey.HotelRatingDisplayAnswer;
            SelectedHotelRatingAnswer = answeredSurvey.HotelRatingAnswer;
            SelectedHotelRatingRectangleAnswer = answeredSurvey.HotelEvalAnswer;
            SelectedTransportToCircleAnswer = answeredSurvey.TransportToEvalAnswer;
            SelectedTransportFromCircleAnswer = answeredSurvey.TransportFromEvalAnswer;
            HotelRectangleClicked = Enum.TryParse(answeredSurvey.HotelColorAnswer, true, out RectangleColors hotelColor) ? hotelColor : RectangleColors.None;
            TransportToCircleClicked = Enum.TryParse(answeredSurvey.TransportToColorAnswer, true, out CircleColors transportToColor) ? transportToColor : CircleColors.None;
            TransportFromCircleClicked = Enum.TryParse(answeredSurvey.TransportFromColorAnswer, true, out CircleColors transportFromColor) ? transportFromColor : CircleColors.None;
            HotelComment = answeredSurvey.HotelCommentAnswer;
            TransportToComment = answeredSurvey.TransportToCommentAnswer;
            TransportFromComment = answeredSurvey.TransportFromCommentAnswer;
        }

        /// <summary>
        /// Inserts the survey, or updates it when it is already stored under its Id.
        /// </summary>
        public async Task SaveHotelTransAnsweredAsync(HotelTransportAnsweredSurvey answeredSurvey)
        {
            if (answeredSurvey.Id != 0 && await App.HotelTransAnsweredSurveyRepo.GetAsync(answeredSurvey.Id) != null)
            {
                await App.HotelTransAnsweredSurveyRepo.UpdateAsync(answeredSurvey);
            }
            else
            {
                await App.HotelTransAnsweredSurveyRepo.InsertAsync(answeredSurvey);
            }
        }

        /// <summary>
        /// Null when the survey can be sent, else what is missing.
        /// </summary>
        public string CanSubmitSurvey()
        {
            if (string.IsNullOrEmpty(SelectedHotelRatingAnswer) || string.IsNullOrEmpty(SelectedHotelRatingRectangleAnswer))
            {
                return "Please rate the hotel.";
            }

            if (string.IsNullOrEmpty(SelectedTransportToCircleAnswer) || string.IsNullOrEmpty(SelectedTransportFromCircleAnswer))
            {
                return "Please rate the transportation to and from the hotel.";
            }

            // Answers such as "YELLOW-General/other – Add comment" ask for a comment.
            if ((NeedsComment(SelectedHotelRatingRectangleAnswer) && string.IsNullOrWhiteSpace(HotelComment)) ||
                (NeedsComment(SelectedTransportToCircleAnswer) && string.IsNullOrWhiteSpace(TransportToComment)) ||
                (NeedsComment(SelectedTransportFromCircleAnswer) && string.IsNullOrWhiteSpace(TransportFromComment)))
            {
                return "Please add a comment for each answer that asks for one.";
            }

            return null;
        }

        /// <summary>
        /// Sends the answers. When they can't be sent now they are kept for
        /// ProcessPendingAnsweredHotelSurveysAsync and the survey counts as submitted; only a
        /// cancelled request returns false.
        /// </summary>
        public async Task<bool> SubmitSurveyAsync()
        {
            ValidationErrors = null;
            var survey = AnsweredSurvey;
            var answers = new List<HotelTransportSurveyDebriefQuestionAnswerDict>();
            void Add(Guid questionId, string value)
            {
                if (questionId != Guid.Empty && !string.IsNullOrEmpty(value))
                {
                    answers.Add(new HotelTransportSurveyDebriefQuestionAnswerDict { Key = questionId.ToString(), Value = value });
                }
            }

            Add(survey.CityCodeQuestionId, survey.CityCodeAnswer);
            Add(survey.LayoverDateQuestionId, survey.LayoverDateAnswer.ToString("yyyy-MM-dd"));
            Add(survey.HotelNameQuestionId, survey.HotelNameAnswer);
            Add(survey.HotelRatingQuestionId, SelectedHotelRatingAnswer);
            Add(survey.HotelColorQuestionId, HotelRectangleClicked.ToString().ToUpperInvariant());
            Add(survey.HotelEvalQuestionId, SelectedHotelRatingRectangleAnswer);
            Add(survey.HotelCommentQuestionId, HotelComment);
            Add(survey.TransportToColorQuestionId, TransportToCircleClicked.ToString().ToUpperInvariant());
            Add(survey.TransportToEvalQuestionId, SelectedTransportToCircleAnswer);
            Add(survey.TransportToCommentQuestionId, TransportToComment);
            Add(survey.TransportFromColorQuestionId, TransportFromCircleClicked.ToString().ToUpperInvariant());
            Add(survey.TransportFromEvalQuestionId, SelectedTransportFromCircleAnswer);
            Add(survey.TransportFromCommentQuestionId, TransportFromComment);

            var debriefAnswers = new HotelTransportSurveyDebriefAnswerRoot
            {
                DebriefId = survey.DebriefId,
                VersionNumber = survey.VersionNumber.ToString(),
                DebriefName = survey.DebriefName,
                QuestionAnswerDict = answers,
                QuestionAnswerDictJson = JsonConvert.SerializeObject(answers),
                NotificationId = survey.NotificationId,
            };

            ResetCancelTokenSource();
            var result = await _hotelTransSurveyServices.SendHotelSurveyDebriefAsync(debriefAnswers, CancelTokenSource.Token);
            if (result.Result)
            {
                return true;
            }

            if (result.Canceled)
            {
                ValidationErrors = result.ValidationErrors;
                return false;
            }

            Logger.Instance.Info(() => $"Hotel survey kept to send later: {result.ValidationErrors}");
            await App.HotelTransAnsweredDtoSurveyRepo.InsertAsync(debriefAnswers);
            return true;
        }

        public void CancelSurveySubmissionRequest()
        {
            CancelTasks();
        }

        /// <summary>
        /// Tells the server the member won't take this survey. False, with ValidationErrors, when
        /// that failed.
        /// </summary>
        public async Task<bool> CancelSurveyNotificationAsync(HotelTransportAnsweredSurvey answeredSurvey)
        {
            ValidationErrors = null;
            if (!answeredSurvey.NotificationId.HasValue)
            {
                return true;
            }

            ResetCancelTokenSource();
            var result = await _hotelTransSurveyServices.CancelHotelSurveyNotificationAsync(answeredSurvey.NotificationId.Value, CancelTokenSource.Token);
            ValidationErrors = result.ValidationErrors;
            return result.Result;
        }

        /// <summary>
        /// Removes the survey and its reminder; with addFinishedSurvey it is listed as finished.
        /// </summary>
        public async Task DeleteAndUnscheduleSurveyAsync(HotelTransportAnsweredSurvey answeredSurvey, bool addFinishedSurvey)
        {
            UnscheduleSurvey(answeredSurvey.Id);
            await App.HotelTransAnsweredSurveyRepo.DeleteAsync(answeredSurvey);
            if (addFinishedSurvey)
            {
                await App.HotelTransFinishedSurveyRepo.InsertAsync(new HotelTransportFinishedSurvey(answeredSurvey));
            }
        }

        public async Task DeleteAndUnscheduleAllRemindLaterSurveysAsync(int surveyId)
        {
            var remindLaterSurveys = await App.HotelTransAnsweredSurveyRepo.GetAsync<int>(survey => survey.Id == surveyId && survey.Status == HotelTransportAnsweredSurvey.HotelTransSurveyStatus.RemindLater);
            foreach (var survey in remindLaterSurveys)
            {
                await DeleteAndUnscheduleSurveyAsync(survey, false);
            }
        }

        /// <summary>
        /// Schedules the reminder HotelSurveyRemindLaterMinutes from now. Null on success, else
        /// the error.
        /// </summary>
        public async Task<string> RescheduleHotelNotificationAsync(HotelTransportAnsweredSurvey answeredSurvey)
        {
            var generalSettings = await GeneralSettingsRepository.Instance.GetAsync();
            return DependencyService.Get<INotificationHelper>().ScheduleLocalNotification("Hotel", answeredSurvey.Id,
                DateTime.UtcNow.AddMinutes(generalSettings.HotelSurveyRemindLaterMinutes), ConstantHotelTransportSurveyValues.NotificationReminderTitle,
                ConstantHotelTransportSurveyValues.NotificationReminderMessage, answeredSurvey.Status.ToString());
        }

        public void UnscheduleSurvey(int surveyId)
        {
            Device.BeginInvokeOnMainThread(() => DependencyService.Get<INotificationHelper>().CancelScheduledNotification("Hotel", surveyId));
        }

        /// <summary>
        /// Removes the push message the survey came with, found by the survey's NotificationId, so
        /// the next start does not show the survey again.
        /// </summary>
        public Task DeleteHotelSurveyRemoteNotification() => DeleteHotelSurveyRemoteNotificationAsync(NotificationId);

        public static async Task DeleteHotelSurveyRemoteNotificationAsync(int? notificationId)
        {
            foreach (var push in await App.RemoteNotificationRepo.AllAsync())
            {
                if (push.NotificationType == "Remote" && push.Tags.Contains("hotelsurvey") && RemoteHotelSurvey.FromJson(push.CustomData).NotificationId == notificationId)
                {
                    await App.RemoteNotificationRepo.DeleteAsync(push);
                }
            }
        }

        private static async Task<HotelTransportSurveyQuestionsAndAnswers> SaveQuestionsAndAnswersAsync(HotelTransportSurveyQuestionsAndAnswers questionsAndAnswers)
        {
            await App.HotelTransSurveyQuestionsAndAnswersRepo.DeleteAllAsync();
            await App.HotelTransSurveyQuestionsAndAnswersRepo.InsertAsync(questionsAndAnswers);
            return questionsAndAnswers;
        }

        private static List<string> FromJson(string json) => JsonConvert.DeserializeObject<List<string>>(json ?? "[]");

        private static bool NeedsComment(string answer) => answer?.IndexOf("Add comment", StringComparison.OrdinalIgnoreCase) >= 0;

        private static Color ToColor(string color)
        {
            switch (color)
            {
                case nameof(CircleColors.Green): return ConstantColors.SuccessColor;
                case nameof(CircleColors.Yellow): return ConstantColors.WarningColor;
                case nameof(CircleColors.Red): return ConstantColors.DalvinorRedColor;
                case nameof(RectangleColors.White): return Color.White;
                default: return Color.Default;
            }
        }
    }
}
