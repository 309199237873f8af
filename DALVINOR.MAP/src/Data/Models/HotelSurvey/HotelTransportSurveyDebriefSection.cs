/*
 * JSON shape of one debrief section: a title, a template id, an ordering hint, introduction and
 * conclusion text, an untyped error message and its list of questions.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.HotelSurvey
{
    [JsonObject("Section")]
    public class HotelTransportSurveyDebriefSection
    {
        public string Title { get; set; }
        public Guid SectionTemplateId { get; set; }
        public int OrderingHint { get; set; }
        public string IntroductionText { get; set; }
        public string ConclusionText { get; set; }
        public object ErrorMessage { get; set; }
        public List<HotelTransportSurveyDebriefQuestion> Questions { get; set; }
    }
}
