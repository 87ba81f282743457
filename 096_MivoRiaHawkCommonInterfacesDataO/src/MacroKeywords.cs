/*
 * Holds the delimiters of the macro syntax and, for each macro keyword, a text description of the
 * parameter lists it accepts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public class MacroKeywords
	{
		#region Constants

		/// <summary>
		/// A macro reference starts with "${" and ends with "}". Its parameters, if any, sit in
		/// parentheses and are separated by commas.
		/// </summary>
		public const string KeywordPrefix = "${";
		public const string KeywordSuffix = "}";

		public const string ParameterPrefix = "(";
		public const string ParameterSuffix = ")";
		public const string ParameterSeparator = ",";

		#endregion

		/// <summary>
		/// In each signature, semicolons separate alternative parameter lists and commas separate
		/// parameters. Hash, for example, takes either algorithm and data, or those two plus
		/// addHMAC. A trailing "..." marks a repeating parameter, and "|" joins a case to its
		/// value, as in Switch's key followed by case|value pairs. Keywords without an entry throw
		/// on the indexer.
		/// </summary>
		public static IDictionary<MacroKeyword, string> MethodSignatures = new Dictionary<MacroKeyword, string> {
			// ${}
			{ MacroKeyword.Base64, "value" },
			{ MacroKeyword.Extract, "respType,regExp;respType,regExp,subMacros" },
			{ MacroKeyword.ExtractChild, "respType,regExp;respType,regExp,subMacros;respType,regExp,subMacros,respTypeFinal;respType,regExp,subMacros,respTypeFinal,regExpFinal;respType,regExp,subMacros,respTypeFinal,regExpFinal,subMacrosFinal" },
			{ MacroKeyword.ExtractVariable, "name;name,subMacros" },
			{ MacroKeyword.File, "referenceName" },
			{ MacroKeyword.GlobalVariable, "name" },
			{ MacroKeyword.Hash, "algorithm,data;algorithm,data,addHMAC" },
			{ MacroKeyword.Hex, "value" },
			{ MacroKeyword.If, "case|value..." },
			{ MacroKeyword.Random, "rangeStart,rangeEnd" },
			{ MacroKeyword.RandomGuid, "value..." },
			{ MacroKeyword.RandomList, "value..." },
			{ MacroKeyword.SequentialList, "value..." },
			{ MacroKeyword.SequentialListByLocation, "value..." },
			{ MacroKeyword.SequentialListByRun, "value..." },
			{ MacroKeyword.Switch, "key,case|value..." },
			{ MacroKeyword.Time, "format;format,rangeStart;format,rangeStart,rangeEnd" },
			{ MacroKeyword.TimeDiff, "date1,date2;date1,date2,format;date1,date2,format,trimFlag" },
			{ MacroKeyword.TimeFormat, "format;format,rangeStart;format,rangeStart,rangeEnd" },
			{ MacroKeyword.TimeTrim, "format;format,rangeStart;format,rangeStart,rangeEnd" },
			{ MacroKeyword.UrlDecode, "url" },
			{ MacroKeyword.UrlEncode, "url;url,casing" },
			{ MacroKeyword.Var, "name;name,subMacros" }
		};
	}
}
