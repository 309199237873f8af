/*
 * Holds one AFE entry linked to an expense claim: its number, an amount, comments, a creation date
 * and an archive flag. ExpenseClaimId and the ExpenseClaim reference both identify the owning
 * claim, so the two should agree.
 */
using System;

namespace DALVINOR.MAP.Framework
{
    //AFE will be added to ExpenseClaim
    public class AFE : Interfaces.IIdentifier
    {
        public virtual int Id { get; set; }
        public virtual int ExpenseClaimId { get; set; }
		
		[DisplayName("AFE Number")]
        public int AFENumber { get; set; }

        [DisplayName("Amount")]
        public decimal AFEAmount { get; set; }

        [DisplayName("Comments")]
        public string Comments { get; set; }

        public DateTime CreatedDate { get; set; }

        public Boolean IsArchived { get; set; }

        public virtual ExpenseClaim ExpenseClaim { get; set; }
    }
}
