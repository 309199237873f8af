/*
 * Committee groups that a claim can be charged to, built in code rather than loaded: one list of
 * Default committees and a smaller list of HardCoded ones. Each call returns a fresh List, so
 * callers may sort, filter or change it without touching later results. The two lists share no Id,
 * so combining them cannot produce a duplicate Id.
 */
using DALVINOR.MAP.Framework;
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.ExpenseModels
{
    /// <summary>
    /// Ids are strings, not numbers. A value such as "0000" keeps its leading zeros, and ordering
    /// by Id is text order, in which "1212" sorts before "308".
    /// </summary>
    public class Committee : BaseClaimGroup
    {
        /// <summary>
        /// Every Committee starts with GroupId 3 from this constructor. The object initializers in
        /// both lists run after it and never set GroupId, so every listed entry keeps 3.
        /// </summary>
        public Committee()
        {
            // BaseClaimGroup leaves GroupId out of JSON. A committee rebuilt from JSON therefore
            // gets 3 here from the constructor, while its Id, Name and Type come from the payload.
            GroupId = 3;
        }

        /// <summary>
        /// Builds 58 committees, each with Type Default and a distinct Id. The order is the order
        /// written here; it follows neither Id nor strict alphabetical order of Name, so a caller
        /// that needs a sorted list must sort it.
        /// </summary>
        public static List<Committee> GetDefaultCommittees()
        {
            // A new object is created for every entry on every call. Setting IsSelected on a
            // committee in one returned list therefore does not mark it in another, and that flag
            // lives only in memory because it is neither serialized nor stored.
            return new List<Committee>
            {
                new Committee { Id = "308", Name = "AA Pilots Seniority Integration Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "118", Name = "Aeromedical Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "293", Name = "DALVINOR Contingency Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "364", Name = "Retirement & Benefits - A-Plan Subcommittee", Type = ClaimGroupSource.Default },
                new Committee { Id = "123", Name = "Appeal Board Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "124", Name = "Benefits Review and Appeals Board Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "363", Name = "Retirement & Benefits - Benefits Subcommittee", Type = ClaimGroupSource.Default },
                new Committee { Id = "125", Name = "Captain's Authority Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "126", Name = "Check Airman Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "127", Name = "Committee for Armed Defense of the Cockpit", Type = ClaimGroupSource.Default },
                new Committee { Id = "128", Name = "Communications Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "325", Name = "Compensation Ad Hoc Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "1212", Name = "Condolences Ad Hoc Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "129", Name = "Contract Compliance Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "120", Name = "Aeromedical Cmte - CIRP (Critical Incident Response Program)", Type = ClaimGroupSource.Default },
                new Committee { Id = "362", Name = "Retirement & Benefits - Defined Contribution Advisory Subcommittee", Type = ClaimGroupSource.Default },
                new Committee { Id = "294", Name = "Aeromedical Cmte - EAP (Employee Assistance Program)", Type = ClaimGroupSource.Default },
                new Committee { Id = "173", Name = "Emergency Relief Board of Governors Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "307", Name = "Equity Distribution Ad Hoc Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "1220", Name = "Executive Strategic Coordination Ad Hoc Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "130", Name = "Family Awareness Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "131", Name = "Financial Audit Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "132", Name = "Flight Time/Duty Time Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "133", Name = "Furlough Loan Board of Governors Ad Hoc Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "1221", Name = "General Accountant Research Ad Hoc Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "134", Name = "Government Affairs Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "122", Name = "Aeromedical Cmte - HIMS (Alcohol/Substance Abuse)", Type = ClaimGroupSource.Default },
                new Committee { Id = "135", Name = "Hotel Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "136", Name = "IT Steering Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "230", Name = "Industry Analysis Ad Hoc (IAA) Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "137", Name = "International Alliance Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "330", Name = "JCBA Valuation Ad Hoc Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "1186", Name = "Joint Implementation Team Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "138", Name = "Jumpseat - Non-Rev Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "1213", Name = "Legal Selection Ad Hoc Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "1210", Name = "Liability Insurance Ad Hoc Cmte", Type = ClaimGroupSource.Default },
                new Committee { Id = "140", Name = "Membership/Furlough Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "141", Name = "Military Affairs Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "142", Name = "Negotiating Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "1101", Name = "Operational Analysis Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "368", Name = "Gov Affairs - PBGC Ad Hoc Subcommittee", Type = ClaimGroupSource.Default },
                new Committee { Id = "119", Name = "Aeromedical Cmte - Pilot Occupational Health Subcommittee", Type = ClaimGroupSource.Default },
                new Committee { Id = "333", Name = "Presidential Reserve Task Force Ad Hoc Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "145", Name = "Professional Standards Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "1216", Name = "Public Relations Research Ad Hoc Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "143", Name = "Retirement and Benefits (R&B) Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "340", Name = "Retirement & Benefits - RSP (Retirement Savings Plan) Ad Hoc Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "146", Name = "Safety Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "1100", Name = "Scheduling Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "147", Name = "Scholarship Fund Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "148", Name = "Scope Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "149", Name = "Security Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "150", Name = "Seniority Defense Fund Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "1214", Name = "Software Project Ad Hoc Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "152", Name = "Strategic Planning Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "153", Name = "Strike Preparedness Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "155", Name = "Training Committee", Type = ClaimGroupSource.Default },
                new Committee { Id = "157", Name = "Uniform Committee", Type = ClaimGroupSource.Default }
            };
        }

        /// <summary>
        /// Returns four entries with Type HardCoded, so a caller can tell them apart from the
        /// Default committees by Type. None of their Ids ("2000", "2500", "2800", "0000") appears
        /// in the Default list.
        /// </summary>
        public static List<Committee> GetHardCodedCommittees()
        {
            // Like the default list, this one is rebuilt on each call. GroupId is again 3 from the
            // constructor, so these entries share a group with the defaults and only Type
            // separates them.
            return new List<Committee>
            {
                new Committee { Id = "2000", Name = "BOD Meeting - Regular", Type = ClaimGroupSource.HardCoded },
                new Committee { Id = "2500", Name = "BOD Meeting - Special", Type = ClaimGroupSource.HardCoded },
                new Committee { Id = "2800", Name = "BOD - Other", Type = ClaimGroupSource.HardCoded },
                new Committee { Id = "0000", Name = "General Committee", Type = ClaimGroupSource.HardCoded }
            };
        }
    }
}
