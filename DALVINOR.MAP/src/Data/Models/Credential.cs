/*
 * Holds a system name, user id and password as plain settable strings; the parameterless
 * constructor leaves all three null.
 */
namespace DALVINOR.MAP.Data.Models
{
    public class Credential
    {
        public string System { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public Credential() { }

        public Credential(string system, string userid, string password)
        {
            System = system;
            UserId = userid;
            Password = password;
        }
    }
}
