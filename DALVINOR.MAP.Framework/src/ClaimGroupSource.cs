namespace DALVINOR.MAP.Framework
{
    /// <summary>
    /// Enum indicates where the ExpenseProfileClaimGroup was derived from.
    /// </summary>
    public enum ClaimGroupSource
    {
        /// <summary>
        /// 
        /// </summary>
        None,
        /// <summary>
        /// 
        /// </summary>
        NodeId,
        /// <summary>
        /// 
        /// </summary>
        CostCenter,
        Default,
        HardCoded,
        Special,
        DalvinorCalendarDetail
    }
}
