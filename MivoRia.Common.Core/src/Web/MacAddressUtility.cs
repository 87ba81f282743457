using System;
using System.Text.RegularExpressions;

namespace MivoRia.Common.Core.Web
{
	/// <summary>
	/// Encapsulates method and field for MAC utilities.
	/// </summary>
	public static class MacAddressUtility
	{
		/// <summary>
		/// Mac address length.
		/// </summary>
		public const int MacAddressMaxLength = 12;

		/// <summary>
		/// Regular expression to match unwanted characters so that the
		/// address can be normalized.
		/// </summary>
		private static readonly Regex NonHex = new Regex("[^a-fA-F0-9]+");

		/// <summary>
		/// Normalize the passed value to create a consistent MAC address format.
		/// </summary>
		/// <param name="value"> The value to normalize.</param>
		/// <returns>The normalize MAC address.</returns>
		public static string NormalizeMacAddress(string value)
		{
			if (String.IsNullOrEmpty(value))
			{
				return null;
			}

			// Remove non-hex characters
			value = NonHex.Replace(value, string.Empty);

			// Truncation comes after separators are stripped, so "00:1a:2b:3c:4d:5e" becomes
			// "001A2B3C4D5E". Input with no hex digits returns an empty string, not null.
			if (value.Length > MacAddressMaxLength)
			{
				value = value.Substring(0, MacAddressMaxLength);
			}

			return value.ToUpperInvariant();
		}
	}
}
