/*
 * Contract with an Emp string, two claim strings and a DateTime for Claim1.
 */
using System;

namespace DALVINOR.MAP.Framework.Interfaces
{
    public interface DuplicatesIdentifier
    {
        string Emp { get; set; }
        string Claim1 { get; set; }
        string Claim2 { get; set; }
        DateTime Claim1Date { get; set; }
    }
}
