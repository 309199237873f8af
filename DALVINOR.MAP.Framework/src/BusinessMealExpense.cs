/*
 * Holds one business meal line item on an expense claim: its date, amount, tip, attendees, meal
 * category, file locations and status. It also carries separate comment fields for the duplicate
 * reason, the user, rejection, amount edits and the approver. Flags record which limit checks the
 * item passed, including a separate treasurer date limit. ExpenseClaimId and the ExpenseClaim
 * reference both identify the owning claim.
 */
using DALVINOR.MAP.Framework.Interfaces;
using System;

namespace DALVINOR.MAP.Framework
{
    public class BusinessMealExpense : Interfaces.IIdentifier, Interfaces.IExpenseTypeFileUris
    {
        public virtual int Id { get; set; }

        public virtual int ExpenseClaimId { get; set; }

        public string EmployeeId { get; set; }

        public DateTime Date { get; set; }

        [DataTypeAttribute(DataType.Currency)]
        public Decimal BusinessMealExpenseAmount { get; set; }

        /// <summary>
        /// Receipts and attached documents each live in one string rather than a collection, so any
        /// split into individual locations happens outside this class.
        /// </summary>
        public string ReceiptUris { get; set; }

        public string AttachedDocUris { get; set; }

        public string Attendees { get; set; }

        public string Status { get; set; }

        [DisplayName("Possible Duplicate Reason")]
        [DataTypeAttribute(DataType.MultilineText)]
        public string DuplicateEntryComment { get; set; }

        [DisplayName("Comments From User")]
        [DataTypeAttribute(DataType.MultilineText)]
        public string Comments { get; set; }
        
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

        [DisplayName("Passed Date Limit")]
        public bool PassedDateLimit { get; set; }
        
        [DisplayName("Meal Category")]
        public string MealCategory { get; set; }

        /// <summary>
        /// Unlike the neighbouring boolean limit flags, the cap result is a string, so it can hold
        /// more than a pass or fail value.
        /// </summary>
        [DisplayName("Passed Caps Limit")]
        public string PassedCapLimits { get; set; }

        [DisplayName("Passed Tips Limit")]
        public bool PassedTipLimit { get; set; }

        [DataTypeAttribute(DataType.Currency)]
        public decimal TipAmount
        {
            get;
            set;
        } 

        public string PreApproval { get; set; }

        [DisplayName("Passed Treasurer Date Limit")]
        public bool PassedTreasurerDateLimit { get; set; }

        public virtual ExpenseClaim ExpenseClaim { get; set; }
    }
}
