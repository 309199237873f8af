/*
 * Pairs a string value with a byte array named Salt.
 */
namespace DALVINOR.MAP.Data.Models
{
    public class EncryptedResult
    {
        public string Property { get; set; }

        public byte[] Salt { get; set; }

        public EncryptedResult() { }
    }
}
