/*
 * Holds the fixed syntax and limits for alert reserved keywords: the ${ and } delimiters with
 * parenthesized, comma-separated arguments, a cap and an acronym set for host values, and a lookup
 * from each listed keyword to its parameter names.
 */
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public static class AlertUtility
	{
		public const string ReservedKeywordPrefix = "${";
		public const string ReservedKeywordSuffix = "}";
		public const string ReservedKeywordParameterPrefix = "(";
		public const string ReservedKeywordParameterSeparator = ",";
		public const string ReservedKeywordParameterSuffix = ")";

		public const int HostIPValuesMax = 5;
		public static readonly string[] HostFailureTypeAcronyms = new string[] { "D", "C", "S", "W", "L", "SYS", "O", "T" };

		/// <summary>
		/// The parameter names in each value are joined with the same comma as
		/// ReservedKeywordParameterSeparator, so If takes three; the Switch entry shows case|value
		/// pairs that repeat after the expression.
		/// </summary>
		public static IDictionary<AvailableAlertApiReservedKeyword, string> AlertApiKeywordMethodSignatures = new Dictionary<AvailableAlertApiReservedKeyword, string>()
		{
			{ AvailableAlertApiReservedKeyword.DnsGroups, "format" },
			{ AvailableAlertApiReservedKeyword.DnsQueries, "format" },
			{ AvailableAlertApiReservedKeyword.GlobalVariable, "name" },
			{ AvailableAlertApiReservedKeyword.If, "condition,trueValue,falseValue" },
			{ AvailableAlertApiReservedKeyword.NodeDetails, "format" },
			{ AvailableAlertApiReservedKeyword.PingRoundTripTimes, "format" },
			{ AvailableAlertApiReservedKeyword.Switch, "expression,case|value..." },
		};
	}
}
