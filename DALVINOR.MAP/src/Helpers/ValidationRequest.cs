/*
 * Two enums: a validation outcome ordered Fail, Warn, Pass, so Fail is the default 0, and the kind
 * of result raised.
 */
using DALVINOR.MAP.Data.Models.ExpenseModels;

namespace DALVINOR.MAP.Helpers
{
    public enum ValidationResultsEnum
    {
        Fail,
        Warn,
        Pass
    }

    public enum ValidationResultTypes
    {
        None,
        MaxDaysWithoutApproval,
        MaxDaysPastAllowed
    }
}
