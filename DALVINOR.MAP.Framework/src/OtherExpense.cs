/*
 * Holds one other-expense line of an expense claim: its type code, date range, amount, status,
 * file URI strings and the comments left on it. The DataType attribute marks the four comment
 * strings as multiline text, and display names label several fields. ExpenseClaimId holds the
 * owning claim's key, and the virtual ExpenseClaim property in the lazy-loaded region refers to
 * that same claim.
 */
using System;
using DALVINOR.MAP.Framework.Interfaces;

namespace DALVINOR.MAP.Framework
{
    public class OtherExpense : IIdentifier, IExpenseTypeFileUris
    {
        /// <summary>
        /// Id and ExpenseClaimId are virtual, so a derived type can override them.
        /// </summary>
        public virtual int Id { get; set; }

        public virtual int ExpenseClaimId { get; set; }

        public string EmployeeId { get; set; }

        public string OtherExpenseTypeCode { get; set; }

        // Current name of ExpenseTypeCode
        public string Type { get; set; }

        /// <summary>
        /// ReceiptUris and AttachedDocUris fulfil IExpenseTypeFileUris, with each set of URIs kept
        /// in a single string.
        /// </summary>
        public string ReceiptUris { get; set; }

        public string AttachedDocUris { get; set; }

        public bool MultipleDays { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public string Comments { get; set; }

        public decimal OtherExpenseAmount { get; set; }

        public string Status { get; set; }

        [DataType(DataType.MultilineText)]
        [DisplayName("Possible Duplicate Reason")]
        public string DuplicateEntryComment { get; set; }

        [DataType(DataType.MultilineText)]
        [DisplayName("Line Item Rejection Comments")]
        public string LineItemRejectionComment { get; set; }

        [DataType(DataType.MultilineText)]
        [DisplayName("Line Item Amount Edit Comments")]
        public string LineItemAmountEditComment { get; set; }

        [DataType(DataType.MultilineText)]
        [DisplayName("Line Item Approver Comments")]
        public string LineItemApproverComment { get; set; }

        /// <summary>
        /// LineItemRejection is the flag, and LineItemRejectionComment holds the text that goes
        /// with it.
        /// </summary>
        public bool LineItemRejection { get; set; }

        public int ServiceId { get; set; }

        [DisplayName("Passed Date Limit")]
        public bool PassedDateLimit { get; set; }

        [DisplayName("Passed Treasurer Date Limit")]
        public bool PassedTreasurerDateLimit { get; set; }

        #region Lazy Loaded Properties

        public virtual ExpenseClaim ExpenseClaim { get; set; }

        #endregion

        // Used by the approver when an expense is flagged and entered by the admin

        public bool AddedByAdmin { get; set; }
	}
}
