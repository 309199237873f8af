/*
 * Wraps a status code and message with the list of DynamicProperty entries a response returns.
 */
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models
{
    public class DynamicPropertyResponse
    {
        public int StatusCode { get; set; }

        public string StatusMessage { get; set; }

        public List<DynamicProperty> ObjectList { get; set; }

        public DynamicPropertyResponse() { }
    }
}
