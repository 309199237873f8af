/*
 * Records one action taken on an expense claim: the employee number of whoever acted, when it
 * happened, which ActivityActions value applies, and the claim's Id.
 */
using System;

namespace DALVINOR.MAP.Framework
{
    public class Activity : Interfaces.IIdentifier
    {
        [DisplayName("Employee Number")]
        public string EmployeeNumber {get; set;}

        public DateTime Timestamp { get; set; }

        [DisplayName("Action Taken")]
        public ActivityActions ActionTaken { get; set; }

        [DisplayName("Expense Claim ID")]
        public int ExpenseClaimId { get; set; }

        public virtual int Id { get; set; }
    }
}
