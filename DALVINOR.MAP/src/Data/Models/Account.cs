/*
 * SQLite table row for one account, keyed by an Id that SQLite assigns on insert. Each of the four
 * string credential fields has a matching byte-array salt field, alongside an employee number, a
 * PIN delay flag and a GUID string.
 */
using SQLite;

namespace DALVINOR.MAP.Data.Models
{
    public class Account
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string EmployeeNumber { get; set; }

        public string DalvinorPassword { get; set; }

        public string DecPassword { get; set; }

        public string ResPassword { get; set; }

        public string PinCode { get; set; }

        public byte[] DalvinorSalt { get; set; }

        public byte[] DecSalt { get; set; }

        public byte[] ResSalt { get; set; }

        public byte[] PinCodeSalt { get; set; }

        public bool EnablePinCodeDelay { get; set; }

        public string GuidId { get; set; }
    }
}
