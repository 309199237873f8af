// Stand-in for PCLCrypto (WinRTCrypto and NetFxCrypto as Infrastructure/Security/Crypto.cs calls them):
// AES-CBC with PKCS7 padding and a zero IV (the callers pass none), and PBKDF2 (HMAC-SHA1), all on
// System.Security.Cryptography.
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum SymmetricAlgorithm
    {
        AesCbcPkcs7
    }

    public interface ICryptographicKey
    {
    }

    public interface ISymmetricKeyAlgorithmProvider
    {
        ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
    }

    public static class WinRTCrypto
    {
        public static class SymmetricKeyAlgorithmProvider
        {
            public static ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm) => new AesCbcPkcs7Provider();
        }

        public static class CryptographicEngine
        {
            public static byte[] Encrypt(ICryptographicKey key, byte[] data)
            {
                using (var aes = ((AesKey)key).Create())
                using (var encryptor = aes.CreateEncryptor())
                    return encryptor.TransformFinalBlock(data, 0, data.Length);
            }

            public static byte[] Decrypt(ICryptographicKey key, byte[] data)
            {
                using (var aes = ((AesKey)key).Create())
                using (var decryptor = aes.CreateDecryptor())
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public static class CryptographicBuffer
        {
            public static byte[] GenerateRandom(int length)
            {
                var buffer = new byte[length];
                using (var random = RandomNumberGenerator.Create())
                    random.GetBytes(buffer);
                return buffer;
            }
        }
    }

    public static class NetFxCrypto
    {
        public static class DeriveBytes
        {
            public static byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes)
            {
                using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
                    return pbkdf2.GetBytes(countBytes);
            }
        }
    }

    class AesCbcPkcs7Provider : ISymmetricKeyAlgorithmProvider
    {
        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial) => new AesKey(keyMaterial);
    }

    class AesKey : ICryptographicKey
    {
        readonly byte[] _key;

        public AesKey(byte[] key) => _key = key;

        public Aes Create()
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = _key;
            aes.IV = new byte[aes.BlockSize / 8];
            return aes;
        }
    }
}
