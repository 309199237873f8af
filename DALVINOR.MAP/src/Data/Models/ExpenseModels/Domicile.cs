/*
 * Domicile groups that a claim can be charged to, built in code. Each call returns a new list of
 * eleven Default domiciles, each with a distinct string Id and GroupId 2.
 */
using DALVINOR.MAP.Framework;
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.ExpenseModels
{
    public class Domicile : BaseClaimGroup
    {
        public Domicile()
        {
            // Runs before the list initializers, which leave GroupId alone. Because GroupId is
            // kept out of JSON, a domicile read from JSON also ends up with 2.
            GroupId = 2;
        }

        public static List<Domicile> GetDefaultDomiciles()
        {
            // Entries are alphabetical by Name, not ordered by Id.
            return new List<Domicile>
            {
                new Domicile { Id = "109", Name = "Boston", Type = ClaimGroupSource.Default },
                new Domicile { Id = "337", Name = "Charlotte", Type = ClaimGroupSource.Default },
                new Domicile { Id = "110", Name = "Chicago", Type = ClaimGroupSource.Default },
                new Domicile { Id = "111", Name = "Dallas/Fort Worth", Type = ClaimGroupSource.Default },
                new Domicile { Id = "112", Name = "Los Angeles", Type = ClaimGroupSource.Default },
                new Domicile { Id = "113", Name = "Miami", Type = ClaimGroupSource.Default },
                new Domicile { Id = "114", Name = "New York", Type = ClaimGroupSource.Default },
                new Domicile { Id = "338", Name = "Philadelphia", Type = ClaimGroupSource.Default },
                new Domicile { Id = "339", Name = "Phoenix", Type = ClaimGroupSource.Default },
                new Domicile { Id = "115", Name = "Saint Louis", Type = ClaimGroupSource.Default },
                new Domicile { Id = "117", Name = "Washington", Type = ClaimGroupSource.Default }
            };
        }
    }
}
