/*
 * Pairs a role name with a decimal business meal cap, matching the RoleName and Cap keys in the
 * JSON that DynamicProperty.GetDefault stores.
 */
using System;

namespace DALVINOR.MAP.Framework
{
    public class BusinessMealCaps
    {
        public string RoleName { get; set; }

        public Decimal Cap { get; set; }
    }
}
