/*
 * Holds one version of the hotel and transport survey: the debrief id, name and version number, a
 * GUID for each question, and the answer options. The survey covers city, date, a hotel rating and
 * three colour-graded sections: hotel, transport to, and transport from. Every answer list is
 * marked Ignore, so SQLite stores only its JSON string twin. Nothing in this class converts
 * between a list and its JSON form. GetHardCodedVersion builds a complete version-3 instance with
 * both forms filled in.
 */
using SQLite;
using System;
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.HotelSurvey
{
    public class HotelTransportSurveyQuestionsAndAnswers
    {
        /// <summary>
        /// Auto-increment row key; GetHardCodedVersion leaves it at its default of 0.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// Debrief identity, name and version number; the hard-coded instance uses version 3.
        /// </summary>
        public Guid DebriefId { get; set; }
        public string DebriefName { get; set; }
        public int VersionNumber { get; set; }

        /// <summary>
        /// The leading questions on city code, layover date and hotel name; each question in the
        /// survey is addressed by its own GUID field.
        /// </summary>
        public Guid CityCodeQuestionId { get; set; }

        public Guid LayoverDateQuestionId { get; set; }

        public Guid HotelNameQuestionId { get; set; }

        /// <summary>
        /// The rating question's two lists run in parallel by index. Index 0 holds display text
        /// starting with 10 and the stored answer "10", down to index 9, which pairs the text
        /// starting with 1 with "1", ten entries each.
        /// </summary>
        public Guid HotelRatingQuestionId { get; set; }
        /// <summary>
        /// JSON array form of HotelRatingDisplayAnswers; this is the column SQLite persists.
        /// </summary>
        public string HotelRatingDisplayAnswersJson { get; set; }
        /// <summary>
        /// Ignored by SQLite, so on a row read from the table this stays null until it is filled
        /// from the JSON column.
        /// </summary>
        [Ignore] public List<string> HotelRatingDisplayAnswers { get; set; }
        /// <summary>
        /// JSON array of the rating values, persisted in place of HotelRatingAnswers.
        /// </summary>
        public string HotelRatingAnswersJson { get; set; }
        [Ignore] public List<string> HotelRatingAnswers { get; set; }

        /// <summary>
        /// The hotel section uses three questions: a colour, an evaluation and a free-text comment.
        /// </summary>
        public Guid HotelColorQuestionId { get; set; }

        public Guid HotelEvalQuestionId { get; set; }

        public Guid HotelCommentQuestionId { get; set; }

        /// <summary>
        /// Hotel answer options grouped by colour: 1 green, 12 yellow and 4 red entries, each text
        /// prefixed with its colour in capitals and a hyphen.
        /// </summary>
        public string GreenHotelAnswersJson { get; set; }
        [Ignore] public List<string> GreenHotelAnswers { get; set; }
        public string YellowHotelAnswersJson { get; set; }
        [Ignore] public List<string> YellowHotelAnswers { get; set; }
        public string RedHotelAnswersJson { get; set; }
        [Ignore] public List<string> RedHotelAnswers { get; set; }

        /// <summary>
        /// Colour, evaluation and comment questions for transport to the hotel.
        /// </summary>
        public Guid TransportToColorQuestionId { get; set; }

        public Guid TransportToEvalQuestionId { get; set; }

        public Guid TransportToCommentQuestionId { get; set; }

        /// <summary>
        /// Transport-to options by colour: 1 green, 5 yellow and 2 red entries.
        /// </summary>
        public string GreenTransportToAnswersJson { get; set; }
        [Ignore] public List<string> GreenTransportToAnswers { get; set; }
        public string YellowTransportToAnswersJson { get; set; }
        [Ignore] public List<string> YellowTransportToAnswers { get; set; }
        public string RedTransportToAnswersJson { get; set; }
        [Ignore] public List<string> RedTransportToAnswers { get; set; }

        /// <summary>
        /// Colour, evaluation and comment questions for transport from the hotel.
        /// </summary>
        public Guid TransportFromColorQuestionId { get; set; }

        public Guid TransportFromEvalQuestionId { get; set; }

        public Guid TransportFromCommentQuestionId { get; set; }

        /// <summary>
        /// Transport-from options by colour: 1 green, 7 yellow and 2 red. The green and red texts
        /// match the transport-to lists, but the yellow list differs in wait times and adds airport
        /// arrival entries.
        /// </summary>
        public string GreenTransportFromAnswersJson { get; set; }
        [Ignore] public List<string> GreenTransportFromAnswers { get; set; }
        public string YellowTransportFromAnswersJson { get; set; }
        [Ignore] public List<string> YellowTransportFromAnswers { get; set; }
        public string RedTransportFromAnswersJson { get; set; }
        [Ignore] public List<string> RedTransportFromAnswers { get; set; }

        /// <summary>
        /// Returns a new instance with new lists on every call, so a caller may change one without
        /// affecting later calls. Each list is set next to a JSON string holding the same values in
        /// the same order. Editing one without the other makes the in-memory and stored forms
        /// disagree.
        /// </summary>
        public static HotelTransportSurveyQuestionsAndAnswers GetHardCodedVersion()
        {
            // Guid.Parse throws FormatException on a malformed literal, so a typo in any id fails
            // when this method runs, not at compile time.
            return new HotelTransportSurveyQuestionsAndAnswers
            {
                DebriefId = Guid.Parse("695c1e9a-d4e5-4773-b954-222d794223d9"),
                VersionNumber = 3,
                DebriefName = "Hotel Mobile Debrief",
                CityCodeQuestionId = Guid.Parse("1238886a-b5eb-4438-ac8c-e87b0575d70a"),
                LayoverDateQuestionId = Guid.Parse("e11adc07-c8cb-4a96-b196-0420f74e96d9"),
                HotelNameQuestionId = Guid.Parse("7d1267c3-0af7-4046-a56c-c8bfc8b4a199"),
                HotelRatingQuestionId = Guid.Parse("fbb8c3ed-25ec-4f0d-aee6-6702be9da867"),
                HotelRatingDisplayAnswers = new List<string> { "10 – Best hotel. Please keep", "9 – Great hotel. Please keep", "8 – Very nice", "7 – Nice", "6 – Above average", "5 – Average hotel", "4 – Below average", "3 – Issues/problems", "2 – Unsuitable", "1 – Worst/unsuitable hotel" },
                HotelRatingDisplayAnswersJson = "[\"10 – Best hotel. Please keep\",\"9 – Great hotel. Please keep\",\"8 – Very nice\",\"7 – Nice\",\"6 – Above average\",\"5 – Average hotel\",\"4 – Below average\",\"3 – Issues/problems\",\"2 – Unsuitable\",\"1 – Worst/unsuitable hotel\"]",
                HotelRatingAnswers = new List<string> { "10", "9", "8", "7", "6", "5", "4", "3", "2", "1" },
                HotelRatingAnswersJson = "[\"10\",\"9\",\"8\",\"7\",\"6\",\"5\",\"4\",\"3\",\"2\",\"1\"]",
                HotelColorQuestionId = Guid.Parse("2a6c6087-7706-4c95-bef1-b411c3027614"),
                HotelEvalQuestionId = Guid.Parse("c0a4cce0-80c8-44f7-8be6-1120bb61ecae"),
                HotelCommentQuestionId = Guid.Parse("541bf99a-a4c4-440d-b080-57a831097dcb"),
                GreenHotelAnswers = new List<string> { "GREEN-Hotel is great" },
                GreenHotelAnswersJson = "[\"GREEN-Hotel is great\"]",
                YellowHotelAnswers = new List<string>
                {
                  "YELLOW-Noise – Interior",
                  "YELLOW-Noise – Exterior",
                  "YELLOW-Climate/temp issue",
                  "YELLOW-Room worn out",
                  "YELLOW-Room wait/not available",
                  "YELLOW-Food options issue",
                  "YELLOW-Location issue",
                  "YELLOW-Safety/security",
                  "YELLOW-Housekeeping noise",
                  "YELLOW-Housekeeping disturbance",
                  "YELLOW-Insect issue",
                  "YELLOW-General/other – Add comment"
                },
                YellowHotelAnswersJson = "[\"YELLOW-Noise – Interior\",\"YELLOW-Noise – Exterior\",\"YELLOW-Climate/temp issue\",\"YELLOW-Room worn out\",\"YELLOW-Room wait/not available\",\"YELLOW-Food options issue\",\"YELLOW-Location issue\",\"YELLOW-Safety/security\",\"YELLOW-Housekeeping noise\",\"YELLOW-Housekeeping disturbance\",\"YELLOW-Insect issue\",\"YELLOW-General/other – Add comment\"]",
                RedHotelAnswers = new List<string>
                {
                  "RED-Called in fatigued - Add comments",
                  "RED-Possible fatigue - Add comments",
                  "RED-Unsafe hotel/security concern",
                  "RED-Other issue with hotel - Add comments"
                },
                RedHotelAnswersJson = "[\"RED-Called in fatigued - Add comments\",\"RED-Possible fatigue - Add comments\",\"RED-Unsafe hotel/security concern\",\"RED-Other issue with hotel - Add comments\"]",
                TransportToColorQuestionId = Guid.Parse("51f93355-a187-4d05-8b03-d964fa708120"),
                TransportToEvalQuestionId = Guid.Parse("8b8f585c-0978-4f2c-9d91-3dd5204e7196"),
                TransportToCommentQuestionId = Guid.Parse("e8013a6c-cb36-4ce6-8d5b-6c58b7342c80"),
                GreenTransportToAnswers = new List<string> { "GREEN-Transportation was great" },
                GreenTransportToAnswersJson = "[\"GREEN-Transportation was great\"]",
                YellowTransportToAnswers = new List<string>
                {
                  "YELLOW-Waited 15 minutes or more",
                  "YELLOW-Waited 30 minutes or more",
                  "YELLOW-Had to take a cab/taxi",
                  "YELLOW-No show for transportation",
                  "YELLOW-General/other – Add comment"
                },
                YellowTransportToAnswersJson = "[\"YELLOW-Waited 15 minutes or more\",\"YELLOW-Waited 30 minutes or more\",\"YELLOW-Had to take a cab/taxi\",\"YELLOW-No show for transportation\",\"YELLOW-General/other – Add comment\"]",
                RedTransportToAnswers = new List<string>
                {
                  "RED-Unsafe/dangerous – Add comment",
                  "RED-General/other - Add comment"
                },
                RedTransportToAnswersJson = "[\"RED-Unsafe/dangerous – Add comment\",\"RED-General/other - Add comment\"]",

                TransportFromColorQuestionId = Guid.Parse("b775f265-6d26-481b-9abe-5aaa94d9aa43"),
                TransportFromEvalQuestionId = Guid.Parse("e71d016b-aa8d-4fe3-aa9c-d666c877ca3b"),
                TransportFromCommentQuestionId = Guid.Parse("2e49f8d7-7924-4232-af51-32da97406927"),
                GreenTransportFromAnswers = new List<string> { "GREEN-Transportation was great" },
                GreenTransportFromAnswersJson = "[\"GREEN-Transportation was great\"]",
                YellowTransportFromAnswers = new List<string>
                {
                  "YELLOW-Waited 5 minutes or more",
                  "YELLOW-Waited 15 minutes or more",
                  "YELLOW-Had to take a cab/taxi",
                  "YELLOW-No show for transportation",
                  "YELLOW-Arrived airport too early",
                  "YELLOW-Arrived airport too late",
                  "YELLOW-General/other – Add comment"
                },
                YellowTransportFromAnswersJson = "[\"YELLOW-Waited 5 minutes or more\",\"YELLOW-Waited 15 minutes or more\",\"YELLOW-Had to take a cab/taxi\",\"YELLOW-No show for transportation\",\"YELLOW-Arrived airport too early\",\"YELLOW-Arrived airport too late\",\"YELLOW-General/other – Add comment\"]",
                RedTransportFromAnswers = new List<string> { "RED-Unsafe/dangerous – Add comment", "RED-General/other - Add comment" },
                RedTransportFromAnswersJson = "[\"RED-Unsafe/dangerous – Add comment\",\"RED-General/other - Add comment\"]"
            };
        }
    }
}
