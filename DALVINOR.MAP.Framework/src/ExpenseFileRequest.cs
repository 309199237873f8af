/*
 * Requests files for one expense claim and expense type, grouped into business meal and other
 * expense sections. Each section lists line item ids and, for each kind of file, pairs an int
 * field named with "Number" with a list of strings. The int and the list are separate values, and
 * nothing here keeps them consistent.
 */
using System.Collections.Generic;

namespace DALVINOR.MAP.Framework
{
    public class ExpenseFileRequest
    {
        public string ExpenseNumber { get; set; }

        public string ExpenseType { get; set; }

        #region Business Meal

        public int[] BusinessMealExpenseIds { get; set; }

        public int BusinessMealReceiptNumber { get; set; }

        public List<string> BusinessMealExpenseImages { get; set; }

        public int BusinessMealPreapprovalImageNumber { get; set; }

        public List<string> BusinessMealExpensePreapprovalImages { get; set; }

        public int BusinessMealAttachedDocNumber { get; set; }

        public List<string> BusinessMealExpenseAttachedDocs { get; set; }

        #endregion

        #region Other Expense

        public int[] OtherExpenseIds { get; set; }

        public int OtherReceiptNumber { get; set; }

        public List<string> OtherExpenseImages { get; set; }

        public int OtherAttachedDocNumber { get; set; }

        public List<string> OtherExpenseAttachedDocs { get; set; }
        #endregion
    }
}
