using DALVINOR.MAP.Common;
using SQLite;
using System;

namespace DALVINOR.MAP.Data.Models
{
	/// <summary>
	/// One cached token per Resource, which is the primary key. The error fields are Ignore and
	/// never stored in SQLite.
	/// </summary>
	public class TokenInfo
	{
		[PrimaryKey]
		public string Resource { get; set; }


		public string Token { get; set; }

		public string TokenType { get; set; }

		public DateTime ExpiresAtUtc { get; set; }

		/// <summary>
		/// The same token, read by the services as the App's service tokens (App.TascToken and the
		/// like).
		/// </summary>
		[Ignore]
		public string AccessToken => Token;

		[Ignore]
		public bool IsExpired => ExpiresAtUtc <= SystemTime.Now ().ToUniversalTime ();

		[Ignore]
		public bool IsError { get; set; }

		[Ignore]
		public string Error { get; set; }

		[Ignore]
		public Exception Exception { get; set; }
	}
}
