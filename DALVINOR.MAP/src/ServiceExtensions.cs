/*
 * Helpers that test whether an auth token is usable and flatten a survey debrief DTO into a
 * HotelTransportSurveyQuestionsAndAnswers object. The mapping reads only the first section's
 * questions and finds each one by a fixed question key. It copies each found question's QuestionId
 * into the matching property. For the rating and evaluation questions it also copies option values
 * into lists and stores each list's JSON text beside it. Questions absent from the debrief leave
 * their id and JSON properties unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using Newtonsoft.Json;

namespace DALVINOR.MAP
{
	public static class ServiceExtensions
	{
		/// <summary>
		/// A null token, a null or empty access token, or IsExpired being true all count as
		/// invalid; the null-conditional lets a null token short-circuit before IsExpired is read.
		/// </summary>
		public static bool IsAuthTokenInvalid (this TokenInfo authToken)
		{
			return (string.IsNullOrEmpty (authToken?.AccessToken) || authToken.IsExpired);
		}

		/// <summary>
		/// dto and its Debrief must be non-null, and Sections must hold at least one entry, or the
		/// reads below throw.
		/// </summary>
		public static HotelTransportSurveyQuestionsAndAnswers ToSurveyQuestionAnswer (this HotelTransportSurveyDebriefDto dto)
		{
			// Every answer list starts empty so the AddRange calls have a target and lists for
			// absent questions stay empty rather than null.
			HotelTransportSurveyQuestionsAndAnswers surveyQuestionAnswerDto = new HotelTransportSurveyQuestionsAndAnswers
			{
				DebriefName = dto.Debrief.Name,
				VersionNumber = dto.Debrief.VersionNumber,
				DebriefId = dto.DebriefId,
				HotelRatingDisplayAnswers = new List<string> (),
				HotelRatingAnswers = new List<string> (),
				GreenHotelAnswers = new List<string> (),
				YellowHotelAnswers = new List<string> (),
				RedHotelAnswers = new List<string> (),
				GreenTransportToAnswers = new List<string> (),
				YellowTransportToAnswers = new List<string> (),
				RedTransportToAnswers = new List<string> (),
				GreenTransportFromAnswers = new List<string> (),
				YellowTransportFromAnswers = new List<string> (),
				RedTransportFromAnswers = new List<string> ()
			};

			// Questions in any later section are never mapped.
			var questions = dto.Debrief.Sections [0].Questions;

			// Each lookup matches the Question text exactly, case included, and a duplicated key
			// maps only its first question.
			var hotelQuestion = questions.FirstOrDefault (ques => ques.Question == "HotelName");
			if (hotelQuestion != null) {
				surveyQuestionAnswerDto.HotelNameQuestionId = hotelQuestion.QuestionId;
			}

			var layoverDateQuestion = questions.FirstOrDefault (ques => ques.Question == "LayoverDate");
			if (layoverDateQuestion != null) {
				surveyQuestionAnswerDto.LayoverDateQuestionId = layoverDateQuestion.QuestionId;
			}

			var cityCodeQuestion = questions.FirstOrDefault (ques => ques.Question == "CityCode");
			if (cityCodeQuestion != null) {
				surveyQuestionAnswerDto.CityCodeQuestionId = cityCodeQuestion.QuestionId;
			}

			var hotelRatingQuestion = questions.FirstOrDefault (ques => ques.Question == "Rating");
			if (hotelRatingQuestion != null) {
				surveyQuestionAnswerDto.HotelRatingQuestionId = hotelRatingQuestion.QuestionId;
				// Display texts and values are both taken from Options in enumeration order, so
				// index i of HotelRatingDisplayAnswers pairs with index i of HotelRatingAnswers.
				surveyQuestionAnswerDto.HotelRatingDisplayAnswers.AddRange (hotelRatingQuestion.Options.Select (op => op.Display));
				// Serializing right after filling keeps the JSON copy equal to the list.
				surveyQuestionAnswerDto.HotelRatingDisplayAnswersJson = JsonConvert.SerializeObject (surveyQuestionAnswerDto.HotelRatingDisplayAnswers);
				surveyQuestionAnswerDto.HotelRatingAnswers.AddRange (hotelRatingQuestion.Options.Select (op => op.Value));
				surveyQuestionAnswerDto.HotelRatingAnswersJson = JsonConvert.SerializeObject (surveyQuestionAnswerDto.HotelRatingAnswers);
			}

			var hotelColorQuestion = questions.FirstOrDefault (ques => ques.Question == "Hotel");
			if (hotelColorQuestion != null) {
				surveyQuestionAnswerDto.HotelColorQuestionId = hotelColorQuestion.QuestionId;
			}

			var hotelEvalQuestion = questions.FirstOrDefault (ques => ques.Question == "HotelAnswers");
			if (hotelEvalQuestion != null) {
				surveyQuestionAnswerDto.HotelEvalQuestionId = hotelEvalQuestion.QuestionId;
				// Options are split by a case-insensitive prefix of Value: "GreenClean" goes to
				// the green list, "RED" to the red list, and a value starting with none of the
				// three colours is dropped. A null Value throws at ToLower.
				surveyQuestionAnswerDto.GreenHotelAnswers.AddRange (hotelEvalQuestion.Options.Where (op => op.Value.ToLower ().StartsWith ("green")).Select (op => op.Value));
				surveyQuestionAnswerDto.GreenHotelAnswersJson = JsonConvert.SerializeObject (surveyQuestionAnswerDto.GreenHotelAnswers);
				surveyQuestionAnswerDto.YellowHotelAnswers.AddRange (hotelEvalQuestion.Options.Where (op => op.Value.ToLower ().StartsWith ("yellow")).Select (op => op.Value));
				surveyQuestionAnswerDto.YellowHotelAnswersJson = JsonConvert.SerializeObject (surveyQuestionAnswerDto.YellowHotelAnswers);
				surveyQuestionAnswerDto.RedHotelAnswers.AddRange (hotelEvalQuestion.Options.Where (op => op.Value.ToLower ().StartsWith ("red")).Select (op => op.Value));
				surveyQuestionAnswerDto.RedHotelAnswersJson = JsonConvert.SerializeObject (surveyQuestionAnswerDto.RedHotelAnswers);
			}

			var hotelCommentQuestion = questions.FirstOrDefault (ques => ques.Question == "HotelComments");
			if (hotelCommentQuestion != null) {
				surveyQuestionAnswerDto.HotelCommentQuestionId = hotelCommentQuestion.QuestionId;
			}

			// The colour question and its evaluation question are separate entries; only the
			// evaluation one has its options read.
			var transportTo = questions.FirstOrDefault (ques => ques.Question == "TransToHotel");
			if (transportTo != null) {
				surveyQuestionAnswerDto.TransportToColorQuestionId = transportTo.QuestionId;
			}

			var transportToEval = questions.FirstOrDefault (ques => ques.Question == "TransToHotelAnswers");
			if (transportToEval != null) {
				surveyQuestionAnswerDto.TransportToEvalQuestionId = transportToEval.QuestionId;
				// Same colour split as the hotel evaluation, for transport to the hotel.
				surveyQuestionAnswerDto.GreenTransportToAnswers.AddRange (transportToEval.Options.Where (op => op.Value.ToLower ().StartsWith ("green")).Select (op => op.Value));
				surveyQuestionAnswerDto.GreenTransportToAnswersJson = JsonConvert.SerializeObject (surveyQuestionAnswerDto.GreenTransportToAnswers);
				surveyQuestionAnswerDto.YellowTransportToAnswers.AddRange (transportToEval.Options.Where (op => op.Value.ToLower ().StartsWith ("yellow")).Select (op => op.Value));
				surveyQuestionAnswerDto.YellowTransportToAnswersJson = JsonConvert.SerializeObject (surveyQuestionAnswerDto.YellowTransportToAnswers);
				surveyQuestionAnswerDto.RedTransportToAnswers.AddRange (transportToEval.Options.Where (op => op.Value.ToLower ().StartsWith ("red")).Select (op => op.Value));
				surveyQuestionAnswerDto.RedTransportToAnswersJson = JsonConvert.SerializeObject (surveyQuestionAnswerDto.RedTransportToAnswers);
			}

			var transportToCommentQuestion = questions.FirstOrDefault (ques => ques.Question == "TransToHotelComments");
			if (transportToCommentQuestion != null) {
				surveyQuestionAnswerDto.TransportToCommentQuestionId = transportToCommentQuestion.QuestionId;
			}

			var transportFrom = questions.FirstOrDefault (ques => ques.Question == "TransFromHotel");
			if (transportFrom != null) {
				surveyQuestionAnswerDto.TransportFromColorQuestionId = transportFrom.QuestionId;
			}

			var transportFromEval = questions.FirstOrDefault (ques => ques.Question == "TransFromHotelAnswers");
			if (transportFromEval != null) {
				surveyQuestionAnswerDto.TransportFromEvalQuestionId = transportFromEval.QuestionId;
				// Same split for transport from the hotel, completing nine colour lists, each with
				// its own JSON property.
				surveyQuestionAnswerDto.GreenTransportFromAnswers.AddRange (transportFromEval.Options.Where (op => op.Value.ToLower ().StartsWith ("green")).Select (op => op.Value));
				surveyQuestionAnswerDto.GreenTransportFromAnswersJson = JsonConvert.SerializeObject (surveyQuestionAnswerDto.GreenTransportFromAnswers);
				surveyQuestionAnswerDto.YellowTransportFromAnswers.AddRange (transportFromEval.Options.Where (op => op.Value.ToLower ().StartsWith ("yellow")).Select (op => op.Value));
				surveyQuestionAnswerDto.YellowTransportFromAnswersJson = JsonConvert.SerializeObject (surveyQuestionAnswerDto.YellowTransportFromAnswers);
				surveyQuestionAnswerDto.RedTransportFromAnswers.AddRange (transportFromEval.Options.Where (op => op.Value.ToLower ().StartsWith ("red")).Select (op => op.Value));
				surveyQuestionAnswerDto.RedTransportFromAnswersJson = JsonConvert.SerializeObject (surveyQuestionAnswerDto.RedTransportFromAnswers);
			}

			var transportFromCommentQuestion = questions.FirstOrDefault (ques => ques.Question == "TransFromHotelComments");
			if (transportFromCommentQuestion != null) {
				surveyQuestionAnswerDto.TransportFromCommentQuestionId = transportFromCommentQuestion.QuestionId;
			}

			// Nothing is checked before returning: a debrief lacking HotelName yields a result
			// whose HotelNameQuestionId keeps its default.
			return surveyQuestionAnswerDto;
		}

	}
}
