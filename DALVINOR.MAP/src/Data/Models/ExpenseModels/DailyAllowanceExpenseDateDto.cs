/*
 * One day of a daily allowance, as stored in SQLite and sent in JSON, with a cost center, a
 * business-meal overlap flag and a display label added to the base date. The parent link is
 * indexed for lookups by allowance, while the parent object itself stays out of both JSON and the
 * table.
 */
using DALVINOR.MAP.Framework;
using Newtonsoft.Json;
using SQLite;
using System;

namespace DALVINOR.MAP.Data.Models.ExpenseModels
{
    public sealed class DailyAllowanceExpenseDateDto : DailyAllowanceExpenseDate
    {
        [JsonIgnore, PrimaryKey, AutoIncrement]
        public override int Id { get; set; }

        [Indexed]
        public override int DailyAllowanceExpenseId { get; set; }

        public string CostCenterId { get; set; }

        public string CostCenterName { get; set; }

        public ClaimGroupSource CostCenterType { get; set; }

        public bool OverlapBusinessMeal { get; set; }

        [JsonIgnore, Ignore]
        public string FormattedTypeLocation => (LocationType == DeaLocationType.Local ? "Local" : $"Away{(!string.IsNullOrEmpty(LocationValue) ? $" - {LocationValue}" : string.Empty)}") + (!string.IsNullOrEmpty(CostCenterName) ? $" - {CostCenterName}" : string.Empty);

        [JsonIgnore, Ignore]
        public override DailyAllowanceExpense DailyAllowanceExpense { get; set; }

        public DailyAllowanceExpenseDateDto()
        {

        }

        public DailyAllowanceExpenseDateDto(DateTime date)
        {
            // Keeps only the date part, so a time such as 14:30 becomes midnight.
            Date = date.Date;
        }

        /// <summary>
        /// Copies field by field and keeps the same Id. DailyAllowanceExpense is a reference, so
        /// the copy points at the same parent object.
        /// </summary>
        public DailyAllowanceExpenseDateDto(DailyAllowanceExpenseDateDto dateDto)
        {
            Id = dateDto.Id;
            DailyAllowanceExpenseId = dateDto.DailyAllowanceExpenseId;
            Date = dateDto.Date;
            LocationType = dateDto.LocationType;
            LocationValue = dateDto.LocationValue;
            Rate = dateDto.Rate;
            TaxableRate = dateDto.TaxableRate;
            CostCenterId = dateDto.CostCenterId;
            CostCenterName = dateDto.CostCenterName;
            CostCenterType = dateDto.CostCenterType;
            DailyAllowanceExpense = dateDto.DailyAllowanceExpense;
            Purpose = dateDto.Purpose;
            OverlapBusinessMeal = dateDto.OverlapBusinessMeal;
        }
    }
}
