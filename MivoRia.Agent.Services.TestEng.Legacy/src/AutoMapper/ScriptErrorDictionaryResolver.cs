/*
 * Builds a script error dictionary for AutoMapper from five parallel lists in a metrics
 * dictionary: line numbers, error codes, messages, URLs and repeat counts, with one error per
 * index. GetIntList and GetStringList read the lists and coerce each element, then CreateMetric
 * turns each index into a metric. Entries with the same key are merged into one with their repeat
 * counts added. A missing or mismatched list, or no surviving entry, gives null rather than an
 * empty dictionary.
 */
#region using
using System;
using System.Collections;
using System.Collections.Generic;
using AutoMapper;
using System.Linq;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
	internal class ScriptErrorDictionaryResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, SyntheticNodeScriptErrorDictionary>
	{
		public SyntheticNodeScriptErrorDictionary Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, SyntheticNodeScriptErrorDictionary destinationMember, ResolutionContext context)
		{
			if (source == null || sourceMember == null)
			{
				return null;
			}

			List<int> lineNumbers = GetIntList(sourceMember, "web-browser.results.page.metrics.script-errors.line-numbers.list-numeric");
			List<int> errorCodes = GetIntList(sourceMember, "web-browser.results.page.metrics.script-errors.error-codes.list-numeric");
			List<string> messages = GetStringList(sourceMember, "web-browser.results.page.metrics.script-errors.messages.list-string");
			List<string> urls = GetStringList(sourceMember, "web-browser.results.page.metrics.script-errors.urls.list-string");
			List<int> countRepeats = GetIntList(sourceMember, "web-browser.results.page.metrics.script-errors.count-repeats.list-numeric");

			// All five lists must be present, non-empty and of equal length, because they are read
			// side by side by index.
			if (lineNumbers == null || errorCodes == null || messages == null || urls == null || countRepeats == null)
			{
				return null;
			}

			int count = lineNumbers.Count;
			if (count == 0 || errorCodes.Count != count || messages.Count != count || urls.Count != count || countRepeats.Count != count)
			{
				return null;
			}

			var result = new SyntheticNodeScriptErrorDictionary();
			var dictionary = result.DictionaryScriptErrors;

			for (int i = 0; i < count; i++)
			{
				var metric = CreateMetric(lineNumbers[i], errorCodes[i], messages[i], urls[i], countRepeats[i]);
				if (metric == null)
				{
					continue;
				}

				// Duplicates are found by the string form of the metric's Key.
				string key = ((object)metric.Key).ToString();
				if (dictionary.TryGetValue(key, out var existing))
				{
					// The merged count adds both counts plus one for the duplicate itself, capped
					// at 255: existing 2 and new 0 give 3.
					existing.CountRepeats = (byte)System.Math.Min(byte.MaxValue, existing.CountRepeats + metric.CountRepeats + 1);
				}
				else
				{
					dictionary[key] = metric;
				}
			}

			result.DictionaryScriptErrors = dictionary;
			return dictionary.Count > 0 ? result : null;
		}

		private static List<int> GetIntList(IReadOnlyDictionary<string, object> sourceMember, string key)
		{
			if (!sourceMember.TryGetValue(key, out var item) || item == null)
				return null;

			// A string is an IEnumerable of chars, so it is rejected here rather than read as a
			// list.
			if (!(item is IEnumerable enumerable) || item is string)
				return null;

			return enumerable.Cast<object>().Select(GetInt).ToList();
		}

		private static List<string> GetStringList(IReadOnlyDictionary<string, object> sourceMember, string key)
		{
			if (!sourceMember.TryGetValue(key, out var item) || item == null)
				return null;

			if (!(item is IEnumerable enumerable) || item is string)
				return null;

			return enumerable.Cast<object>().Select(GetString).ToList();
		}

		private static SyntheticNodeScriptErrorMetric CreateMetric(int lineNumber, int errorCode, string errorMessage, string url, int countRepeats)
		{
			// An entry with zero line and code and no message or URL counts as empty and is
			// skipped, whatever its repeat count.
			if (lineNumber == 0 && errorCode == 0 && string.IsNullOrEmpty(errorMessage) && string.IsNullOrEmpty(url))
				return null;

			var metric = new SyntheticNodeScriptErrorMetric(lineNumber, errorCode, errorMessage, url);
			// The repeat count is clamped to 255 so it fits the byte-sized property.
			metric.CountRepeats = (byte)System.Math.Min(byte.MaxValue, countRepeats);
			return metric;
		}

		/// <summary>
		/// Coerces a list element to int. Null and unparseable values become 0, and long is cast.
		/// Floating and decimal values are rounded with Math.Round's default to-even rule, so 2.5
		/// gives 2 and 3.5 gives 4.
		/// </summary>
		private static int GetInt(object value)
		{
			if (value == null)
				return 0;

			if (value is int i)
				return i;

			if (value is long l)
				return (int)l;

			if (value is double d)
				return (int)System.Math.Round(d);

			if (value is float f)
				return (int)System.Math.Round((double)f);

			if (value is decimal m)
				return (int)System.Math.Round(m);

			if (value is string s && int.TryParse(s, out var parsed))
				return parsed;

			return 0;
		}

		private static string GetString(object value)
		{
			// Non-string elements, including null, map to null, which CreateMetric treats like a
			// missing message or URL.
			if (!(value is string s))
				return null;

			if (s.Length == 0)
				return string.Empty;

			return s;
		}
	}
}
