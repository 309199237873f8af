/*
 * JSON claim group whose static Type property always reports Default as its source.
 */
using DALVINOR.MAP.Framework;
using Newtonsoft.Json;

namespace DALVINOR.MAP.Data.Models.ExpenseModels
{
    public class DomicileDto : BaseClaimGroupDto
    {
        [JsonIgnore]
        public static ClaimGroupSource Type => ClaimGroupSource.Default;
    }
}
