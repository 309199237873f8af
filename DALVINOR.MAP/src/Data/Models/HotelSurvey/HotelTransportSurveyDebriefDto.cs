/*
 * Json.NET shapes for a debrief survey definition. HotelTransportSurveyDebriefDto wraps a lookup
 * result: the debrief id, a Found flag, an error message, a response type and the debrief itself.
 * The debrief holds titles, texts and a list of sections. Questions carry their type, ordering
 * hint, date limits and selectable options. HotelTransportSurveyDebriefQuestionAnswerDict is the
 * key/value pair that HotelTransportSurveyDebriefAnswerRoot uses to hold answers.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.HotelSurvey
{
    public class HotelTransportSurveyDebriefDto
    {
        public Guid DebriefId { get; set; }
        public bool Found { get; set; }
        public string ErrorMessage { get; set; }
        public HotelTransportSurveyDebriefItem Debrief { get; set; }
        public string ResponseType { get; set; }
    }

    /// <summary>
    /// The string given to JsonObject sets the container id and does not rename any property, so
    /// the property names below are the JSON names.
    /// </summary>
    [JsonObject("Debrief")]
    public class HotelTransportSurveyDebriefItem
    {
        public Guid DebriefId { get; set; }
        /// <summary>
        /// This is an int, while HotelTransportSurveyDebriefAnswerRoot stores VersionNumber as a
        /// string, so copying it across needs an explicit conversion.
        /// </summary>
        public int VersionNumber { get; set; }
        public string Name { get; set; }
        public string ReportRoles { get; set; }
        public string Title { get; set; }
        public string IntroductionText { get; set; }
        public string ConclusionText { get; set; }
        public int FileUploadShareId { get; set; }
        /// <summary>
        /// Declared as object, so any JSON token, including null, is accepted as is.
        /// </summary>
        public object FileUploadShareName { get; set; }
        public List<HotelTransportSurveyDebriefSection> Sections { get; set; }
    }

    [JsonObject("Question")]
    public class HotelTransportSurveyDebriefOptions
    {
        public string Display { get; set; }
        public string Value { get; set; }
        public bool Selected { get; set; }
    }

    /// <summary>
    /// nameof(Question) resolves to the name of the Question string property declared below, giving
    /// the id "Question", the same id used on HotelTransportSurveyDebriefOptions.
    /// </summary>
    [JsonObject(nameof(Question))]
    public class HotelTransportSurveyDebriefQuestion
    {
        public string Text { get; set; }
        public bool ReadOnly { get; set; }
        public bool ReportOnly { get; set; }
        public bool ApplyPhoneNumberLink { get; set; }
        public string Question { get; set; }
        public bool Required { get; set; }
        public string QuestionType { get; set; }
        public Guid QuestionId { get; set; }
        public object ErrorMessage { get; set; }
        public int OrderingHint { get; set; }
        /// <summary>
        /// The date limits are kept as strings and SelectedDate as an untyped object, so any
        /// parsing happens where they are used.
        /// </summary>
        public string MinDate { get; set; }
        public string MaxDate { get; set; }
        public object SelectedDate { get; set; }
        /// <summary>
        /// Nullable, so a missing or null value in the JSON leaves it null rather than 0.
        /// </summary>
        public int? VisibleLines { get; set; }
        public List<HotelTransportSurveyDebriefOptions> Options { get; set; }
    }

    public class HotelTransportSurveyDebriefQuestionAnswerDict
    {
        /// <summary>
        /// The JsonProperty names make the pair serialize with lower-case "key" and "value" fields.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
