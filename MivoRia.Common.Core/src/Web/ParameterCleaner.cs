using System;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Specialized;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Web {
	public class ParameterCleaner {
		private NameValueCollection _parameters;
#if SYSTEM_WEB // System.Web.HttpContext (classic ASP.NET) is not on net10.0; Server's CleanerDelegate converters and the NameValueCollection form are used
		/// <summary>
		/// Reads only the query string; form fields are not seen.
		/// </summary>
		public ParameterCleaner(System.Web.HttpContext context) : this(context.Request) { 
		}

		public ParameterCleaner(System.Web.HttpRequest request)
			: this(request.QueryString) {
		}
#endif

		public ParameterCleaner(NameValueCollection parameters) {
			_parameters = parameters;
		}

		static readonly string[] BoolTrue = new string[] { "Y", "YES", "TRUE", "T", "1" };
		static readonly string[] BoolFalse = new string[] { "N", "NO", "FALSE", "F", "0" };

		/// <summary>
		/// Unrecognized input returns false unless throwExceptionIfInvalid is set, so the safe
		/// variant cannot tell "F" from "maybe".
		/// </summary>
		private static bool ToBoolInternal(string input, bool throwExceptionIfInvalid = false) {
			var inputTrimmed = input.Trim();
			foreach (var trueString in BoolTrue) {
				// Matching ignores case, so "yes", "Yes" and "YES" all give true.
				if (inputTrimmed.Equals(trueString, StringComparison.InvariantCultureIgnoreCase))
					return true;
			}
			foreach (var falseString in BoolFalse) { 
				if (inputTrimmed.Equals(falseString, StringComparison.InvariantCultureIgnoreCase))
					return false;
			}

			if (throwExceptionIfInvalid)
				throw new FormatException(string.Format(CultureInfo.InvariantCulture, "{0} could not be converted to bool.", input));
			else
				return false;
		}

		public static CleanerDelegate<bool> ToBool() {
			// The trim here is repeated inside ToBoolInternal, which trims again before matching.
			return (s) => ToBoolInternal(s.Trim(), true);
		}
		public static CleanerDelegate<bool> ToBoolSafe() {
			return (s) => ToBoolInternal(s.Trim());
		}

		public static CleanerDelegate<byte> ToByte() {
			return (s) => Byte.Parse(s);
		}
		public static CleanerDelegate<byte> ToByteSafe() {
			// TryParse leaves retVal at zero on failure or overflow, so "abc" and "300" both yield
			// 0.
			return (s) => {
				byte retVal;
				Byte.TryParse(s, out retVal);
				return retVal;
			};
		}

		public static CleanerDelegate<DateTime> ToDateTime() {
			return (s) => DateTimeUtility.ConvertStringToDateTimeUtc(s, true);
		}
		public static CleanerDelegate<DateTime> ToDateTimeSafe() {
			return (s) => DateTimeUtility.ConvertStringToDateTimeUtc(s, false);
		}

		public static CleanerDelegate<double> ToDouble() {
			return (s) => Double.Parse(s, CultureInfo.InvariantCulture);
		}
		public static CleanerDelegate<double> ToDoubleSafe() { 
			return (s) => {
				double retVal;
				Double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out retVal);
				return retVal;
			};
		}

		public static CleanerDelegate<float> ToFloat() {
			return (s) => float.Parse(s, CultureInfo.InvariantCulture);
		}
		public static CleanerDelegate<float> ToFloatSafe() {
			return (s) => {
				float retVal;
				float.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out retVal);
				return retVal;
			};
		}

		public static CleanerDelegate<int> ToInt() {
			return (s) => int.Parse(s);
		}
		public static CleanerDelegate<int> ToIntSafe() {
			return (s) => {
				int retVal;
				int.TryParse(s, out retVal);
				return retVal;
			};
		}

		public static CleanerDelegate<long> ToLong() {
			return (s) => long.Parse(s);
		}
		public static CleanerDelegate<long> ToLongSafe() { 
			return (s) => {
				long retVal;
				long.TryParse(s, out retVal);
				return retVal;
			};
		}

		public static CleanerDelegate<sbyte> ToSByte() {
			return (s) => sbyte.Parse(s);
		}
		public static CleanerDelegate<sbyte> ToSByteSafe() {
			return (s) => {
				sbyte retVal;
				sbyte.TryParse(s, out retVal);
				return retVal;
			};
		}

		public static CleanerDelegate<Int16> ToShort() {
			return (s) => Int16.Parse(s);
		}
		public static CleanerDelegate<Int16> ToShortSafe() {
			return (s) => {
				Int16 retVal;
				Int16.TryParse(s, out retVal);
				return retVal;
			};
		}

		public static CleanerDelegate<UInt32> ToUInt() {
			return (s) => UInt32.Parse(s);
		}
		public static CleanerDelegate<UInt32> ToUIntSafe() {
			return (s) => {
				UInt32 retVal;
				UInt32.TryParse(s, out retVal);
				return retVal;
			};
		}


		public static CleanerDelegate<UInt16> ToUShort() {
			return (s) => UInt16.Parse(s);
		}
		public static CleanerDelegate<UInt16> ToUShortSafe() {
			return (s) => {
				UInt16 retVal;
				UInt16.TryParse(s, out retVal);
				return retVal;
			};
		}

		public static CleanerDelegate<UInt64> ToULong() {
			return (s) => UInt64.Parse(s);
		}
		public static CleanerDelegate<UInt64> ToULongSafe() {
			return (s) => {
				UInt64 retVal;
				UInt64.TryParse(s, out retVal);
				return retVal;
			};
		}

		public static CleanerDelegate<string> TrimString() {
			return (s) => s.Trim();
		}

		public static CleanerDelegate<string> ToLowerString() {
			// ToLower uses the current culture, which can change letters under some cultures.
			return (s) => s.ToLower();
		}

		public static CleanerDelegate<string> TrimToLowerString() {
			return (s) => s.Trim().ToLower();
		}

		/// <summary>
		/// A cleaner receives the raw query value and may throw to reject it.
		/// </summary>
		public delegate T CleanerDelegate<T>(string unclean);

		/// <summary>
		/// An absent or empty value returns defaultValue without calling the cleaner; any exception
		/// the cleaner throws is rethrown as ParameterCleanerException carrying the raw value.
		/// </summary>
		public T Clean<T>(string name, CleanerDelegate<T> cleaner, T defaultValue, string userFriendlyName = null) {
			var value = _parameters[name];
			if (string.IsNullOrEmpty(value)) {
				return defaultValue;
			} 
			else {
				try {
					return cleaner(value);
				}
				catch (Exception ex) {
					throw new ParameterCleanerException(
						string.Format(
							CultureInfo.InvariantCulture, "Invalid {0} ({1})",
							userFriendlyName ?? name,
							value
						),
						ex
					);
				}
			}
		}

		/// <summary>
		/// Only an absent key counts as missing; an empty string is passed to the cleaner, so ToInt
		/// fails on it and TrimString returns empty.
		/// </summary>
		public T CleanRequired<T>(string name, CleanerDelegate<T> cleaner, string userFriendlyName = null) {
			var value = _parameters[name];
			if (value == null) {
				throw new ParameterCleanerException(string.Format(CultureInfo.InvariantCulture, "{0} is required", userFriendlyName ?? name));
			}

			try {
				return cleaner(value);
			}
			catch (Exception ex) {
				throw new ParameterCleanerException(
					string.Format(
						CultureInfo.InvariantCulture, "Invalid {0} ({1})",
						userFriendlyName ?? name,
						value
					),
					ex
				);
			}
		}
	}

	public class ParameterCleanerException : Exception {
		public ParameterCleanerException(string message, Exception ex)
			:
			base(message, ex) {
		}

		public ParameterCleanerException(string message)
			:
			base(message) {
		}
	}
}
