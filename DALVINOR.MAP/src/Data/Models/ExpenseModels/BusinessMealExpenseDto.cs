/*
 * Business meal expense with a local SQLite key, an indexed link to its claim and text for list
 * display. Local-only members (Id, ExpenseClaimId, HasValidationErrors, ExpenseClaim) are left out
 * of JSON, and computed ones are left out of the table. Every IExpenseType member passes straight
 * through to the inherited property, so interface callers and class callers read and write the
 * same value.
 */
using DALVINOR.MAP.Framework;
using Newtonsoft.Json;
using SQLite;
using System;
using DALVINOR.MAP.Interfaces.Model_Interfaces;

namespace DALVINOR.MAP.Data.Models.ExpenseModels
{
    public class BusinessMealExpenseDto : BusinessMealExpense, IExpenseType
    {
        [JsonIgnore, PrimaryKey, AutoIncrement]
        public override int Id { get; set; }

        [JsonIgnore, Indexed]
        public override int ExpenseClaimId { get; set; }

        [JsonIgnore]
        public bool HasValidationErrors { get; set; }

        /// <summary>
        /// Fixed at 0. It still goes to JSON, because only SQLite's Ignore is applied.
        /// </summary>
        [Ignore]
        public int ExpenseType => 0;

        [JsonIgnore, Ignore]
        public string MainText
        {
            get
            {
                // Reading MainText rewrites a null Attendees as empty, so this getter changes the
                // object.
                if (Attendees == null)
                    Attendees = string.Empty;

                // Attendees are counted by splitting on ", " and dropping empty parts. "A, B"
                // gives 2; an empty string gives 0, and then no attendee suffix is added.
                int attendeesCount = Attendees.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries).Length;

                return $"{BusinessMealExpenseAmount:C}{(attendeesCount > 0 ? $" | {attendeesCount} Attendees" : string.Empty)}";
            }
        }

        /// <summary>
        /// Null while Date is still DateTime.MinValue, the default for an unset date; otherwise a
        /// long date such as "March 4, 2021".
        /// </summary>
        [JsonIgnore, Ignore]
        public string DetailText => Date > DateTime.MinValue ? Date.ToString("MMMM d, yyyy") : null;

        [JsonIgnore, Ignore]
        public override ExpenseClaim ExpenseClaim { get; set; }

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
