/*
 * JSON shape of one profile address, with lower-case JSON keys mapped onto properties. Country and
 * purpose are typed object, so any JSON value is accepted for them without a fixed type.
 * PreferredMail is the only boolean field.
 */
using Newtonsoft.Json;

namespace DALVINOR.MAP.Data.Models.DalvinorServicesUserInfo
{

    [JsonObject("Address")]
    public class DalvinorServicesProfileAddress
    {
        [JsonProperty("address1")]
        public string Address1 { get; set; }

        [JsonProperty("address2")]
        public string Address2 { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("zipcode")]
        public string Zipcode { get; set; }

        [JsonProperty("country")]
        public object Country { get; set; }

        [JsonProperty("purpose")]
        public object Purpose { get; set; }

        [JsonProperty("preferredMail")]
        public bool PreferredMail { get; set; }
    }
}
