/*
 * Department groups that a claim can be charged to, built in code. Every call returns a new list
 * of ten Default departments, each with a distinct string Id and GroupId 4.
 */
using DALVINOR.MAP.Framework;
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.ExpenseModels
{
    public class Department : BaseClaimGroup
    {
        public Department()
        {
            // Set before the object initializers run, and the entries below leave it alone.
            // Because GroupId is left out of JSON, a department read from JSON also gets 4.
            GroupId = 4;
        }

        public static List<Department> GetDefaultDepartments()
        {
            // Entries appear in the order written, not sorted by Id or Name.
            return new List<Department>
            {
                new Department { Id = "158", Name = "Accounting Department", Type = ClaimGroupSource.Default },
                new Department { Id = "161", Name = "Benefits Department", Type = ClaimGroupSource.Default },
                new Department { Id = "163", Name = "Print Shop Department", Type = ClaimGroupSource.Default },
                new Department { Id = "162", Name = "PR/Communications Department", Type = ClaimGroupSource.Default },
                new Department { Id = "164", Name = "Contract Administration Department", Type = ClaimGroupSource.Default },
                new Department { Id = "166", Name = "IT Department", Type = ClaimGroupSource.Default },
                new Department { Id = "167", Name = "Legal Department", Type = ClaimGroupSource.Default },
                new Department { Id = "1901", Name = "Administration Department", Type = ClaimGroupSource.Default },
                new Department { Id = "169", Name = "STSA Department", Type = ClaimGroupSource.Default },
                new Department { Id = "1235", Name = "Negotiating Department", Type = ClaimGroupSource.Default }
            };
        }
    }
}
