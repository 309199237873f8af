/*
 * Pairs a role name and its display form with an integer monthly cap, matching the entries in the
 * DeaExceptionMonthlyCaps JSON built by DynamicProperty.GetDefault.
 */
namespace DALVINOR.MAP.Framework
{
    public class DailyAllowanceMonthlyCaps
    {
        public string RoleName { get; set; }

        public string DisplayRoleName { get; set; }

        public int Cap { get; set; }
    }
}
