using System;
using System.Collections.Generic;
using System.Linq;

namespace DALVINOR.MAP
{
	public static class GeneralExtensions
	{
		public static DateTime Truncate(this DateTime dateTime, TimeSpan timeSpan)
		{
			if(timeSpan == TimeSpan.Zero) return dateTime; // Or could throw an ArgumentException
			// Removes the remainder of the ticks, rounding down to the previous multiple of
			// timeSpan. For example, 10:47:30 truncated to 15 minutes gives 10:45:00. A zero span
			// returns the input unchanged, because the modulo would otherwise divide by zero.
			return dateTime.AddTicks(-(dateTime.Ticks % timeSpan.Ticks));
		}

		public static bool IsNullOrEmpty<T>(this IEnumerable<T> list)
		{
			return ((list == null) || !list.Any());
		}

		public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> list)
		{
			return ((list != null) && list.Any());
		}

		/// <summary>
		/// Gets the value of the specified <paramref name="key"/> or the specified <paramref name="defaultValue"/>
		/// if the key does not exist in the dictionary.
		/// </summary>
		/// <typeparam name="TKey">Dictionary key type</typeparam>
		/// <typeparam name="TValue">Dictionary value type</typeparam>
		/// <param name="data">The dictionary on which the method extends</param>
		/// <param name="key">The key to look for in the dictionary</param>
		/// <param name="defaultValue">The default value to return if the key does not exist</param>
		/// <returns>The value of the <paramref name="key"/> if found or the <paramref name="defaultValue"/> if it is not found</returns>
		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> data, TKey key, TValue defaultValue = default(TValue))
		{
			// Checks Keys.Contains before the indexer so that a missing key returns defaultValue
			// rather than throwing.
			if (!data.Keys.Contains(key))
			{
				return defaultValue;
			}
			return data[key];
		}

		/// <summary>
		/// Adds the pair only when there is a value, so an optional request parameter can be passed
		/// as it is.
		/// </summary>
		public static void AddOptional(this IDictionary<string, string> data, string key, string value)
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				data.Add(key, value);
			}
		}

		/// <summary>
		/// The amount without its currency symbol, group separators and spaces: "$1,234.50" gives
		/// "1234.50" and "$" gives an empty string.
		/// </summary>
		public static string StripCurrencyString(this string value)
		{
			if (value == null)
				return null;
			var format = System.Globalization.NumberFormatInfo.CurrentInfo;
			return value.Replace(format.CurrencySymbol, string.Empty).Replace(format.CurrencyGroupSeparator, string.Empty).Trim();
		}

		/// <summary>
		/// Parses an amount as typed, its currency symbol and group separators allowed, under the
		/// current culture: "$1,234.50" gives 1234.50, "12..5" fails.
		/// </summary>
		public static bool TryParseCurrency(this string value, out decimal amount)
		{
			return decimal.TryParse(value, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.CurrentCulture, out amount);
		}

		public static DateTime FirstDayOfMonth(this DateTime value)
		{
			return new DateTime(value.Year, value.Month, 1, 0, 0, 0, value.Kind);
		}

		public static DateTime LastDayOfMonth(this DateTime value)
		{
			return new DateTime(value.Year, value.Month, DateTime.DaysInMonth(value.Year, value.Month), 0, 0, 0, value.Kind);
		}

		public static string LeftSafe(this string value, int length, bool withElipses = false)
		{
			if (value == null)
				return string.Empty;
			// & binds tighter than &&, so ellipses are added only when withElipses is set and
			// length is between 1 and the string length minus one. "abcdef" with length 3 becomes
			// "abc...".
			return length > 0 && length < value.Length & withElipses ? value.SubstringSafe(0, length) + "..." : value.SubstringSafe(0, length);
		}

		public static string SubstringSafe(this string value, int startIndex, int length)
		{
			if (value == null)
				return string.Empty;
			// A start equal to the length falls through and yields an empty string via Substring.
			// A start beyond it returns empty here instead of throwing.
			if (startIndex > value.Length)
				return string.Empty;
			int num = value.Length - startIndex;
			// Clamps length to the characters that remain, so asking for 10 from "abc" at index 1
			// returns "bc". A negative start or length is not caught and still throws.
			if (length > num)
				length = num;
			return value.Substring(startIndex, length);
		}

		/// <summary>
		/// Returns the element with the highest value of selector for a specified Enumerable.
		/// </summary>
		/// <param name="source">Current Enumerable</param>
		/// <param name="selector">Value to use to determine largest value to return</param>
		public static T MaxBy<T, U>(this IEnumerable<T> source, Func<T, U> selector) where U : IComparable<U>
		{
			if (source == null) throw new ArgumentNullException("source");
			bool first = true;
			T maxObj = default(T);
			U maxKey = default(U);
			foreach (var item in source)
			{
				// The first element seeds the running maximum, so the key's default(U) is never
				// compared. This also holds when U is a reference type and default is null.
				if (first)
				{
					maxObj = item;
					maxKey = selector(maxObj);
					first = false;
				}
				else
				{
					U currentKey = selector(item);
					// Uses a strict greater-than, so on ties the earliest element with the maximum
					// key is kept.
					if (currentKey.CompareTo(maxKey) > 0)
					{
						maxKey = currentKey;
						maxObj = item;
					}
				}
			}
			// first is still true only when the loop never ran, which matches Max on an empty
			// sequence.
			if (first) throw new InvalidOperationException("Sequence is empty.");
			return maxObj;
		}
	}
}
