/*
 * Comment with an auto-incremented SQLite key that is never written to JSON.
 */
using DALVINOR.MAP.Framework;
using Newtonsoft.Json;
using SQLite;

namespace DALVINOR.MAP.Data.Models.ExpenseModels
{
    public class CommentDto : Comment
    {
        [JsonIgnore]
        [PrimaryKey, AutoIncrement]
        public override int Id { get; set; }
    }
}
