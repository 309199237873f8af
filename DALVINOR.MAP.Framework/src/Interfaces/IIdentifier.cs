/*
 * Gives implementers a settable integer Id; OtherExpense, OtherExpenseType, RejectClaim and
 * RejectItem implement it.
 */
namespace DALVINOR.MAP.Framework.Interfaces
{
    public interface IIdentifier
    {
        int Id { get; set; }
    }
}
