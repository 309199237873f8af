/*
 * Encrypts a string to bytes and back with AES in CBC mode with PKCS7 padding, using a 32-byte key
 * derived from a password and salt over 1000 iterations. EncryptAes and DecryptAes derive the key
 * the same way, so a round trip recovers the text only when both calls get the same password and
 * the same salt bytes. CreateSalt supplies random salt bytes. The output holds neither salt nor
 * key settings, so the caller must keep the salt alongside the ciphertext.
 */
using System.Text;
using PCLCrypto;
using static PCLCrypto.WinRTCrypto;

namespace DALVINOR.MAP.Infrastructure.Security
{
    public static class Crypto
    {
        public static byte[] CreateSalt(int lengthInBytes)
        {
            return CryptographicBuffer.GenerateRandom(lengthInBytes);
        }

        private static byte[] CreateDerivedKey(string password, byte[] salt, int keyLengthInBytes = 32, int iterations = 1000)
        {
            return NetFxCrypto.DeriveBytes.GetBytes(password, salt, iterations, keyLengthInBytes);
        }

        public static byte[] EncryptAes(string data, string password, byte[] salt)
        {

            int iterations = 1000;
            int keyLengthInBits = 256;
            // 256 / 8 gives the 32-byte key length that the key derivation is asked for.
            int keyLengthInBytes = keyLengthInBits / 8;

            // Derive a key from a password
            byte[] key = CreateDerivedKey(password, salt, keyLengthInBytes, iterations);
            // PKCS7 padding rounds the output up to whole 16-byte blocks, so 5 UTF-8 bytes of
            // input encrypt to 16 bytes.
            var sap = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
            ICryptographicKey symetricKey = sap.CreateSymmetricKey(key);

            // Encrypt the user data
            byte[] encData = CryptographicEngine.Encrypt(symetricKey, Encoding.UTF8.GetBytes(data));
        
           return encData;
        }

        public static string DecryptAes(byte[] data, string password, byte[] salt)
        {
            int iterations = 1000;
            int keyLengthInBits = 256;
            int keyLengthInBytes = keyLengthInBits / 8;

            // Derive a key from a password
            byte[] key = CreateDerivedKey(password, salt, keyLengthInBytes, iterations);
            var sap = SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
            ICryptographicKey symetricKey = sap.CreateSymmetricKey(key);

            // Decrypt back
            byte[] decryptedBytes = CryptographicEngine.Decrypt(symetricKey, data); ;
            // The bytes are read back as UTF-8, the same encoding EncryptAes applied to the input.
            string decryptedStr = Encoding.UTF8.GetString(decryptedBytes, 0, decryptedBytes.Length);
     
             return decryptedStr;
        }

    }
}
