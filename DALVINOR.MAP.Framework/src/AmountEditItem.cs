/*
 * Records a change to the amount of one line item on an expense claim, keeping the amounts before
 * and after, the item's dates and expense types, and the reason given. The claim is referenced by
 * its number string, not by a numeric Id.
 */
using System;

namespace DALVINOR.MAP.Framework
{
    public class AmountEditItem : Interfaces.IIdentifier
    {
        public virtual int Id { get; set; }

        [DisplayName("Employee ID")]
        public string EmployeeId { get; set; }

        [DisplayName("Claim Number")]
        public string ExpenseClaimNum { get; set; }

        public string Status { get; set; }

        [DisplayName("Item ID")]
        public int ItemId { get; set; }

        /// <summary>
        /// Both amounts are kept, so the size of an edit reads as NewAmount minus OldAmount; for
        /// example, 45.00 changed to 30.00 gives -15.00.
        /// </summary>
        [DataTypeAttribute(DataType.Currency)]
        public decimal OldAmount { get; set; }
                
        [DataTypeAttribute(DataType.Currency)]
        public decimal NewAmount { get; set; }

        [DisplayName("Start Date")]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// EndDate is nullable while StartDate is not, so an edit can carry only a start date.
        /// </summary>
        [DisplayName("End Date")]
        public DateTime? EndDate { get; set; }

        [DisplayName("Expense Type")]
        public string ExpenseType { get; set; }

        [DisplayName("Other Expense Type")]
        public string SubExpenseType { get; set; }

        [DisplayName("Reason for Edit")]
        [DataTypeAttribute(DataType.MultilineText)]
        public string Comment { get; set; }

        public bool ClientDeleted { get; set; }

        public int ServiceId { get; set; }
    }
}
