using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.ValueTypes;

namespace MivoRia.Agent.Domain.Entities.Test.Internal.TypeConverters
{
	/// <summary>
	/// A Basic <see cref="ZoneRegex"/> Value Type Converter. Only able to convert from a String.
	/// </summary>
	/// <remarks>
	/// By implementing this converter, other objects that have <see cref="ZoneRegex"/> properties
	/// can be converted to from strings as well.
	/// </remarks>
	internal class ZoneRegexTypeConverter : TypeConverter
	{
		/// <inheritdoc />
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Only string and ZoneRegex itself are accepted; any other type goes to the base
			// TypeConverter.
			if (IsSupportedConversionType(sourceType))
				return true;

			return base.CanConvertFrom(context, sourceType);
		}

		/// <inheritdoc />
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (IsSupportedConversionType(destinationType))
				return true;

			return base.CanConvertTo(context, destinationType);
		}

		/// <summary>
		/// Parses a generic <see cref="string"/> value into a <see cref="ZoneRegex"/> object.
		///		Value must conform to our format where the <see cref="ZoneRegex.Invalid"/> value is returned if the text equals that string.
		/// </summary>
		/// <remarks>Possible values:
		/// Invalid: <code>"Invalid"</code>
		/// -or-
		/// isNegated: (0 | 1) pattern: "(.*?)" regexFlags: <see cref="AvailableRegexFlag"/>
		///	<code>
		///		0,"My compile Regex",RegexCompiled
		///		-or-
		///		1, "*abc",None
		/// </code>
		/// </remarks>
		/// <exception cref="FormatException">Throws if it is unable to parse the value into a ZoneRegex</exception>
		protected static object FromString(string valueStr)
		{
			// If the string is "Invalid", then return that...
			if (valueStr == ZoneRegex.Invalid.ToString())
				return ZoneRegex.Invalid;

			// Every parse failure, including those from int.Parse and Enum.Parse, is rethrown as
			// FormatException with the full input attached.
			try
			{
				// find the first comma
				int first = valueStr.IndexOf(',');
				// Zero is also rejected, since the negation digit must come before the comma.
				if (first <= 0)
					throw new FormatException("First comma not found or is in the wrong place.");

				// find the last comma
				int last = valueStr.LastIndexOf(',');
				// The pattern sits between the first and last comma, so it may itself contain
				// commas; "1,\"a,b\",None" gives pattern a,b.
				if (last == first)
					throw new FormatException("Last comma should not the same as the first comma.");

				// convert string "0" or "1" into boolean representation
				bool isNegated = Convert.ToBoolean(int.Parse(valueStr.Substring(0, first)));

				// parse pattern
				string pattern    = valueStr.Substring(first + 1, last - first - 1);
				// Spaces around the quotes are allowed, as in 1, "*abc",None.
				string patternStr = pattern.Trim();
				if (!patternStr.StartsWith("\"") || !patternStr.EndsWith("\""))
					throw new FormatException("missing quotes for pattern");

				// Strips only the outer quotes; inner quotes stay part of the pattern.
				patternStr = patternStr.Substring(1, patternStr.Length - 2);

				// parse options
				var regexFlags = (AvailableRegexFlag) Enum.Parse(typeof(AvailableRegexFlag), valueStr.Substring(last + 1));

				// Any nonzero number counts as negated, so "2,..." parses as true and "0" as
				// false.
				return new ZoneRegex(patternStr, regexFlags, isNegated);
			}
			catch (Exception exception)
			{
				throw new FormatException("Invalid ZoneRegex string format: " + valueStr, exception);
			}
		}

		/// <summary>
		/// Converts the object to the Destination type.
		/// </summary>
		/// <inheritdoc />
		/// <exception cref="NotSupportedException">Thrown when value is null.</exception>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// A null input throws NotSupportedException instead of returning null.
			if (value == null)
				throw new NotSupportedException("Cannot convert from null value!");

			object retVal = null;

			if (ConvertFromFunctorTable.TryGetValue(value.GetType(), out Func<object, object> func))
				retVal = func(value);
			else
				retVal = base.ConvertFrom(context, culture, value);

			return retVal;
		}

		/// <summary>
		/// Converts the object to the Destination type.
		/// </summary>
		/// <inheritdoc />
		/// <exception cref="NotSupportedException">Thrown when value is null.</exception>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (value == null)
			{
				// Null to string gives an empty string; null to any other type throws.
				if (destinationType == typeof(string))
					return string.Empty;

				throw new NotSupportedException("Cannot convert null value!");
			}

			object retVal = null;

			// The direct cast throws InvalidCastException if the value is not a ZoneRegex.
			if (ConvertToFunctorTable.TryGetValue(destinationType, out Func<ZoneRegex, object> func))
				retVal = func((ZoneRegex) value);
			else
				retVal = base.ConvertTo(context, culture, value, destinationType);

			return retVal;
		}

		/// <summary>
		/// Shared by CanConvertFrom and CanConvertTo, so both directions support the same types.
		/// </summary>
		protected bool IsSupportedConversionType(Type conversionType) => conversionType == ZoneRegexTypeConverter.IdentityType || ZoneRegexTypeConverter.SupportedConversionTypes.Contains(conversionType);

		#region Predefine Caster Functors

		private static readonly Dictionary<Type, Func<object, object>> ConvertFromFunctorTable = new Dictionary<Type, Func<object, object>>()
		{
			{typeof(ZoneRegex), obj_ => obj_}
			, {typeof(string), obj_ => FromString((string) obj_)},
		};

		/// <summary>
		/// The string form is ZoneRegex.ToString; it must match the layout FromString reads, or a
		/// round trip fails.
		/// </summary>
		private static readonly Dictionary<Type, Func<ZoneRegex, object>> ConvertToFunctorTable = new Dictionary<Type, Func<ZoneRegex, object>>()
		{
			{typeof(ZoneRegex), obj_ => obj_}
			, {typeof(string), obj_ => obj_.ToString()} // Literal conversion
		};

		private static readonly Type IdentityType = typeof(ZoneRegex);

		private static readonly ISet<Type> SupportedConversionTypes = new HashSet<Type>
		{
			typeof(string)
		};

		#endregion
	}
}
