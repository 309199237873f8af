using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Logging;
using Newtonsoft.Json;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// Hotel/transport surveys. Instance does the app-wide work that start, resume and coming back
    /// online call: removing duplicate surveys and sending the answers and cancellations that are
    /// still waiting to go.
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public partial class HotelTransportSurveyViewModel : ViewModelBase
    {
        private static HotelTransportSurveyViewModel _instance;

        private readonly IHotelTransSurveyServices _hotelTransSurveyServices;

        public static HotelTransportSurveyViewModel Instance => _instance ?? (_instance = new HotelTransportSurveyViewModel(new HotelTransSurveyServices()));

        private HotelTransportSurveyViewModel(IHotelTransSurveyServices hotelTransSurveyServices)
        {
            _hotelTransSurveyServices = hotelTransSurveyServices;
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
    }
}
