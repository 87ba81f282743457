/*
 * Holds the delimiters of the macro text syntax and a table of the parameter lists each macro
 * keyword accepts. It has no behaviour of its own: every member is static data. Each table entry
 * is text whose parameter names are split by the same comma defined here as ParameterSeparator.
 */
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public static class MacroKeywords
    {
        /// <summary>
        /// The opening delimiter is two characters long and the closing one is a single character.
        /// </summary>
        public const string KeywordPrefix = "${";
        public const string KeywordSuffix = "}";

        /// <summary>
        /// ParameterSeparator is the same comma that divides names inside each MethodSignatures
        /// entry.
        /// </summary>
        public const string ParameterPrefix = "(";
        public const string ParameterSeparator = ",";
        public const string ParameterSuffix = ")";

        /// <summary>
        /// Each value holds one or more alternative signatures split by ';', each a comma-separated
        /// list of parameter names. For example, Hash has two forms: one with two names and one
        /// with three. Some entries also contain '|' or a trailing '...' as literal text. The field
        /// is public and not readonly, so the reference and its contents can be changed by any
        /// caller.
        /// </summary>
        public static IDictionary<MacroKeyword, string> MethodSignatures = new Dictionary<MacroKeyword, string>
        {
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
