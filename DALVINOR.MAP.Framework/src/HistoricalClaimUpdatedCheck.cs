namespace DALVINOR.MAP.Framework
{
    /// <summary>
    /// Class to use to get the concurrency check from Database
    /// </summary>
    public class HistoricalClaimUpdatedCheck
    {
        /// <summary>
        /// RowVerion
        /// </summary>
        public byte[] RowVersion { get; set; }

        /// <summary>
        ///  Expenses claim number
        /// </summary>
        public string ExpenseClaimNumber { get; set; }
    }
}
