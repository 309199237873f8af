/*
 * Adds a local SQLite key and two display strings to AmountEditItem. The key is kept out of JSON,
 * and the strings are neither stored nor serialized.
 */
using DALVINOR.MAP.Framework;
using Newtonsoft.Json;
using SQLite;

namespace DALVINOR.MAP.Data.Models.ExpenseModels
{
    public class AmountEditItemDto : AmountEditItem
    {
        [JsonIgnore]
        [PrimaryKey, AutoIncrement]
        public override int Id { get; set; }
        
        [JsonIgnore, Ignore]
        public string FormattedClaimNumExpenseType =>  $"{(App.IsPhone ? string.Empty : "Expense Claim ")}{ExpenseClaimNum} | {ExpenseType}";

        [JsonIgnore, Ignore]
        public string FormattedDatesAmount => EndDate != null && EndDate != System.DateTime.MinValue ? $"{StartDate.Date:MMM d, yyyy} to {EndDate.Value.Date:MMM d, yyyy} | Old: {OldAmount:C} | New: {NewAmount:C}" : $"{StartDate.Date:MMM d, yyyy} | Old: {OldAmount:C} New: {NewAmount:C}";
    }
}
