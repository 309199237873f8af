/*
 * Pairs display text with the href it links to.
 */
namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class HyperLink
    {
        public string display { get; set; }
        public string href { get; set; }
    }
}
