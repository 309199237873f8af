/*
 * Holds one crew member's answers to a hotel and transport survey, together with the question ids
 * and answer lists it inherits. A survey is built in one of two ways. The first takes a question
 * template plus trip data: it chains to the trip-data constructor, then copies the template's ids
 * and lists. The second is From, which maps a remote survey's trip fields and leaves all question
 * data at defaults. The departure time sets the reminder time, while Status, LastRemindedDateTime,
 * NotificationId and SentOn record how far the survey has progressed.
 */
using System;

namespace DALVINOR.MAP.Data.Models.HotelSurvey
{
    /// <summary>
    /// A survey with its question set and the crew member's answers; Status follows its progress
    /// from Prefilled to Sent.
    /// </summary>
    public class HotelTransportAnsweredSurvey : HotelTransportSurveyQuestionsAndAnswers
    {
        public enum HotelTransSurveyStatus
        {
            Prefilled = 0,
            /// <summary>
            /// Prefilled and Default share the value 0, so converting that value to a name may give
            /// either one; the others follow as New 1, RemindLater 2, AwaitingSubmission 3 and Sent
            /// 4.
            /// </summary>
            Default = Prefilled,
            New,
            RemindLater,
            AwaitingSubmission,
            Sent,
        }

        /// <summary>
        /// No constructor sets this, so it starts at 0, which is Prefilled; From also sets
        /// Prefilled explicitly.
        /// </summary>
        public HotelTransSurveyStatus Status { get; set; }
        /// <summary>
        /// Filled from the cityCode argument, or from HotelStation in From.
        /// </summary>
        public string CityCodeAnswer { get; set; }
        /// <summary>
        /// If left at its default MinValue, reading ScheduledNotificationTime throws, because
        /// subtracting an hour goes below the smallest DateTime.
        /// </summary>
        public DateTime DepartureDateTime { get; set; }
        /// <summary>
        /// The reminder is scheduled one hour before departure; a 10:00 departure gives 09:00.
        /// </summary>
        public DateTime ScheduledNotificationTime => DepartureDateTime.AddHours(-1);
        /// <summary>
        /// Filled from dateOfStay, or from HotelCheckInDate in From.
        /// </summary>
        public DateTime LayoverDateAnswer { get; set; }
        /// <summary>
        /// MinValue means the member has never been reminded.
        /// </summary>
        public DateTime LastRemindedDateTime { get; set; } = DateTime.MinValue;
        public string HotelNameAnswer { get; set; }
        public string HotelRatingDisplayAnswer { get; set; }
        public string HotelRatingAnswer { get; set; }
        public string HotelColorAnswer { get; set; }
        public string HotelEvalAnswer { get; set; }
        public string HotelCommentAnswer { get; set; }
        public string TransportToColorAnswer { get; set; }
        public string TransportToEvalAnswer { get; set; }
        public string TransportToCommentAnswer { get; set; }
        public string TransportFromColorAnswer { get; set; }
        public string TransportFromEvalAnswer { get; set; }
        public string TransportFromCommentAnswer { get; set; }
        /// <summary>
        /// Null means no id; From turns a remote 0 into null, so 0 is never stored here.
        /// </summary>
        public int? NotificationId { get; set; }
        /// <summary>
        /// Only From sets this; the other constructors leave it at DateTime.MinValue.
        /// </summary>
        public DateTime SentOn { get; set; }

        /// <summary>
        /// Used by From's object initializer; every field keeps its default.
        /// </summary>
        public HotelTransportAnsweredSurvey() { }

