/*
 * Links one expense claim, identified by its claim number, to the batch it was placed in, with an
 * optional batch date.
 */
using System;

namespace DALVINOR.MAP.Framework
{
    public class ExpenseClaimsBatchInfo : Interfaces.BatchIdentifier, Interfaces.ClaimNumberIdentifier
    {
        [DisplayName("Batch Number")]
        public virtual int BatchNumber { get; set; }

        [DisplayName("Expense Claim Number")]
        public virtual string ExpenseClaimNumber { get; set; }

        [DisplayName("Batch Date")]
        public DateTime? BatchDate { get; set; }
    }
}
