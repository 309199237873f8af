namespace DALVINOR.MAP.Framework
{
    /// <summary>
    /// Defines all activities that can append to the Activity collection of an expense.
    /// </summary>
    public enum ActivityActions
    {
        /// <summary>
        /// Members have no explicit values, so adding one anywhere but the end renumbers the rest
        /// and breaks stored integers.
        /// </summary>
        ClaimCreated,
        ClaimSentToApprover,
        ClaimSentToTreasurer,
        ClaimRejected,
        ClaimSentToPendingRejection,
        ClaimSentToReadyToPay,
        ClaimReadyToPaySaved,
        ClaimSubmittedSaved,
        OtherExpenseAdded,
        ApproverReassigned,
        ClaimAutoRejectedByServer,
        ClaimAutoRejectedByClient,
        SplitDEA,
        UpdateClaimNumber,
        OtherExpenseRemoved
    }
}
