/*
 * Holds one rejected claim: employee, claim number, status, amount, dates and the rejection
 * reason. StartDate always holds a value, but EndDate is nullable, so a claim can lack one.
 * DataTypeAttribute tags Amount as currency and the reason as multiline text.
 */
using DALVINOR.MAP.Framework.Interfaces;
using System;

namespace DALVINOR.MAP.Framework
{
    public class RejectClaim: IIdentifier
    {
        public virtual int Id { get; set; }

        [DisplayName("Employee ID")]
        public string EmployeeId { get; set; }

        [DisplayName("Claim Number")]
        public string ExpenseClaimNum { get; set; }

        public string Status { get; set; }

        [DataType(DataType.Currency)]
        public decimal Amount { get; set; }

        [DisplayName("Start Date")]
        public DateTime StartDate { get; set; }

        [DisplayName("End Date")]
        public DateTime? EndDate { get; set; }

        [DisplayName("Reason for Rejection")]
        [DataType(DataType.MultilineText)]
        public string ReasonForRejection { get; set; }

        public bool ClientDeleted { get; set; }

        public int ServiceId { get; set; }
    }
}
