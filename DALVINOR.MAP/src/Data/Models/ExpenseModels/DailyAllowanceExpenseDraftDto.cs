/*
 * Draft form of a daily allowance that holds its selected dates both as a list, carried in JSON
 * under "SelectedDates", and as a string column for the local table. Guid and IsClaim are table
 * columns that also go to JSON. IExpenseType members pass straight through to the inherited
 * properties, so both views share one value.
 */
using DALVINOR.MAP.Interfaces.Model_Interfaces;
using DALVINOR.MAP.Framework;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.ExpenseModels
{
    /// <summary>
    /// Draft copy of a daily allowance. Unlike DailyAllowanceExpenseDto, its dates, serialized
    /// dates, validation flag and server date stay in JSON.
    /// </summary>
    public class DailyAllowanceExpenseDraftDto : DailyAllowanceExpense, IExpenseType
    {
        [JsonIgnore, PrimaryKey, AutoIncrement]
        public override int Id { get; set; }

        public Guid Guid { get; set; }

        [JsonIgnore, Indexed]
        public override int ExpenseClaimId { get; set; }

        public bool IsClaim { get; set; }

        /// <summary>
        /// This list is not a SQLite column, so SerializedSelectedDateDtos is the only member here
        /// that can hold the dates in the table.
        /// </summary>
        [JsonProperty("SelectedDates"), Ignore]
        public List<DailyAllowanceExpenseDateDto> SelectedDateDtos { get; set; }

        public string SerializedSelectedDateDtos { get; set; }

        public bool HasValidationErrors { get; set; }

        /// <summary>
        /// Fixed at 2, the same value DailyAllowanceExpenseDto reports, so this number alone does
        /// not tell a draft from a saved allowance.
        /// </summary>
        public int ExpenseType => 2;

        [JsonIgnore, Ignore]
        public string MainText
        {
            get
            {
                // Counts the inherited SelectedDates, not SelectedDateDtos. The suffix appears
                // only when the count is above zero, for example "$120.00 | 3 Selected Dates",
                // with the currency symbol taken from the current culture.
                int selectedDatesCount = SelectedDates.IsNotNullOrEmpty() ? SelectedDates.Count : 0;
                return $"{ExpenseAmount:C}{(selectedDatesCount > 0 ? $" | {selectedDatesCount} Selected Dates" : string.Empty)}";
            }
        }

        [JsonIgnore, Ignore]
        public string DetailText => FormattedDate;

        [JsonIgnore, Ignore]
        public override ExpenseClaim ExpenseClaim { get; set; }

        /// <summary>
        /// Joins FormattedDate and the amount, in the current culture's currency format, with " |
        /// ".
        /// </summary>
        [JsonIgnore, Ignore]
        public string FormattedDateAmount => FormattedDate + " | " + ExpenseAmount.ToString("C");

        public DateTime? LastServerUpdatedDate { get; set; }

        #region IExpenseType

        string IExpenseType.EmployeeId
        {
            get { return EmployeeId; }
            set { EmployeeId = value; }
        }

        string IExpenseType.LineItemRejectionComment
        {
            get { return LineItemRejectionComment; }
            set { LineItemRejectionComment = value; }
        }

        string IExpenseType.LineItemAmountEditComment
        {
            get { return LineItemAmountEditComment; }
            set { LineItemAmountEditComment = value; }
        }

        string IExpenseType.LineItemApproverComment
        {
            get { return LineItemApproverComment; }
            set { LineItemApproverComment = value; }
        }

        string IExpenseType.Status
        {
            get { return Status; }
            set { Status = value; }
        }

        string IExpenseType.DuplicateEntryComment
        {
            get { return DuplicateEntryComment; }
            set { DuplicateEntryComment = value; }
        }
        #endregion
    }
}
