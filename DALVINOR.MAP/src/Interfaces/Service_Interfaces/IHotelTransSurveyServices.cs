/*
 * Declares the hotel and transport survey calls: fetching survey info by debrief id and version,
 * sending debrief answers, and cancelling a survey notification by its id. Each call can be
 * cancelled through a token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.HotelSurvey;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
    public interface IHotelTransSurveyServices
    {
        Task<ServiceResult> GetHotelTransSurveyInfoAsync(Guid debriefId, string versionNumber, CancellationToken cancellationToken);
        Task<ServiceResult> SendHotelSurveyDebriefAsync(HotelTransportSurveyDebriefAnswerRoot debriefAnswers, CancellationToken cancellationToken);
        Task<ServiceResult> CancelHotelSurveyNotificationAsync(int notificationId, CancellationToken cancellationToken);
    }
}
