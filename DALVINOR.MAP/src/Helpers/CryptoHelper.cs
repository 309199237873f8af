using System;
using System.Collections.Generic;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Infrastructure.Security;

namespace DALVINOR.MAP.Helpers
{
    public static class CryptoHelper
    {
        public static EncryptedResult EncryptProp(string property, string empNumber, byte[] salt = null)
        {
            var result = new EncryptedResult();

            if (string.IsNullOrEmpty(empNumber))
            {
                throw new ArgumentNullException(nameof(empNumber),
                    $"In {nameof(Helpers)}.{nameof(CryptoHelper)}.{nameof(EncryptProp)}() - The passed in Employee Number is null.");
            }

            if (string.IsNullOrEmpty(property))
            {
                result.Property = string.Empty;
                return result;
            }

            result.Salt = salt ?? Crypto.CreateSalt(16);
            result.Property = Convert.ToBase64String(Crypto.EncryptAes(property, empNumber, result.Salt));

            return result;
        }

        public static string DecryptProp(string property, string empNumber, byte[] salt = null)
        {
            if (string.IsNullOrEmpty(empNumber))
            {
                throw new ArgumentNullException(nameof(empNumber),
                    $"In {nameof(Helpers)}.{nameof(CryptoHelper)}.{nameof(DecryptProp)}() - The passed in Employee Number is null.");
            }

            if (string.IsNullOrEmpty(property))
            {
                return string.Empty;
            }

            if (salt == null)
            {
                throw new ArgumentNullException(nameof(salt),
                    $"In {nameof(Helpers)}.{nameof(CryptoHelper)}.{nameof(DecryptProp)}() - The passed in salt is null.");
            }

            return Crypto.DecryptAes(Convert.FromBase64String(property), empNumber, salt);
        }

        public static List<Account> EncryptAccounts(List<Account> accounts)
        {
            if (accounts == null || accounts.Count < 1) return accounts;

            var encryptedAccounts = new List<Account>();
            foreach (var acct in accounts)
            {
                encryptedAccounts.Add(EncryptAccount(acct));
            }

            return encryptedAccounts;
        }

        public static List<Account> DecryptAccounts(List<Account> accounts)
        {
            if (accounts == null || accounts.Count < 1) return accounts;

            var decryptedAccounts = new List<Account>();
            foreach (var acct in accounts)
            {
                decryptedAccounts.Add(DecryptAccount(acct));
            }

            return decryptedAccounts;
        }

        public static Account EncryptAccount(Account account)
        {
            const int saltLength = 16;

            var empNum = account.EmployeeNumber ?? string.Empty;
            if (string.IsNullOrEmpty(empNum))
            {
                throw new ArgumentNullException("account.EmployeeNumber",
                    $"In {nameof(Helpers)}.{nameof(CryptoHelper)}.{nameof(EncryptAccount)}() - The passed in {nameof(Account)}.{nameof(Account.EmployeeNumber)} " +
                    "is null.");
            }

            var dalvinorPass = account.DalvinorPassword ?? string.Empty;
            var decPass = account.DecPassword ?? string.Empty;
            var resPass = account.ResPassword ?? string.Empty;
            var pinCode = account.PinCode ?? string.Empty;

            if (!string.IsNullOrEmpty(dalvinorPass))
            {
                var salt = Crypto.CreateSalt(saltLength);
                account.DalvinorPassword = Convert.ToBase64String(Crypto.EncryptAes(dalvinorPass, empNum, salt));
                account.DalvinorSalt = salt;
            }

            if (!string.IsNullOrEmpty(decPass))
            {
                var salt = Crypto.CreateSalt(saltLength);
                account.DecPassword = Convert.ToBase64String(Crypto.EncryptAes(decPass, empNum, salt));
                account.DecSalt = salt;
            }

            if (!string.IsNullOrEmpty(resPass))
            {
                var salt = Crypto.CreateSalt(saltLength);
                account.ResPassword = Convert.ToBase64String(Crypto.EncryptAes(resPass, empNum, salt));
                account.ResSalt = salt;
            }

            if (!string.IsNullOrEmpty(pinCode))
            {
                var salt = Crypto.CreateSalt(saltLength);
                account.PinCode = Convert.ToBase64String(Crypto.EncryptAes(pinCode, empNum, salt));
                account.PinCodeSalt = salt;
            }

            return account;
        }

        public static Account DecryptAccount(Account account)
        {
            var empNum = account.EmployeeNumber ?? string.Empty;
            if (string.IsNullOrEmpty(empNum))
            {
                throw new ArgumentNullException("account.EmployeeNumber",
                    $"In {nameof(Helpers)}.{nameof(CryptoHelper)}.{nameof(DecryptAccount)}() - The passed in {nameof(Account)}.{nameof(Account.EmployeeNumber)} " +
                    "is null.");
            }

            var dalvinorPass = account.DalvinorPassword ?? string.Empty;
            var decPass = account.DecPassword ?? string.Empty;
            var resPass = account.ResPassword ?? string.Empty;
            var pinCode = account.PinCode ?? string.Empty;

            if (!string.IsNullOrEmpty(dalvinorPass))
            {
                if (account.DalvinorSalt == null)
                {
                    throw new ArgumentNullException("account.DalvinorSalt",
                        $"In {nameof(Helpers)}.{nameof(CryptoHelper)}.{nameof(DecryptAccount)}() - The {nameof(Account)} passed in for decryption" +
                        " does not contain an DALVINOR Salt.");
                }

                account.DalvinorPassword = Crypto.DecryptAes(Convert.FromBase64String(dalvinorPass), empNum, account.DalvinorSalt);
            }

            if (!string.IsNullOrEmpty(decPass))
            {
                if (account.DecSalt == null)
                {
                    throw new ArgumentNullException("account.DecSalt",
                        $"In {nameof(Helpers)}.{nameof(CryptoHelper)}.{nameof(DecryptAccount)}() - The {nameof(Account)} passed in for decryption" +
                        " does not contain an DEC Salt.");
                }

                account.DecPassword = Crypto.DecryptAes(Convert.FromBase64String(decPass), empNum, account.DecSalt);
            }

            if (!string.IsNullOrEmpty(resPass))
            {
                if (account.ResSalt == null)
                {
                    throw new ArgumentNullException("account.ResSalt",
                        $"In {nameof(Helpers)}.{nameof(CryptoHelper)}.{nameof(DecryptAccount)}() - The {nameof(Account)} passed in for decryption" +
                        " does not contain an RES Salt.");
                }

                account.ResPassword = Crypto.DecryptAes(Convert.FromBase64String(resPass), empNum, account.ResSalt);
            }

            if (!string.IsNullOrEmpty(pinCode))
            {
                if (account.PinCodeSalt == null)
                {
                    throw new ArgumentNullException("account.PinCodeSalt",
                        $"In {nameof(Helpers)}.{nameof(CryptoHelper)}.{nameof(DecryptAccount)}() - The {nameof(Account)} passed in for decryption" +
                        " does not contain an Pin Code Salt.");
                }

                account.PinCode = Crypto.DecryptAes(Convert.FromBase64String(pinCode), empNum, account.PinCodeSalt);
            }

            return account;
        }
    }
}
