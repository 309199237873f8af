/*
 * Holds one rejected line item, found by ItemId within ExpenseClaimNum, with its amount, reason,
 * dates and expense types. It shares most fields with RejectClaim and adds ItemId, ExpenseType and
 * SubExpenseType; here EndDate is also nullable.
 */
using DALVINOR.MAP.Framework.Interfaces;
using System;

namespace DALVINOR.MAP.Framework
{
    public class RejectItem : IIdentifier
    {
        public virtual int Id { get; set; }

        [DisplayName("Employee ID")]
        public string EmployeeId { get; set; }

        [DisplayName("Claim Number")]
        public string ExpenseClaimNum { get; set; }

        public string Status { get; set; }

        [DisplayName("Item ID")]
        public int ItemId { get; set; }

        [DataType(DataType.Currency)]
        public decimal Amount { get; set; }

        [DisplayName("Reason for Rejection")]
        [DataType(DataType.MultilineText)]
        public string ReasonForRejection { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        [DisplayName("Expense Type")]
        public string ExpenseType { get; set; }

        /// <summary>
        /// SubExpenseType is shown as "Other Expense Type", next to the main ExpenseType.
        /// </summary>
        [DisplayName("Other Expense Type")]
        public string SubExpenseType { get; set; }

        public bool ClientDeleted { get; set; }

        public int ServiceId { get; set; }
    }
}
