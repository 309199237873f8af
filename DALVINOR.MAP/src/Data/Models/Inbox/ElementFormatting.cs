/*
 * Four independent text-style flags; any combination of them may be true at once.
 */
namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class ElementFormatting
    {
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public bool IsUnderlined { get; set; }
        public bool IsStrikethrough { get; set; }
    }
}
