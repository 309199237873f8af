/*
 * Describes one pair of entries suspected to be duplicates for an employee: the expense type, the
 * employee and their name, and for each of two claims its number, date, amount, detail and status.
 * The fields come in matched pairs, with the Claim1 and Status1 fields for one side and the Claim2
 * and Status2 fields for the other, so any field added for one side needs its twin.
 */
using System;

namespace DALVINOR.MAP.Framework
{
    public class ExpenseClaimsDuplicates : Interfaces.DuplicatesIdentifier
    {
        [DisplayName("Expense Type")]
        public string ExpType{ get; set; }
        [DisplayName("Employee")]
        public string Emp { get; set; }
        [DisplayName("Employee First Name")]
        public string FirstName { get; set; }
        [DisplayName("Employee Last Name")]
        public string LastName { get; set; }

        [DisplayName("Claim 1")]
        public string Claim1 { get; set; }
        [DisplayName("Claim 2")]
        public string Claim2 { get; set; }

        [DisplayName("Claim 1 Date")]
        public DateTime Claim1Date { get; set; }

        [DisplayName("Claim 2 Date")]
        public DateTime Claim2Date { get; set; }

        [DisplayName("Claim 1 Amount")]
        public decimal Claim1Amount { get; set; }

        [DisplayName("Claim 2 Amount")]
        public decimal Claim2Amount { get; set; }

        [DisplayName("Claim 1 Detail")]
        public string Claim1Detail { get; set; }

        [DisplayName("Claim 2 Detail")]
        public string Claim2Detail { get; set; }

        [DisplayName("Claim 1 Status")]
        public string Status1 { get; set; }

        [DisplayName("Claim 2 Status")]
        public string Status2 { get; set; }
    }
}
