/*
 * Describes one posting batch of expense claims, keyed by BatchNumber: when it was created and
 * posted, whether it was posted, its Trx_Ctrl_Num, and whether a flattened copy exists and where.
 * Posted and Flatten are nullable, so each can also be left unset.
 */
using System;

namespace DALVINOR.MAP.Framework
{
    public class ExpenseBatchIndex : Interfaces.BatchIdentifier
    {
        public virtual int BatchNumber { get; set; }

        [DisplayName("Created Date")]
        public DateTime CreatedDate { get; set; }

        [DisplayName("Posted Date")]
        public DateTime PostedDate { get; set; }

        [DisplayName("Posted")]
        public bool? Posted { get; set; }

        [DisplayName("Trx_Ctrl_Num")]
        public string Trx_Ctrl_Num { get; set; }

        [DisplayName("Flatten")]
        public bool? Flatten { get; set; }

        [DisplayName("Flatten Uri")]
        public string FlattenUri { get; set; }
    }
}
