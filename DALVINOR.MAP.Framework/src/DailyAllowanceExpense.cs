/*
 * Holds a daily expense allowance claimed for one month of an expense claim. It keeps the month,
 * the individual days claimed, comments, and a total amount split into taxable and non-taxable
 * parts for away and local. Like the business meal line item, it carries per-item comment fields,
 * limit flags, a status and a source type for exceptions. FormattedDate derives a display label
 * from the month and is left out of JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DALVINOR.MAP.Framework
{
    public class DailyAllowanceExpense : Interfaces.IIdentifier
    {
        public virtual int Id { get; set; }
        
        public virtual int ExpenseClaimId { get; set; }

        public string EmployeeId { get; set; }
                
        // Converting with Json .Net
        [JsonConverter(typeof(IgnoreTypeDateTimeConverter))]
        public DateTime ExpenseMonthYear { get; set; }

        /// <summary>
        /// Each entry is one claimed day, linked back through its own DailyAllowanceExpenseId and
        /// DailyAllowanceExpense reference.
        /// </summary>
        public virtual List<DailyAllowanceExpenseDate> SelectedDates { get; set; }

        public virtual List<Comment> OverlapBusinessMealComments { get; set; }

        [DataTypeAttribute(DataType.MultilineText)]
        public string Comments { get; set; }

        /// <summary>
        /// ListComments holds Comment records, while Comments above is a single free-text string;
        /// the two are independent.
        /// </summary>
        [DataTypeAttribute(DataType.MultilineText)]
        public virtual List<Comment> ListComments { get; set; }

        [DisplayName("Daily Expense Allowance Amount")]
        [DataTypeAttribute(DataType.Currency)]
        public decimal ExpenseAmount { get; set; }

        /// <summary>
        /// The four taxable and non-taxable amounts are stored fields beside ExpenseAmount, and
        /// nothing in this class derives one from the others, so they must be kept in step by
        /// whoever sets them.
        /// </summary>
        [DisplayName("Taxable Away Amount")]
        [DataTypeAttribute(DataType.Currency)]
        public decimal TaxableAwayAmount { get; set; }

        [DisplayName("Taxable Local Amount")]
        [DataTypeAttribute(DataType.Currency)]
        public decimal TaxableLocalAmount { get; set; }

        [DisplayName("Non Taxable Away Amount")]
        [DataTypeAttribute(DataType.Currency)]
        public decimal NonTaxableAwayAmount { get; set; }

        [DisplayName("Non Taxable Local Amount")]
        [DataTypeAttribute(DataType.Currency)]
        public decimal NonTaxableLocalAmount { get; set; }

        public string Status { get; set; }

        // DEA Exceptions
        public ExpenseSourceType SourceType { get; set; }

        // Business Meal Cap Exceptions
        [DisplayName("Passed Date Limit")]
        public bool PassedDateLimit { get; set; }

        [DisplayName("Passed Caps Limit")]
        public string PassedCapLimits { get; set; }

        [DisplayName("Possible Duplicate Reason")]
        [DataTypeAttribute(DataType.MultilineText)]
        public string DuplicateEntryComment { get; set; }

        [DisplayName("Line Item Rejection Comments")]
        [DataTypeAttribute(DataType.MultilineText)]
        public string LineItemRejectionComment { get; set; }

        [DisplayName("Line Item Amount Edit Comments")]
        [DataTypeAttribute(DataType.MultilineText)]
        public string LineItemAmountEditComment { get; set; }

        [DisplayName("Line Item Approver Comments")]
        [DataTypeAttribute(DataType.MultilineText)]
        public string LineItemApproverComment { get; set; }

        public bool LineItemRejection { get; set; }

        public int ServiceId { get; set; }

        [DisplayName("Passed Treasurer Date Limit")]
        public bool PassedTreasurerDateLimit { get; set; }

        /// <summary>
        /// Formatting uses the current culture and drops the day and time, so every value within
        /// one month gives the same text: the full month name followed by the four-digit year.
        /// JsonIgnore keeps this read-only value out of serialised output.
        /// </summary>
        [JsonIgnore]
        public string FormattedDate
        {
            get
            {
                return ExpenseMonthYear.ToString("MMMM yyyy");
            }
        }

        public virtual ExpenseClaim ExpenseClaim { get; set; }

    }
}
