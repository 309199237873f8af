/*
 * Pairs an OtherExpenseTypeCode with a display Name, keyed by an integer Id.
 */
namespace DALVINOR.MAP.Framework
{
    public class OtherExpenseType : Interfaces.IIdentifier
    {
        public int Id { get; set; }

        public string OtherExpenseTypeCode { get; set; }

        public string Name { get; set; }
    }
}
