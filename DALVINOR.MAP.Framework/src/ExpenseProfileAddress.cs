/*
 * Maps a JSON address object onto properties, using JsonProperty names in lower camel case such as
 * address1 and zipcode, so the JSON keys can differ from the C# names. Country and Purpose are
 * typed as object, so Json.NET fills them with whatever the JSON holds, a primitive or a token,
 * rather than a fixed type.
 */
using Newtonsoft.Json;

namespace DALVINOR.MAP.Framework
{
	[JsonObject("Address")]
	public class ExpenseProfileAddress
    { 
        [JsonProperty("address1")]
        public string Address1
        {
            get;
            set;
        }

        [JsonProperty("address2")]
        public string Address2
        {
            get;
            set;
        }

        [JsonProperty("city")]
        public string City
        {
            get;
            set;
        }

        [JsonProperty("state")]
        public string State
        {
            get;
            set;
        }

        [JsonProperty("zipcode")]
        public string Zipcode
        {
            get;
            set;
        }

        [JsonProperty("country")]
        public object Country
        {
            get;
            set;
        }

        [JsonProperty("purpose")]
        public object Purpose
        {
            get;
            set;
        }

        [JsonProperty("preferredMail")]
        public bool PreferredMail
        {
            get;
            set;
        }
    }
}
