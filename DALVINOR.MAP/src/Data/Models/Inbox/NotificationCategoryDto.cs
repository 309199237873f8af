/*
 * One notification category's id, name, icon, color, sort order and creation time; IsVisible is
 * kept as a string, not a bool.
 */
using System;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class NotificationCategoryDto
    {
        public int CategoryId { get; set; }
        public  string Category { get; set; }
        public string CategoryIcon { get; set; }
        public string CategoryColor { get; set; }
        public string IsVisible { get; set; }
        public int CategoryOrderBy { get; set; }
        public DateTime Created { get; set; }
    }
}
