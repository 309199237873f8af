/*
 * Holds a debrief's answers for both local SQLite storage and JSON sending.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.HotelSurvey
{
    public class HotelTransportSurveyDebriefAnswerRoot
    {
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int Id { get; set; }
        public Guid DebriefId { get; set; }
        public string VersionNumber { get; set; }
        public string DebriefName { get; set; }
        /// <summary>
        /// SQLite skips this list, so it is not kept in the table. Only the QuestionAnswerDictJson
        /// string column is stored, and that column is left out of JSON along with Id and
        /// RetryCount.
        /// </summary>
        [Ignore]
        public List<HotelTransportSurveyDebriefQuestionAnswerDict> QuestionAnswerDict { get; set; }
        [JsonIgnore]
        public string QuestionAnswerDictJson { get; set; }
        [JsonIgnore]
        public int RetryCount { get; set; }
        public int? NotificationId { get; set; }
    }
}
