/*
 * Lets code read or set a claim number string on any implementing type.
 */
namespace DALVINOR.MAP.Framework.Interfaces
{
    public interface ClaimNumberIdentifier
    {
        string ExpenseClaimNumber { get; set; }
    }
}
