using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    /// <summary>
    /// The parsed body of a message, as a list of elements.
    /// </summary>
    public class Msgbody
    {
        public List<Element> elements { get; set; }
    }


    /// <summary>
    /// The body JSON wraps elements in an outer msgbody object.
    /// </summary>
    class MsgBodyWrapper
    {
        // This is needed to deserialize an extra level in the JObject
        public Msgbody msgbody { get; set; }
    }
}
