/*
 * Models a whole expense claim: the claimant's identity and address, cost center and job codes,
 * approver and treasurer, status, period and key dates, signatures, totals, and the line items it
 * owns. Business meal, other expense and daily allowance line items and AFE entries hang off it as
 * lists. The business meal, daily allowance and AFE types point back through their ExpenseClaimId
 * and ExpenseClaim reference. Several optional fields are left out of JSON when null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DALVINOR.MAP.Framework
{
    public class ExpenseClaim : Interfaces.IIdentifier
    {
        public virtual int Id { get; set; }

        [DisplayName("Claim Number")]
        public string ExpenseClaimNumber { get; set; }

        [DisplayName("ID")]
        public string EmployeeId { get; set; }

        [DisplayName("First Name")]
        public string FirstName { get; set; }

        [DisplayName("Middle Initial")]
        public string MiddleInitial { get; set; }

        [DisplayName("Last Name")]
        public string LastName { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        [DisplayName("Zip Code")]
        public string Zip { get; set; }

        [DisplayName("Address Updated")]
        public bool? NewAddress { get; set; }

        [DisplayName("Email Address")]
        [DataTypeAttribute(DataType.EmailAddress)]
        public string EmailAddress { get; set; }

        public string BidStatus { get; set; }

        [DisplayName("Expense Claim Purpose")]
        public string PurposeOfExpense { get; set; }

        /// <summary>
        /// CommitteeName and CostCenter both carry the label "Cost Center", so the label alone does
        /// not tell them apart.
        /// </summary>
        [DisplayName("Cost Center")]
        public string CommitteeName { get; set; }

        public int ParentNodeId { get; set; }

        public string DomicileCommitteeNodeId { get; set; }

        public ClaimGroupSource DomicileCommitteeType { get; set; }

        /// <summary>
        /// The labels are crossed relative to the names: JobCode shows as "Project Code" and
        /// JobCodeDescription shows as "Job Code".
        /// </summary>
        [DisplayName("Project Code")]
        public string JobCode { get; set; }

        [DisplayName("Job Code")]
        public string JobCodeDescription { get; set; }

        [DisplayName("IC Code")]
        public string IcCode { get; set; }

        [DisplayName("Approver")]
        public string ApproverName { get; set; }

        [DisplayName("Approver Email")]
        public string ApproverEmail { get; set; }

        /// <summary>
        /// Approver and Treasurer are unlabelled strings kept beside the labelled ApproverName and
        /// TreasurerName.
        /// </summary>
        public string Approver { get; set; }

        [DisplayName("Treasurer")]
        public string TreasurerName { get; set; }

        public string Treasurer { get; set; }

        public string Status { get; set; }

        [DataTypeAttribute(DataType.MultilineText)]
        public virtual List<Comment> Comments { get; set; }

        [DisplayName("Start Date")]
        public DateTime PeriodOfExpenseStartDate { get; set; }

        [DisplayName("End Date")]
        public DateTime PeriodOfExpenseEndDate { get; set; }

        [DisplayName("Date Submitted")]
        public DateTime DateSubmitted { get; set; }

        /// <summary>
        /// DateApproved and SignatureDate are nullable, unlike DateSubmitted, so they can stay
        /// empty while the claim is not yet approved or signed.
        /// </summary>
        [DisplayName("Date Approved")]
        public DateTime? DateApproved { get; set; }

        [DisplayName("Claimer's Signature")]
        public string Signature { get; set; }

        [DisplayName("Claimer's Signature Date")]
        public DateTime? SignatureDate { get; set; }

        /// <summary>
        /// The committee chairman and secretary-treasurer signature fields are omitted from JSON
        /// output whenever they are null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CommitteeChairmanSignature { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? CommitteeChairmanSignatureDate { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SecOfTreasurerSignature { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? SecOfTreasurerSignatureDate { get; set; }

        /// <summary>
        /// Nothing in this class sums the line item lists into these totals, so code that changes
        /// line items must update the totals as well.
        /// </summary>
        [DisplayName("Total Business Meal Expense Amount")]
        [DataTypeAttribute(DataType.Currency)]
        public decimal TotalBusinessMealAmount { get; set; }

        [DisplayName("Total Other Expense Amount")]
        [DataTypeAttribute(DataType.Currency)]
        public decimal TotalOtherExpenseAmount { get; set; }

        [DisplayName("Total Daily Expense Allowance Amount")]
        [DataTypeAttribute(DataType.Currency)]
        public decimal TotalDailyAllowanceExpenseAmount { get; set; }

        /// <summary>
        /// TotalTaxAmount and TotalNonTaxAmount have no display attributes, unlike the other
        /// totals.
        /// </summary>
        public decimal TotalTaxAmount { get; set; }

        public decimal TotalNonTaxAmount { get; set; }

        [DisplayName("Total Claim Amount")]
        [DataTypeAttribute(DataType.Currency)]
        public decimal TotalExpenseClaimAmount { get; set; }

        [DisplayName("Possible Duplicate Reason")]
        [DataTypeAttribute(DataType.MultilineText)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DuplicateEntryComment { get; set; }

        public bool DuplicateExpenseType { get; set; }

        [DisplayName("Transaction ID")]
        public string TransactionId { get; set; }

        [DisplayName("Cost Center")]
        public string CostCenter { get; set; }

        [DisplayName("Attached PDFs")]
        public string AttachedDocUri { get; set; }

        /// <summary>
        /// A byte array left out of JSON when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public byte[] RowVersion { get; set; }

        [DisplayName("Posted Date")]
        public DateTime PostedDate { get; set; }

        [DisplayName("Jrnl #")]
        public string Trx_Ctrl_Num { get; set; }

        [DisplayName("Require Supervisor Review")]
        public bool RequireReview { get; set; }

        /// <summary>
        /// Labelled "Previous Bin", it keeps an earlier status value next to the current Status.
        /// </summary>
        [DisplayName("Previous Bin")]
        public string PreviousStatus { get; set; }

        /// <summary>
        /// Both limit flags are stored values set from outside; this class does not compute them.
        /// </summary>
        public virtual bool HasExceededDeaLimit { get; set; }

        public virtual bool HasExceededTreasurerLimit { get; set; }

        /// <summary>
        /// The four lists start out null, because nothing here creates them, so callers must check
        /// for null or assign a list before adding items.
        /// </summary>
        [DisplayName("Business Meal Expenses")]
        public virtual List<BusinessMealExpense> BusinessMealExpenses { get; set; }

        [DisplayName("Other Expenses")]
        public virtual List<OtherExpense> OtherExpenses { get; set; }

        [DisplayName("Daily Expense Allowances")]
        public virtual List<DailyAllowanceExpense> DailyAllowanceExpenses { get; set; }

        [DisplayName("AFEs")]
        public virtual List<AFE> AFEs { get; set; }
    }
}
