/*
 * Lets code read or set an integer batch number on any implementing type.
 */
namespace DALVINOR.MAP.Framework.Interfaces
{
    public interface BatchIdentifier
    {
        int BatchNumber { get; set; }
    }
}
