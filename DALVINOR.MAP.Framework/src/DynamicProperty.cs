/*
 * Holds one set of configurable expense rules valid from StartDate to EndDate. It covers business
 * meal maximums per meal, a tip percentage, day limits for late claims, and daily allowance rates
 * and monthly limits. Role-based caps are kept as JSON strings. GetDefault builds a fallback set
 * with fixed values.
 */
using System;

namespace DALVINOR.MAP.Framework
{
    public class DynamicProperty : Interfaces.IIdentifier 
    {
        public int Id { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public decimal BreakfastMaxAmount { get; set; }

        public decimal LunchMaxAmount { get; set; }

        public decimal DinnerMaxAmount { get; set; }

        public decimal SnackMaxAmount { get; set; }

        /// <summary>
        /// Stored as a fraction rather than a whole percentage: the default 0.2M stands for 20%.
        /// </summary>
        public decimal TipMaxPercent { get; set; }

        public decimal OverlapBMSubtractionAmount { get; set; }

        public int MaxDaysPastWithoutApproval { get; set; }

        public int MaxDaysPastAllowed { get; set; }

        public int DeaNormalMonthlyLimit { get; set; }

        /// <summary>
        /// JSON text shaped as a list of DailyAllowanceMonthlyCaps entries; this class stores the
        /// text and never parses it.
        /// </summary>
        public string DeaExceptionMonthlyCaps { get; set; }

        /// <summary>
        /// A composite format string with two placeholders, {0} and {1}, to be filled in by the
        /// caller.
        /// </summary>
        public string DeaExceptionMonthlyLimitMessage { get; set; } 

        public decimal DeaLocalRate { get; set; }

        public decimal DeaAwayRate { get; set; }

        public decimal DeaTaxableRate { get; set; }

        /// <summary>
        /// BusinessMealCaps and PreApprovalImageNotRequired are also JSON lists keyed by RoleName;
        /// the first matches the shape of the BusinessMealCaps class.
        /// </summary>
        public string BusinessMealCaps { get; set; }

        public string PreApprovalImageNotRequired { get; set; }

        #region Misc

        /// <summary>
        /// StartDate at DateTime.MinValue and EndDate three years past today, with the time
        /// stripped, make the default range cover every earlier claim. Because EndDate comes from
        /// DateTime.Now, the end date depends on when this method is called.
        /// </summary>
        public static DynamicProperty GetDefault()
        {
            var defaultProperties = new DynamicProperty()
            {
                StartDate = DateTime.MinValue,
                EndDate = DateTime.Now.AddYears(3).Date,
                BreakfastMaxAmount = 20,
                LunchMaxAmount = 25,
                DinnerMaxAmount = 60,
                SnackMaxAmount = 10,
                TipMaxPercent = 0.2M,
                MaxDaysPastWithoutApproval = 90,
                MaxDaysPastAllowed = 120,
                DeaNormalMonthlyLimit = 20,
                DeaExceptionMonthlyCaps = @"[{""RoleName"":""PBS INSTRUCTORS"",""DisplayRoleName"":""PBS Instructors"",""Cap"":20},{""RoleName"":""Expense Administrator"",""DisplayRoleName"":""Expense Administrator"",""Cap"":20}]",
                DeaExceptionMonthlyLimitMessage = @"{0} cannot claim over {1} days per month.",
                DeaLocalRate = 35,
                DeaAwayRate = 59,
                DeaTaxableRate = 54,
                BusinessMealCaps = @"[{""RoleName"":""NC GOVERNMENT AFFAIRS"",""Cap"":100},{""RoleName"":""BOS Chair"",""Cap"":100},{""RoleName"":""ORD Chair"",""Cap"":100},{""RoleName"":""DFW Chair"",""Cap"":100},{""RoleName"":""LAX Chair"",""Cap"":100},{""RoleName"":""MIA Chair"",""Cap"":100},{""RoleName"":""LGA Chair"",""Cap"":100},{""RoleName"":""STL Chair"",""Cap"":100},{""RoleName"":""DCA Chair"",""Cap"":100},{""RoleName"":""CLT Chair"",""Cap"":100},{""RoleName"":""PHL Chair"",""Cap"":100},{""RoleName"":""PHX Chair"",""Cap"":100},{""RoleName"":""Expense Administrator"",""Cap"":100}]",
                PreApprovalImageNotRequired = @"[{""RoleName"":""DALVINORMember""}]",
                OverlapBMSubtractionAmount = 0
            };

            return defaultProperties;
        }
        #endregion
    }
}
