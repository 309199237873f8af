/*
 * Helpers for attachment documents: a display name cut from a file name, and a user-facing label
 * for each document type.
 */
using System;
using System.Linq;

namespace DALVINOR.MAP.Data.Models.ExpenseModels
{
    public static class DocumentTypes
    {
        public static string GetDocDisplayName(string filename)
        {
            // Takes the text after the last underscore, so "a_b_receipt.jpg" gives "receipt.jpg";
            // a name with no underscore comes back whole.
            return filename.Split('_').Last();
        }
        public enum Types
        {
            BusinessReceipt,
            BusinessDoc,
            BusinessPreApprovalImage,
            OtherExpenseReceipt,
            OtherExpenseDoc,
            All,
        }

        public static string ToName(this Types type)
        {
            switch (type)
            {
                case Types.BusinessReceipt:
                    return "Receipt";
                case Types.BusinessDoc:
                    return "Document";
                case Types.BusinessPreApprovalImage:
                    return "Pre-approval Image";
                case Types.OtherExpenseReceipt:
                    return "Receipt";
                case Types.OtherExpenseDoc:
                    return "Document";
                default:
                    // All gives an empty label. Business and other-expense types share the labels
                    // "Receipt" and "Document".
                    return string.Empty;
            }
        }
    }
}
