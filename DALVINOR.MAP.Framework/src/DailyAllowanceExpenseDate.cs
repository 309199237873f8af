/*
 * Represents one claimed day within a daily allowance: the date, a location type and value, a
 * purpose, the rate and taxable rate applied, and a flag for an overlapping business meal.
 */
using System;

namespace DALVINOR.MAP.Framework
{
    public class DailyAllowanceExpenseDate : Interfaces.IIdentifier
    {
        public virtual int Id { get; set; }

        public virtual int DailyAllowanceExpenseId { get; set; }

        public DateTime Date { get; set; }

        public DeaLocationType LocationType { get; set; }

        public string LocationValue { get; set; }
             
        public string Purpose { get; set; }

        public bool OverlapBusinessMeal { get; set; }

        [DataTypeAttribute(DataType.Currency)]
        public decimal Rate { get; set; }

        [DisplayName("Taxable Rate")]
        public decimal TaxableRate { get; set; }

        public virtual DailyAllowanceExpense DailyAllowanceExpense { get; set; }
    }
}