        /// <summary>
        /// Copies the question ids and answer lists from the template, then applies the trip data
        /// through the other constructor, which runs first.
        /// </summary>
        public HotelTransportAnsweredSurvey(HotelTransportSurveyQuestionsAndAnswers quesAndAnswers, string cityCode, string hotelName, DateTime dateOfStay, DateTime departure) : this(cityCode, hotelName, dateOfStay, departure)
        {
            // The survey takes the template's Id, version and debrief id, not new ones.
            Id = quesAndAnswers.Id;
            VersionNumber = quesAndAnswers.VersionNumber;
            DebriefId = quesAndAnswers.DebriefId;
            CityCodeQuestionId = quesAndAnswers.CityCodeQuestionId;
            LayoverDateQuestionId = quesAndAnswers.LayoverDateQuestionId;
            HotelNameQuestionId = quesAndAnswers.HotelNameQuestionId;
            HotelRatingQuestionId = quesAndAnswers.HotelRatingQuestionId;
            HotelColorQuestionId = quesAndAnswers.HotelColorQuestionId;
            HotelEvalQuestionId = quesAndAnswers.HotelEvalQuestionId;
            HotelCommentQuestionId = quesAndAnswers.HotelCommentQuestionId;
            // Both the JSON text and the list form of each answer set are copied; neither is
            // rebuilt from the other here.
            HotelRatingDisplayAnswersJson = quesAndAnswers.HotelRatingDisplayAnswersJson;
            HotelRatingAnswersJson = quesAndAnswers.HotelRatingAnswersJson;
            GreenHotelAnswersJson = quesAndAnswers.GreenHotelAnswersJson;
            YellowHotelAnswersJson = quesAndAnswers.YellowHotelAnswersJson;
            RedHotelAnswersJson = quesAndAnswers.RedHotelAnswersJson;
            HotelRatingAnswers = quesAndAnswers.HotelRatingAnswers;
            GreenHotelAnswers = quesAndAnswers.GreenHotelAnswers;
            YellowHotelAnswers = quesAndAnswers.YellowHotelAnswers;
            RedHotelAnswers = quesAndAnswers.RedHotelAnswers;

            // Transport to and from each copy a comment, color and eval question id plus green,
            // yellow and red answer sets, but no rating question.
            TransportToCommentQuestionId = quesAndAnswers.TransportToCommentQuestionId;
            TransportToColorQuestionId = quesAndAnswers.TransportToColorQuestionId;
            TransportToEvalQuestionId = quesAndAnswers.TransportToEvalQuestionId;
            GreenTransportToAnswersJson = quesAndAnswers.GreenTransportToAnswersJson;
            YellowTransportToAnswersJson = quesAndAnswers.YellowTransportToAnswersJson;
            RedTransportToAnswersJson = quesAndAnswers.RedTransportToAnswersJson;
            GreenTransportToAnswers = quesAndAnswers.GreenTransportToAnswers;
            YellowTransportToAnswers = quesAndAnswers.YellowTransportToAnswers;
            RedTransportToAnswers = quesAndAnswers.RedTransportToAnswers;

            TransportFromCommentQuestionId = quesAndAnswers.TransportFromCommentQuestionId;
            TransportFromColorQuestionId = quesAndAnswers.TransportFromColorQuestionId;
            TransportFromEvalQuestionId = quesAndAnswers.TransportFromEvalQuestionId;
            GreenTransportFromAnswersJson = quesAndAnswers.GreenTransportFromAnswersJson;
            YellowTransportFromAnswersJson = quesAndAnswers.YellowTransportFromAnswersJson;
            RedTransportFromAnswersJson = quesAndAnswers.RedTransportFromAnswersJson;
            GreenTransportFromAnswers = quesAndAnswers.GreenTransportFromAnswers;
            YellowTransportFromAnswers = quesAndAnswers.YellowTransportFromAnswers;
            RedTransportFromAnswers = quesAndAnswers.RedTransportFromAnswers;
        }

        /// <summary>
        /// Sets only the four trip answers; question ids stay at defaults unless the template
        /// constructor fills them after this body runs.
        /// </summary>
        public HotelTransportAnsweredSurvey(string cityCode, string hotelName, DateTime dateOfStay, DateTime departure)
        {
            CityCodeAnswer = cityCode;
            HotelNameAnswer = hotelName;
            LayoverDateAnswer = dateOfStay;
            DepartureDateTime = departure;
        }

        /// <summary>
        /// Builds a prefilled survey from a remote one; no question data is copied, so it must be
        /// attached before the survey is used.
        /// </summary>
        public static HotelTransportAnsweredSurvey From(RemoteHotelSurvey source) 
            => new HotelTransportAnsweredSurvey
            {
                CityCodeAnswer = source.HotelStation,
                DepartureDateTime = source.NextDepartureDate,
                HotelNameAnswer = source.HotelName,
                LayoverDateAnswer = source.HotelCheckInDate,
                NotificationId = source.NotificationId != 0 ? source.NotificationId : (int?)null,
                SentOn = source.SentOn,
                Status = HotelTransSurveyStatus.Prefilled,
            };
    }
}
