/*
 * Holds a token record stored with SQLite and keyed by Resource: the token, its type and its UTC
 * expiry. The error fields are marked Ignore, so they exist only in memory and are not stored in
 * the table.
 */
using System;
using SQLite;

namespace DALVINOR.MAP.Infrastructure.Services
{
    public class TokenInfo
    {
        [PrimaryKey]
        public string Resource { get; set; }
        public string Token { get; set; }
        public string TokenType { get; set; }
        public DateTime ExpiresAtUtc { get; set; }

        [Ignore]
        public bool IsError { get; set; }
        [Ignore]
        public string Error { get; set; }
        [Ignore]
        public Exception Exception { get; set; }
    }
}
