/*
 * Renders an object's monitored members as HTML, CSV or JSON text. JSON output goes to a
 * serializer chosen by attributes on the instance's type. HTML and CSV output walks the members
 * that carry AutoMemberAttribute, in an order sorted once per type and cached in a shared
 * concurrent dictionary. A per-member helper for each format dispatches on the value's kind:
 * nested monitor object, array, list, generic collection, dictionary or scalar. Scalars go through
 * GetMonitorValueAsString, which formats dates, booleans, flag enums and floats and applies CSV
 * quoting. The pivoted header and content methods select members with the same filter, so their
 * columns line up.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;

using Newtonsoft.Json;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Monitor
{
	public static class AutoMonitorUtility
	{
		/// <summary>
		/// Bit flags, so a combined value can be tested per serializer; CanHandleJsonFormat only
		/// ever yields a single flag or None.
		/// </summary>
		[Flags]
		internal enum JsonSerializationType: byte { None = 0x00, CpContract = 0x01, NewtonSoft = 0x02, CpContractAndNewtonSoft = 0x03 };

		internal const int MaxArrayItems = 100;
		/// <summary>
		/// Dictionaries with more entries than this are listed in their own enumeration order,
		/// without sorting by key.
		/// </summary>
		private const int MaxDictionarySizeForSorting = 1000;
		/// <summary>
		/// Open generic definition of EnumerationUtility.GetBitFlagsString(Int64, bool, bool),
		/// closed per enum type when formatting flag enums; it stays null when no such method is
		/// found.
		/// </summary>
		private static readonly MethodInfo GetBitFlagValuesGeneric;
		private static ConcurrentDictionary<Type, JsonSerializationType> _cpDataContractDictionary = new ConcurrentDictionary<Type, JsonSerializationType>();

		/// <summary>
		/// Per-type cache of sorted members; the cached array itself is handed to every caller, so
		/// callers must not reorder it.
		/// </summary>
		public static ConcurrentDictionary<Type, ReflectionMemberInfo[]> _dictionarySortedMembers = new ConcurrentDictionary<Type, ReflectionMemberInfo[]>();

		static AutoMonitorUtility()
		{
			// Array.Find returns the first method whose name and three exact parameter types
			// match.
			var methodInfo = Array.Find(typeof(Interfaces.Core.EnumerationUtility).GetMethods(), mi =>
				{
					if (mi.Name != "GetBitFlagsString")
						return false;

					var parameters = mi.GetParameters();
					if (parameters.Length != 3)
						return false;

					return parameters[0].ParameterType == typeof(Int64) && parameters[1].ParameterType == typeof(bool) && parameters[2].ParameterType == typeof(bool);
				});
			if (methodInfo != null)
				GetBitFlagValuesGeneric = methodInfo.GetGenericMethodDefinition();
		}

		private static ReflectionMemberInfo[] GetSortedMembers(object instance)
		{
			// A null instance yields no members, so the monitor methods produce empty output for
			// it.
			if(instance == null)
				return Array.Empty<ReflectionMemberInfo>();

			var type = instance.GetType();
			if (_dictionarySortedMembers.TryGetValue(type, out var sortedMembers))
				return sortedMembers;
			
			var members = ReflectionUtility.GetMembers(type);
			// Sorts in place the array that is then cached for the type.
			Array.Sort(members,
				(ReflectionMemberInfo item1, ReflectionMemberInfo item2) =>
				{
					var name1 = item1.Name;
					var name2 = item2.Name;
					// Sort rules: "Id" comes first, then "Version", then names compared with the
					// culture-sensitive string.CompareTo.
					if (name1 == "Id") return -1; else if (name2 == "Id") return 1;
					if (name1 == "Version") return -1; else if (name2 == "Version") return 1;
					// Keeps a Start/End pair together: "StartTime" sorts before "EndTime" because
					// replacing Start with End gives the other name, although alphabetically it
					// would come after.
					if (name1.Contains("Start") && name2.Contains("End") && name1.Replace("Start", "End") == name2) return -1;
					else if (name2.Contains("Start") && name1.Contains("End") && name2.Replace("Start", "End") == name1) return 1;

					return name1.CompareTo(name2);
				});

			_dictionarySortedMembers[type] = members;

			return members;
		}
		
		/// <summary>
		/// The instance must not be null, because its runtime type is read directly.
		/// </summary>
		internal static JsonSerializationType CanHandleJsonFormat(object instance) => CanHandleJsonFormat(instance.GetType());
		
		internal static JsonSerializationType CanHandleJsonFormat(Type type)
		{
			// Results are cached per type; a JsonObjectAttribute is checked first, so it wins when
			// a type carries both attributes.
			return _cpDataContractDictionary.GetOrAdd(type, (t) =>
			{
				var jsonNet = Attribute.GetCustomAttribute(t, typeof(JsonObjectAttribute)) != null;
				if (jsonNet)
					return JsonSerializationType.NewtonSoft;
				var cpContract = Attribute.GetCustomAttribute(t, typeof(CPDataContractAttribute)) != null;
				if (cpContract)
					return JsonSerializationType.CpContract;

				return JsonSerializationType.None;
			});
		}
		/// <summary>
		/// Non-pivoted output: HTML key/value rows or CSV "name,value" lines, one per member that
		/// has AutoMemberAttribute with DoMonitor set and passes CanDisplay.
		/// </summary>
		public static string GetMonitorContent(object instance, MonitorFormat format)
		{
			if (format == MonitorFormat.JSON)
			{
				var types = CanHandleJsonFormat(instance);
				// Json.NET is tested before the CP contract serializer, so a combined flag would
				// use Json.NET.
				if ((types & JsonSerializationType.NewtonSoft) > 0)
					return JsonConvert.SerializeObject(instance);
				else if ((types & JsonSerializationType.CpContract) > 0)
					return instance.SerializeJson(null, new SerializationContext { WriteDictionariesAsList = true }).ToString();
				// A type with neither attribute produces an empty JSON result.
				return String.Empty;
			}

			// Only one of the two writers is created, depending on the format; the return
			// statement picks whichever exists, and any other format gives an empty string.
			var htmlWriter = format == MonitorFormat.HTML ? new HtmlWriter() : null;
			var builder = format == MonitorFormat.CSV ? new StringBuilder() : null;

			foreach (var member in GetSortedMembers(instance))
			{
				if (!(member.HasCustomAttribute<AutoMemberAttribute>(out var am) && am.DoMonitor))
					continue;
				if(!CanDisplay(format, member, false))
					continue;

				if (format == MonitorFormat.HTML)
					AppendMonitorContentForMemberHtml(am, instance, member, htmlWriter, false);
				else if (format == MonitorFormat.CSV)
					AppendMonitorContentForMemberCsv(am, instance, member, builder, false);
			}

			return htmlWriter?.ToString() ?? builder?.ToString() ?? string.Empty;
		}

		/// <summary>
		/// Writes the column names for a pivoted table. With createRow, HTML opens a table and a
		/// row; this method does not close the table. With endRow, HTML closes the row and CSV ends
		/// the line.
		/// </summary>
		public static string GetMonitorHeaderPivoted(object instance, MonitorFormat format, bool createRow = true, bool endRow = true)
		{
			if (format == MonitorFormat.JSON)
				return string.Empty;

			var htmlWriter = format == MonitorFormat.HTML ? new HtmlWriter() : null;
			var builder = format == MonitorFormat.CSV ? new StringBuilder() : null;

			if (createRow)
				htmlWriter?.Table().Tr();

			bool first = true;
			foreach (var member in GetSortedMembers(instance))
			{
				// A member needs the attribute and must not be marked DoMonitorPivotedNever;
				// DoMonitorPivotedAlways bypasses CanDisplay, so, for example, a list member
				// appears in pivoted CSV only with that flag.
				if (!(member.HasCustomAttribute<AutoMemberAttribute>(out var am) && !am.DoMonitorPivotedNever) || (!am.DoMonitorPivotedAlways && !CanDisplay(format, member, true)))
					continue;

				htmlWriter?.Th(member.Name);
				
				if (builder != null)
				{
					if (!first) builder.Append(","); else first = false;
					builder.Append(member.Name);
				}
			}

			if (endRow)
			{
				htmlWriter?.TrEnd();
				builder?.AppendLine();
			}

			return htmlWriter?.ToString() ?? builder?.ToString() ?? string.Empty;
		}

		public static string GetMonitorContentPivoted(object instance, MonitorFormat format, bool createRow = true, bool endRow = true)
		{
			if (format == MonitorFormat.JSON)
				return string.Empty;

			var htmlWriter = format == MonitorFormat.HTML ? new HtmlWriter() : null;
			var builder = format == MonitorFormat.CSV ? new StringBuilder() : null;

			// Opens only a row, not a table, matching a header that was written with createRow.
			if (createRow && format == MonitorFormat.HTML)
				htmlWriter?.Tr();

			bool first = true;
			foreach (var member in GetSortedMembers(instance))
			{
				if (!(member.HasCustomAttribute<AutoMemberAttribute>(out var am) && !am.DoMonitorPivotedNever) || (!am.DoMonitorPivotedAlways && !CanDisplay(format, member, true)))
					continue;
				
				if (format == MonitorFormat.HTML)
				{
					AppendMonitorContentForMemberHtml(am, instance, member, htmlWriter, true);
				}
				else if (format == MonitorFormat.CSV)
				{
					// A separator goes before every cell but the first, even when the member
					// writes nothing, so the CSV column count matches the header.
					if (!first) builder.Append(","); else first = false;
					AppendMonitorContentForMemberCsv(am, instance, member, builder, true);
				}
			}

			if (endRow)
			{
				htmlWriter?.TrEnd();
				builder?.AppendLine();
			}

			return htmlWriter?.ToString() ?? builder?.ToString() ?? string.Empty;
		}

  		/// <summary>
  		/// Non-pivoted output writes a "name,value" line per member; pivoted output writes only the
  		/// bare cell text and no line break.
  		/// </summary>
  		private static void AppendMonitorContentForMemberCsv(AutoMemberAttribute attribute, object instance, ReflectionMemberInfo member, StringBuilder builder, bool isPivoted)
		{
			var memberValue = member.GetValue(instance);
			var memberType = member.MemberType;
			// The override value replaces the member value, while memberType stays the declared
			// type for the type checks below.
			if (!String.IsNullOrEmpty(attribute.MonitorDisplayOverride))
				memberValue = attribute.GetMonitorOverrideValue(instance, memberType, memberValue, MonitorFormat.CSV, isPivoted);

			if (memberValue == null)
			{
				// A null value gives a "name," line in the non-pivoted form and an empty cell in
				// the pivoted form.
				if(!isPivoted)
					builder.Append(member.Name).AppendLine(",");
				return;
			}

			// Nested monitor objects appear in CSV only as their C# type name.
			if (memberValue is IMonitorHeaderContentFooter)
			{
				if(isPivoted)
					builder.Append(ObjectUtility.GetCSharpTypeName(memberType));
				else
					builder.Append(member.Name).Append(',').AppendLine(ObjectUtility.GetCSharpTypeName(memberType));
			}
			else if (memberValue is Array array)
			{
				// In a pivoted row, only byte arrays yield text; other arrays leave the cell
				// empty.
				if (isPivoted)
				{
					if (memberValue is Byte[] byteArray)
						builder.Append("0x").Append(StringUtility.ConvertByteArrayToHexString(byteArray)); 
				}
				else if (array.Length > 0)
				{
					builder.Append(member.Name).Append(',');
					if (memberValue is Byte[] byteArray)
					{
						builder.Append("0x").AppendLine(StringUtility.ConvertByteArrayToHexString(memberValue as Byte[]));
					}
					else
					{
						AppendMonitorContentEnumerableCsv(array, builder);
					}
				}
			}
			else if (memberValue is IList ilist)
			{
				if (!isPivoted)
				{
					if (ilist.Count > 0)
					{
						builder.Append(member.Name).Append(',');
						AppendMonitorContentEnumerableCsv(ilist, builder);
					}
				}
			}
			else if (memberType.IsClass && memberType.GenericTypeArguments.Length == 1 && typeof(ICollection<object>).IsAssignableFrom(memberType.GetGenericTypeDefinition().MakeGenericType(typeof(object))))
			{
				if (!isPivoted)
				{
					int count = Convert.ToInt32(memberType.GetProperty("Count").GetValue(memberValue));
					if (count > 0)
					{
						builder.Append(member.Name).Append(',');
						AppendMonitorContentEnumerableCsv(memberValue as IEnumerable, builder);
					}
				}
			}
			else if (memberValue is IDictionary dictionary)
			{
				if (!isPivoted)
				{
					if (dictionary.Count > 0)
					{
						builder.Append(member.Name).Append(',');
						var first = true;

						// The key type comes from the declared member type; a non-generic
						// dictionary yields null, so its entries are not sorted.
						var ga = memberType.GenericTypeArguments;
						var keyType = ga.Length > 0 ? ga[0] : null;
						foreach (var kv in GetGenericDictionaryEnumerator(dictionary, keyType))
						{
							if (!first)
								builder.Append(",");
							else
								first = false;
							// Each entry becomes one quoted field with inner quotes doubled: key
							// "a" and value 1 give "{""a"",1}", because the string key is already
							// quoted by GetMonitorValueAsString.
							builder.Append("\"{").Append(GetMonitorValueAsString(kv.Key, MonitorFormat.CSV).Replace("\"", "\"\"")).Append(",").Append(GetMonitorValueAsString(kv.Value, MonitorFormat.CSV).Replace("\"", "\"\"")).Append("}\"");
						}

						builder.AppendLine();
					}
				}
			}
			else if (isPivoted)
			{
				builder.Append(GetMonitorValueAsString(memberValue, MonitorFormat.CSV, attribute));
			}
			else
			{
				builder.Append(member.Name).Append(',').AppendLine(GetMonitorValueAsString(memberValue, MonitorFormat.CSV, attribute));
			}
		}

		/// <summary>
		/// Used only to right-align numeric cells in pivoted HTML; bool and char are not counted as
		/// numeric.
		/// </summary>
		private static bool IsNumericValue(object value) =>
			value != null && (value is Int32 || value is Int64 || value is Int16 || value is Byte || value is Double || value is Single || value is Decimal || value is UInt32 || value is UInt64 || value is UInt16 || value is SByte);

		private static void AppendMonitorContentForMemberHtml(AutoMemberAttribute attribute, object instance, ReflectionMemberInfo member, HtmlWriter writer, bool isPivoted)
		{
			var memberValue = member.GetValue(instance);
			var memberType = member.MemberType;
			// Computed from the original value before any override, so alignment follows the
			// member's own type.
			var isNumericValue = isPivoted && memberType.IsValueType && IsNumericValue(memberValue);
			if (!String.IsNullOrEmpty(attribute.MonitorDisplayOverride))
			{
				memberValue = attribute.GetMonitorOverrideValue(instance, memberType, memberValue, MonitorFormat.HTML, isPivoted);
				// memberType follows the override value's runtime type, so the element and
				// generic-argument checks below inspect the replacement.
				if (memberValue != null)
					memberType = memberValue.GetType();
			}

			if (memberValue == null)
			{
				// A pivoted row still gets an empty cell to keep its columns aligned; a
				// non-pivoted table gets no row.
				if(isPivoted)
					writer.Td(null);
				return;
			}

			if (memberValue is IMonitorHeaderContentFooter ihcf)
			{
				if(isPivoted)
					writer.Td(ObjectUtility.GetCSharpTypeName(memberType));
				else
					writer.TableKeyValueRecord(member.Name, MonitorQuerySingleton.GetMonitorHeaderContentFooter<IMonitorHeaderContentFooter>(MonitorFormat.HTML, ihcf));
			}
			else if (memberValue is Array array)
			{
				if (isPivoted)
				{
					if (memberValue is Byte[] byteArray)
						writer.Td("0x" + StringUtility.ConvertByteArrayToHexString(byteArray));
					else
						writer.Td("Count: " + array.Length);
				}
				else if (array.Length > 0)
				{
					var title = $"{member.Name} ({array.Length})";
					if (memberValue is Byte[] byteArray)
					{
						writer.TableKeyValueRecord(title, "0x" + StringUtility.ConvertByteArrayToHexString(memberValue as Byte[]));
					}
					else
					{
						// Elements that implement the pivoted monitor interface become a nested
						// table; other elements are listed as values separated by line breaks.
						var genericType = memberType.GetElementType();
						if (typeof(IMonitorHeaderContentFooterPivoted).IsAssignableFrom(genericType))
							writer.TableKeyValueRecord(title, GetMonitorContentPivotedHtml(array, attribute.MaxArrayItems));
						else
							writer.TableKeyValueRecord(title, GetMonitorContentEnumerableHtml(array, attribute.MaxArrayItems));
					}
				}
			}
			else if (memberValue is IList ilist)
			{
				if (isPivoted)
				{
					writer.Td("Count: " + ilist.Count);
				}
				else if (ilist.Count > 0)
				{
					var title = $"{member.Name} ({ilist.Count})";
					var ga = memberType.GenericTypeArguments;
					// A non-generic list falls back to object, so it is never rendered as a
					// pivoted table.
					var genericType = ga.Length > 0 ? ga[0] : typeof(System.Object);
					if (typeof(IMonitorHeaderContentFooterPivoted).IsAssignableFrom(genericType))
						writer.TableKeyValueRecord(title, GetMonitorContentPivotedHtml(ilist as IEnumerable, attribute.MaxArrayItems));
					else
						writer.TableKeyValueRecord(title, GetMonitorContentEnumerableHtml(ilist as IEnumerable, attribute.MaxArrayItems));
				}
			}
			else if (memberType.IsClass && memberType.GenericTypeArguments.Length == 1 && typeof(ICollection<object>).IsAssignableFrom(memberType.GetGenericTypeDefinition().MakeGenericType(typeof(object))))
			{
				// Count is read before branching because both the pivoted cell and the non-pivoted
				// title use it.
				int count = Convert.ToInt32(memberType.GetProperty("Count").GetValue(memberValue));
				if (isPivoted)
				{
					writer.Td("Count: " + count);
				}
				else if (count > 0)
				{
					var title = $"{member.Name} ({count})";
					var ga = memberType.GenericTypeArguments;
					var genericType = ga.Length > 0 ? ga[0] : typeof(System.Object);
					if (typeof(IMonitorHeaderContentFooterPivoted).IsAssignableFrom(genericType))
						writer.TableKeyValueRecord(title, GetMonitorContentPivotedHtml(memberValue as IEnumerable, attribute.MaxArrayItems));
					else
						writer.TableKeyValueRecord(title, GetMonitorContentEnumerableHtml(memberValue as IEnumerable, attribute.MaxArrayItems));
				}
			}
			else if (memberValue is IDictionary dictionary)
			{
				if (isPivoted)
				{
					writer.Td("Count: " + dictionary.Count);
				}
				else if (dictionary.Count > 0)
				{
					var title = $"{member.Name} ({dictionary.Count})";
					var ga = memberType.GenericTypeArguments;
					var keyType = ga.Length > 0 ? ga[0] : null;
					// The value type is the second generic argument; without one, the values are
					// treated as plain objects.
					var genericType = ga.Length > 1 ? ga[1] : typeof(System.Object);
					if (typeof(IMonitorHeaderContentFooterPivoted).IsAssignableFrom(genericType))
					{
						// Renders only the values, in key order when sortable, as one pivoted
						// table.
						writer.TableKeyValueRecord(title, GetMonitorContentPivotedHtml(GetGenericDictionaryValuesEnumerator(dictionary, keyType), attribute.MaxArrayItems));
					}
					else
					{
						// Otherwise emits an inline two-column key/value table with booleans
						// centered.
						writer.Tr().Td(title).Td().Table().TableKeyValueHeader();
						foreach (var kv in GetGenericDictionaryEnumerator(dictionary, keyType))
						{
							writer.TableKeyValueRecord(GetMonitorValueAsString(kv.Key, MonitorFormat.HTML, isBooleanCentered: true), GetMonitorValueAsString(kv.Value, MonitorFormat.HTML, isBooleanCentered: true));
						}
						writer.TableEnd().TdEnd().TrEnd();
					}
				}
			}
			else if (isPivoted)
			{
				if(isNumericValue)
					writer.Td(GetMonitorValueAsString(memberValue, MonitorFormat.HTML, attribute, isPivoted), "right");
				else
					writer.Td(GetMonitorValueAsString(memberValue, MonitorFormat.HTML, attribute, isPivoted));
			}
			else
			{
				writer.TableKeyValueRecord(member.Name, GetMonitorValueAsString(memberValue, MonitorFormat.HTML, attribute, isPivoted));
			}
		}

		/// <summary>
		/// Takes the header from the first item, one content row from each item, and the footer
		/// from the last rendered item; every item must be non-null and implement
		/// IMonitorHeaderContentFooterPivoted.
		/// </summary>
		private static string GetMonitorContentPivotedHtml(IEnumerable enumerable, int maxArrayItems)
		{
			var builder = new StringBuilder();
			var first = true;
			IMonitorHeaderContentFooterPivoted ihcfp = null;
			int i = 0;
			foreach (var item in enumerable)
			{
				// The check runs before the increment, so maxArrayItems + 1 items are rendered:
				// with 100, the item at index 101 triggers the break.
				if (maxArrayItems < i++)
				{
					break;
				}

				ihcfp = item as IMonitorHeaderContentFooterPivoted;
				if (first)
				{
					builder.Append(((IMonitorHeaderPivoted)ihcfp).GetMonitorHeaderPivoted(MonitorFormat.HTML));
					first = false;
				}

				builder.Append(((IMonitorContentPivoted)ihcfp).GetMonitorContentPivoted(MonitorFormat.HTML));
			}

			// An empty sequence produces an empty string, with no header or footer.
			if (ihcfp != null)
				builder.Append(((IMonitorFooter)ihcfp).GetMonitorFooter(MonitorFormat.HTML));

			return builder.ToString();
		}

		private static string GetMonitorValueAsString(object item, MonitorFormat format, AutoMemberAttribute attribute = null, bool isBooleanCentered = false)
		{
			if (item == null)
				return string.Empty;

			if (item is DateTime dateTime)
			{
				// Uses the attribute's TimestampFormat when present, otherwise the MMDDYYYYHHMISS
				// format.
				return dateTime.GetString(attribute?.TimestampFormat ?? MivoRia.Common.Core.Utility.DateTimeUtility.Format.MMDDYYYYHHMISS);
			}

			var itemType = item.GetType();
			if (itemType == typeof(bool) || itemType == typeof(Boolean?))
			{
				// Booleans print as Y or N and are centered only in HTML when requested.
				var itemBoolVal = Convert.ToBoolean(item) ? "Y" : "N";
				return (format == MonitorFormat.HTML && isBooleanCentered) ? HtmlUtility.Center(itemBoolVal) : itemBoolVal;
			}

			// Three states: false means HTML and never quote; null means CSV, decided later from
			// the type code; true forces quoting.
			bool? needsQuotes = (format == MonitorFormat.CSV) ? null : (bool?)false;
			string itemValue;
			if (itemType.IsEnum && Attribute.GetCustomAttribute(itemType, typeof(FlagsAttribute)) != null)
			{
				var method = GetBitFlagValuesGeneric.MakeGenericMethod(itemType);
				// A null result from the flags formatter becomes an empty string, and flag text is
				// always quoted in CSV.
				itemValue = method.Invoke(null, new object[] { item, false, true })?.ToString() ?? String.Empty;

				if (format == MonitorFormat.CSV) needsQuotes = true;
			}
			else if (item is Double dItem) // Double / Single
			{
				// Doubles and singles use three fixed decimals in the current culture, so 2.5
				// prints as 2.500.
				itemValue = $"{dItem:f3}";
			}
			else if (item is Single sItem) // Double / Single
			{
				itemValue = $"{sItem:f3}";
			}
			else
			{
				itemValue = item.ToString();
			}

			if (needsQuotes == false)
				return itemValue;

			if (needsQuotes == null)
			{
				// Strings and other object types are quoted, while numbers, chars and enums, whose
				// type code is their underlying integer, are not. For example, He said "hi"
				// becomes "He said ""hi""".
				var typeCode = Type.GetTypeCode(itemType);
				needsQuotes = typeCode == TypeCode.String || typeCode == TypeCode.Object;
			}

			if (needsQuotes == true)
				return "\"" + itemValue.Replace("\"", "\"\"") + "\"";

			return itemValue;
		}

		/// <summary>
		/// Joins the formatted items with &lt;br/&gt;, under the same maxArrayItems + 1 limit as
		/// the pivoted table.
		/// </summary>
		private static string GetMonitorContentEnumerableHtml(IEnumerable enumerable, int maxArrayItems)
		{
			var builder = new StringBuilder();
			var first = true;
			int i = 0;
			foreach (var item in enumerable)
			{
				if (!first)
					builder.Append("<br/>");
				else
					first = false;
				if (maxArrayItems < i++)
				{
					break;
				}

				builder.Append(GetMonitorValueAsString(item, MonitorFormat.HTML));
			}

			return builder.ToString();
		}

		/// <summary>
		/// CSV lists every item without a limit, separated by commas, and ends the line.
		/// </summary>
		private static void AppendMonitorContentEnumerableCsv(IEnumerable enumerable, StringBuilder builder)
		{
			var first = true;
			foreach (var item in enumerable)
			{
				if (!first)
					builder.Append(",");
				else
					first = false;
				builder.Append(GetMonitorValueAsString(item, MonitorFormat.CSV));
			}

			builder.AppendLine();
		}

		private static bool CanDisplay(MonitorFormat format, ReflectionMemberInfo member, bool isPivoted)
		{
			// Nested monitor types are shown only in non-pivoted HTML. Byte arrays always pass,
			// because they are checked before the collection rule, which excludes arrays, lists,
			// dictionaries and generic collections from pivoted CSV.
			var memberType = member.MemberType;
			// Check if header content footer and in HTML mode then continue
			if (typeof(IMonitorHeaderContentFooter).IsAssignableFrom(memberType))
			{
				// Show it if HTML and NOT pivoted
				return format == MonitorFormat.HTML && !isPivoted;
			}
			else if (memberType == typeof(byte[]))
			{
				return true;
			}
			else if (isPivoted && format == MonitorFormat.CSV && (memberType.IsArray || typeof(IList).IsAssignableFrom(memberType) || typeof(IDictionary).IsAssignableFrom(memberType) || (memberType.IsClass && memberType.GenericTypeArguments.Length == 1 && typeof(ICollection<object>).IsAssignableFrom(memberType.GetGenericTypeDefinition().MakeGenericType(typeof(object))))))
			{
				return false;
			}
			return true;
		}

		private static IEnumerable<KeyValuePair<object, object>> GetGenericDictionaryEnumerator(IDictionary dictionary, Type keyType)
		{
			int dictionarySize = dictionary.Count;
			// Sorting is done only for at most 1000 entries whose declared key type implements
			// IComparable; otherwise the entries are streamed unsorted.
			if (dictionarySize > MaxDictionarySizeForSorting || keyType == null || !typeof(IComparable).IsAssignableFrom(keyType))
				return GetGenericDictionaryEnumerator(dictionary);

			var genDictEnum = dictionary.GetEnumerator();
			int index = 0;
			// Entries are copied into an array sized from Count, then sorted by key.
			var result = new KeyValuePair<object, Object>[dictionarySize];
			while (genDictEnum.MoveNext())
				result[index++] = new KeyValuePair<Object, Object>(genDictEnum.Key, genDictEnum.Value);

			try
			{
				// A comparison can throw, for example when keys of different runtime types cannot
				// be compared; the empty catch then returns the array in whatever order the sort
				// left it.
				Array.Sort(result, (item1, item2) => ((IComparable)item1.Key).CompareTo(item2.Key));
			}
#pragma warning disable CA1031 // Do not catch general exception types
			catch
			{
			}
#pragma warning restore CA1031 // Do not catch general exception types

			return result;
		}

		/// <summary>
		/// Lazily yields only the values, in the same order as the key/value enumerator.
		/// </summary>
		private static IEnumerable<object> GetGenericDictionaryValuesEnumerator(IDictionary dictionary, Type keyType)
		{
			foreach (var keyValue in GetGenericDictionaryEnumerator(dictionary, keyType))
				yield return keyValue.Value;
		}

		/// <summary>
		/// Yields pairs lazily in the dictionary's own order; the dictionary is read only while the
		/// caller enumerates.
		/// </summary>
		private static IEnumerable<KeyValuePair<object, object>> GetGenericDictionaryEnumerator(IDictionary dictionary)
		{
			var genDictEnum = dictionary.GetEnumerator();
			while (genDictEnum.MoveNext())
				yield return new KeyValuePair<Object, Object>(genDictEnum.Key, genDictEnum.Value);
		}
	}
}
