/*
 * Represents a single comment tied to an expense claim by both a numeric ReferenceID and the claim
 * number, along with its type, the author's id and full name, and its creation time. The full
 * constructor copies each argument into the property of the same name.
 */
using System;
using Newtonsoft.Json;

namespace DALVINOR.MAP.Framework
{
    public class Comment : Interfaces.IIdentifier
    {
        public virtual int Id { get; set; }
        public int ReferenceID { get; set; }
        public string ExpenseClaimNumber { get; set; }
        [DataTypeAttribute(DataType.MultilineText)]
        public string Comments { get; set; }
        public string CommentType { get; set; }
        public string UserID { get; set; }
        public string UserFullName { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime CreateDate { get; set; }


        public Comment(int ReferenceID, string ExpenseClaimNumber, 
            string Comments, string CommentType, string UserID, 
            string UserFullName, DateTime CreateDate) 
        {
            this.ReferenceID = ReferenceID;
            this.ExpenseClaimNumber = ExpenseClaimNumber;
            this.Comments = Comments;
            this.CommentType = CommentType;
            this.UserID = UserID;
            this.UserFullName = UserFullName;
            this.CreateDate = CreateDate;
        }

        /// <summary>
        /// Leaves every property at its default, so CreateDate stays at DateTime.MinValue and the
        /// strings stay null until they are set.
        /// </summary>
        public Comment()
        {
        }
    }
}
