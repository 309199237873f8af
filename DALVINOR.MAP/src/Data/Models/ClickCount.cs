/*
 * SQLite row holding a count per type string, with an auto-incremented key.
 */
using System;
using SQLite;

namespace DALVINOR.MAP.Data.Models
{
    public class ClickCount
    {
        [PrimaryKey, AutoIncrement] public int Id { get; set; }
        public string Type { get; set; }
        public int Count { get; set; }
    }
}
