/*
 * Daily allowance as stored in SQLite and exchanged in JSON. Each collection appears twice: a Dto
 * list that JSON reads and writes under the base property's name, and the base list itself, which
 * is hidden from both JSON and SQLite. Local bookkeeping (key, claim link, serialized dates,
 * validation flag, server timestamp) stays out of JSON. IExpenseType members pass straight through
 * to the inherited properties.
 */
using DALVINOR.MAP.Interfaces.Model_Interfaces;
using DALVINOR.MAP.Framework;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.ExpenseModels
{
    public class DailyAllowanceExpenseDto : DailyAllowanceExpense, IExpenseType
    {
        [JsonIgnore, PrimaryKey, AutoIncrement]
        public override int Id { get; set; }

        public Guid Guid { get; set; }

        [JsonIgnore, Indexed]
        public override int ExpenseClaimId { get; set; }

        public bool IsClaim { get; set; }

        [JsonProperty("SelectedDates"), Ignore]
        public List<DailyAllowanceExpenseDateDto> SelectedDateDtos { get; set; }

        /// <summary>
        /// The base list is hidden from JSON so that "SelectedDates" names only SelectedDateDtos.
        /// Newtonsoft rejects a type in which two members claim the same JSON name.
        /// </summary>
        [JsonIgnore, Ignore]
        public override List<DailyAllowanceExpenseDate> SelectedDates { get; set; }

        /// <summary>
        /// SelectedDateDtos is not a column, so this string is the only member here that can keep
        /// the dates in the table; it is also left out of JSON.
        /// </summary>
        [JsonIgnore]
        public string SerializedSelectedDateDtos { get; set; }

        [JsonIgnore]
        public bool HasValidationErrors { get; set; }

        [Ignore]
        public int ExpenseType => 2;

        [JsonIgnore, Ignore]
        public string MainText
        {
            get
            {
                // JSON never fills SelectedDates on this type, so the suffix appears only after
                // the list is set in code. With 3 dates the result reads like "$120.00 | 3
                // Selected Dates".
                int selectedDatesCount = SelectedDates.IsNotNullOrEmpty() ? SelectedDates.Count : 0;
                return $"{ExpenseAmount:C}{(selectedDatesCount > 0 ? $" | {selectedDatesCount} Selected Dates" : string.Empty)}";
            }
        }

        [JsonIgnore, Ignore]
        public string DetailText => FormattedDate;

        [JsonIgnore, Ignore]
        public override ExpenseClaim ExpenseClaim { get; set; }

        [JsonIgnore, Ignore]
        public string FormattedDateAmount => FormattedDate + " | " + ExpenseAmount.ToString("C");

        [JsonIgnore]
        public DateTime? LastServerUpdatedDate { get; set; }

        /// <summary>
        /// Neither stored nor serialized; it exists only on the object in memory.
        /// </summary>
        [JsonIgnore, Ignore]
        public Comment NewOverlapBusinessMealComment { get; set; }

        /// <summary>
        /// Comments follow the same pattern as the dates. These Dto lists carry JSON under
        /// "OverlapBusinessMealComments" and "ListComments", while the overridden base lists are
        /// hidden from JSON and SQLite.
        /// </summary>
        [JsonProperty("OverlapBusinessMealComments"), Ignore, DataType(DataType.Comment)]
        public List<CommentDto> OverlapBusinessMealCommentsDtos { get; set; }

        [JsonIgnore, Ignore]
        public override List<Comment> OverlapBusinessMealComments { get; set; }

        [JsonProperty("ListComments"), Ignore, DataType(DataType.Comment)]
        public List<CommentDto> ListCommentsDtos { get; set; }

        [JsonIgnore, Ignore]
        public override List<Comment> ListComments { get; set; }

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
