/*
 * Response holding a boolean flag plus an error string and a state string.
 */
namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class ResponseBool
    {
        public bool flag { get; set; }

        public string error { get; set; }

        public string state { get; set; }
    }
}
