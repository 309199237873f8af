namespace DALVINOR.MAP.Framework
{
    /// <summary>
    ///
    /// </summary>
    public enum ExpenseSourceType
    {
        /// <summary>
        ///
        /// </summary>
        Dalvinor = 0,

        /// <summary>
        ///
        /// </summary>
        Pbs = 1
    }
}
