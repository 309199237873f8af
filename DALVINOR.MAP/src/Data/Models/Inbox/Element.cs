/*
 * One element of an inbox message body: its type, optional title and text, display text and link,
 * level, an Action delegate, an icon and formatting flags.
 */
using System;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class Element 
    {
        public string type { get; set; }
        public string optionalTitle { get; set; }
        public string optionalText { get; set; }
        public string display {get;set;} 
        public string href {get;set;} 
        public Action action {get;set;}
        public string level {get;set;}
        public ImageSource actionIcon { get; set; }
        public ElementFormatting format { get; set; } // We'll use this to indicate bold/ itallic/ underline etc.
    }
}
