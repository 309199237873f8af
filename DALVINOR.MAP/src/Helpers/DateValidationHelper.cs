/*
 * Flags an expense date that is older than the number of days allowed without approval. The limit
 * comes from the dynamic property set that is effective for that date. ValidationResults carries
 * the outcome, its category and a message to show the user.
 */
using System;

namespace DALVINOR.MAP.Helpers
{
    public class ValidationResults
    {
        public ValidationResultsEnum Result { get; set; }

        public ValidationResultTypes ResultType { get; set; }

        public string SuggestedMessage { get; set; }
    }

    public class DateValidationHelper
    {
        public ValidationResults ValidateDateWarnings(DateTime dateTime)
        {
            // The limit is looked up for the expense date itself, not for today.
            var dynamicPropSet = App.GetEffectiveDynamicPropertySet(dateTime);

            var maxDaysPastWithoutApproval = dynamicPropSet.MaxDaysPastWithoutApproval;
            var compareDate = DateTime.Now;
            compareDate = compareDate.AddDays(-maxDaysPastWithoutApproval);

            // compareDate.Date is midnight, limit days before now. With a limit of 30, a date
            // exactly 30 days back passes at any time of day, while a date 31 days back is earlier
            // than that midnight and warns.
            if (compareDate.Date > dateTime)
            {
                return new ValidationResults
                {
                    Result = ValidationResultsEnum.Warn,
                    ResultType = ValidationResultTypes.MaxDaysWithoutApproval,
                    SuggestedMessage = string.Format("Submitting expenses older than {0} days requires approval by the Secretary-Treasurer", maxDaysPastWithoutApproval)
                };
            }
            // On pass, ResultType keeps its default and SuggestedMessage stays null.
            return new ValidationResults
            {
                Result = ValidationResultsEnum.Pass
            };
        }
    }
}
