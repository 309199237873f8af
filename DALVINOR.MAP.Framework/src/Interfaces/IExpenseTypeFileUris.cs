/*
 * Contract for types that keep receipt URIs and attached-document URIs as one string each;
 * OtherExpense implements it.
 */
namespace DALVINOR.MAP.Framework.Interfaces
{
    /// <summary>
    /// 
    /// </summary>
    public interface IExpenseTypeFileUris
    {
        string ReceiptUris { get; set; }

        string AttachedDocUris { get; set; }
    }
}
