/*
 * Fields shared by Elements and ElementsAnswer; here format is a plain string and items is a list
 * of strings.
 */
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class ElementsBase
    {
        public string type { get; set; }
        public string display { get; set; }
        public string command { get; set; }
        public string href { get; set; } 
        public string format { get; set; }
        public List<string> items { get; set; }
    }
}
