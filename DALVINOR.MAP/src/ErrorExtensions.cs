/*
 * Extension helpers that turn a validation message into a failed ServiceResult, and an exception
 * into its base message framed by optional text.
 */
using System;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP
{
	public static class ErrorExtensions
	{
		static public ServiceResult MakeFalseServiceResult (this string validationErrors, bool canceled = false)
		{
			ServiceResult serviceResult = new ServiceResult () {
				Result = false,
				Canceled = canceled,
				ValidationErrors = validationErrors
			};

			return serviceResult;
		}

		static public string GetInnerExceptionsForDebugOrQa (
			this Exception outerException,
			string initialMessage = null,
			string endingMessage = null
		)
		{
			if (outerException == null)
				return $"{initialMessage ?? string.Empty}\n{endingMessage ?? string.Empty}";
			// With "A" and "B" this gives "A\n\nmsg\nB"; an empty first message still leaves one
			// newline before the base message.
			return $"{(string.IsNullOrEmpty (initialMessage) ? string.Empty : initialMessage + "\n") + "\n" + outerException.GetBaseException ().Message}{(string.IsNullOrEmpty (endingMessage) ? string.Empty : "\n" + endingMessage)}";
		}
	}
}
