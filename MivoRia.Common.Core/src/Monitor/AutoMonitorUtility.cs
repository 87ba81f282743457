/*
 * Renders an object's members as HTML or CSV monitoring output, or as JSON when the object's type
 * carries a recognized JSON attribute. Members come from ReflectionUtility, are sorted once per
 * type and cached, then filtered by their AutoMemberAttribute and by CanDisplay before a
 * per-format append method formats each one. Non-pivoted output gives one key/value record or line
 * per member. Pivoted output gives one column per member: GetMonitorHeaderPivoted writes the
 * header row and GetMonitorContentPivoted writes one row per instance, using the same filter so
 * the columns line up. Collections, dictionaries and nested monitorable objects become nested
 * tables, hex text, counts or comma lists, and every scalar value passes through
 * GetMonitorValueAsString.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace MivoRia.Common.Core.Monitor
{
    public static class AutoMonitorUtility
    {
        /// <summary>
        /// Bit flags tested one at a time by GetMonitorContent, which checks the NewtonSoft bit
        /// before the CpContract bit.
        /// </summary>
        [Flags]
        internal enum JsonSerializationType : byte
        {
            None = 0x00,
            CpContract = 0x01,
            NewtonSoft = 0x02,
            CpContractAndNewtonSoft = CpContract | NewtonSoft
        }

        internal const int MaxArrayItems = 100;
        /// <summary>
        /// Dictionaries with more entries than this are enumerated in their own order, not copied
        /// and sorted by key, which bounds the cost of the copy and the sort.
        /// </summary>
        private const int MaxDictionarySizeForSorting = 1000;

        /// <summary>
        /// Open generic definition of the EnumerationUtility.GetBitFlagsString overload taking
        /// (long, bool, bool). GetMonitorValueAsString closes it over each concrete flags enum. It
        /// stays null if no such overload is found.
        /// </summary>
        private static readonly MethodInfo GetBitFlagValuesGeneric;

        /// <summary>
        /// Per-type cache of the JSON attribute check, so GetCustomAttribute runs once per type;
        /// GetOrAdd keeps the cache usable from several threads.
        /// </summary>
        private static ConcurrentDictionary<Type, JsonSerializationType> _cpDataContractDictionary
            = new ConcurrentDictionary<Type, JsonSerializationType>();

        /// <summary>
        /// Per-type cache of members in display order, filled by GetSortedMembers. Every format,
        /// and both the pivoted header and the pivoted content, read the same order from it.
        /// </summary>
        public static ConcurrentDictionary<Type, ReflectionMemberInfo[]> _dictionarySortedMembers
            = new ConcurrentDictionary<Type, ReflectionMemberInfo[]>();

        /// <summary>
        /// Picks the overload by its parameter types as well as its name, because the name alone
        /// does not single out one method.
        /// </summary>
        static AutoMonitorUtility()
        {
            string methodName = nameof(EnumerationUtility.GetBitFlagsString);

            MethodInfo methodInfo = Array.Find(typeof(EnumerationUtility).GetMethods(), mi =>
            {
                if (mi.Name != methodName)
                    return false;

                ParameterInfo[] parameterInfoArray = mi.GetParameters();

                if (parameterInfoArray.Length != 3)
                    return false;

                return parameterInfoArray[0].ParameterType == typeof(long) &&
                    parameterInfoArray[1].ParameterType == typeof(bool) &&
                    parameterInfoArray[2].ParameterType == typeof(bool);
            });

            // The generic definition is kept so that MakeGenericMethod can later close it over
            // each flags enum type.
            if (methodInfo != null)
                GetBitFlagValuesGeneric = methodInfo.GetGenericMethodDefinition();
        }

        /// <summary>
        /// Returns the type's members in display order: Id first, then Version, then the rest by
        /// name, with each Start member placed right before its matching End member. A null
        /// instance yields an empty array, so callers render nothing.
        /// </summary>
        private static ReflectionMemberInfo[] GetSortedMembers(object instance)
        {
            if (instance == null)
                return Array.Empty<ReflectionMemberInfo>();

            //We know if we've sorted it per type
            Type type = instance.GetType();
            ReflectionMemberInfo[] members;

            // A cache hit returns the same array instance to every caller, so that array must not
            // be modified. If two threads miss at once, both sort and the later write wins.
            if (_dictionarySortedMembers.TryGetValue(type, out members))
                    return members;

            //We'll see if this will be 'good enough'... right now, we see no reason to make it any more fancy, but
            //if we do, we could add another attribute, or use reflection with a custom attribute to a method in the
            //monitored object
            members = ReflectionUtility.GetMembers(type);

            // Example: members EndTime, Version, StartTime and Id sort to Id, Version, StartTime,
            // EndTime. A plain name comparison would put EndTime before StartTime.
            Array.Sort(members, (item1, item2) =>
            {
                string item1Name = item1.Name, item2Name = item2.Name;

                if (item1Name == "Id")
                    return -1;
                else if (item2Name == "Id")
                    return 1;
                else if (item1Name == "Version")
                    return -1;
                else if (item2Name == "Version")
                    return 1;

                //Order a Start member before its matching End member
                const string startKey = "Start", endKey = "End";
                // Two names form a Start/End pair only when replacing Start with End in the first
                // gives exactly the second. StartDate and EndDate pair up; StartDate and EndTime
                // fall through to the name comparison.
                if (item1Name.Contains(startKey) && item2Name.Contains(endKey) &&
                    item1Name.Replace(startKey, endKey) == item2Name)
                    return -1;
                else if (item2Name.Contains(startKey) && item1Name.Contains(endKey) &&
                    item2Name.Replace(startKey, endKey) == item1Name)
                    return 1;

                // String CompareTo is culture-sensitive, so ordinary names are ordered by the
                // current culture's rules.
                return item1Name.CompareTo(item2Name);
            });

            // Stored after sorting, so later calls skip both the reflection and the sort.
            _dictionarySortedMembers[type] = members;

            return members;
        }

        /// <summary>
        /// Calls GetType on the instance, so a null instance throws.
        /// </summary>
        internal static JsonSerializationType CanHandleJsonFormat(object instance) => CanHandleJsonFormat(instance.GetType());
        /// <summary>
        /// The attribute lookup runs once per type. A type with JsonObjectAttribute is reported as
        /// NewtonSoft even if it also has CPDataContractAttribute, and a type with neither
        /// attribute gets None.
        /// </summary>
        internal static JsonSerializationType CanHandleJsonFormat(Type type) => _cpDataContractDictionary.GetOrAdd(type, t =>
        {
            if (Attribute.GetCustomAttribute(t, typeof(JsonObjectAttribute)) != null)
                return JsonSerializationType.NewtonSoft;

            return Attribute.GetCustomAttribute(t, typeof(CPDataContractAttribute)) != null
                    ? JsonSerializationType.CpContract : JsonSerializationType.None;
        });

        /// <summary>
        /// Non-pivoted rendering. For JSON, the whole object is serialized by the library its
        /// attributes select. Otherwise each monitored member becomes one key/value table record in
        /// HTML or one Name,value line in CSV.
        /// </summary>
        public static string GetMonitorContent(object instance, MonitorFormat format)
        {
            if (format == MonitorFormat.Json)
            {
                // The JSON path ignores member attributes entirely. A type with no recognized
                // attribute returns an empty string rather than failing.
                JsonSerializationType jsonSerializationType = CanHandleJsonFormat(instance);

                if ((jsonSerializationType & JsonSerializationType.NewtonSoft) > 0)
                    return JsonConvert.SerializeObject(instance);

                if ((jsonSerializationType & JsonSerializationType.CpContract) > 0)
                    return SerializationLinker.SerializeJson(instance, null, new SerializationContext { WriteDictionariesAsList = true }).ToString();

                return string.Empty;
            }

            // One of these is created for HTML, the other for CSV. For any other format both stay
            // null, the loop writes nothing and the method returns an empty string.
            HtmlWriter htmlWriter = format == MonitorFormat.Html ? new HtmlWriter() : null;
            StringBuilder stringBuilder = format == MonitorFormat.Csv ? new StringBuilder() : null;
            ReflectionMemberInfo[] members = GetSortedMembers(instance);

            for (int i = 0; i < members.Length; i++)
            {
                ReflectionMemberInfo memberInfo = members[i];
                AutoMemberAttribute attribute;

                // Members without AutoMemberAttribute, or with DoMonitor off, are skipped before
                // any value is read.
                if (!memberInfo.HasCustomAttribute(out attribute) || !attribute.DoMonitor)
                    continue;

                // Passing false applies CanDisplay's non-pivoted rules, which for example allow
                // nested monitor objects only in HTML.
                if (!CanDisplay(format, memberInfo, false))
                    continue;

                if (htmlWriter != null)
                    AppendMonitorContentForMemberHtml(attribute, instance, memberInfo, htmlWriter, false);
                else if (format == MonitorFormat.Csv)
                    AppendMonitorContentForMemberCsv(attribute, instance, memberInfo, stringBuilder, false);
            }

            // At most one of the two is non-null, so null-coalescing picks whichever output is
            // active.
            return htmlWriter?.ToString() ?? stringBuilder?.ToString() ?? string.Empty;
        }



        /// <summary>
        /// Writes the header row of a pivoted table, one column per member name. In HTML, createRow
        /// also opens the table, and the rows from GetMonitorContentPivoted then follow inside it.
        /// createRow and endRow let a caller add its own cells around the generated ones.
        /// </summary>
        public static string GetMonitorHeaderPivoted(object instance, MonitorFormat format, bool createRow = true, bool endRow = true)
        {
            if (format == MonitorFormat.Json)
                return string.Empty;

            HtmlWriter htmlWriter = format == MonitorFormat.Html ? new HtmlWriter() : null;
            StringBuilder stringBuilder = format == MonitorFormat.Csv ? new StringBuilder() : null;
            ReflectionMemberInfo[] members = GetSortedMembers(instance);

            if (createRow)
                htmlWriter?.Table().Tr();

            bool firstTimeThrough = true;
            for (int i = 0; i < members.Length; i++)
            {
                ReflectionMemberInfo memberInfo = members[i];
                AutoMemberAttribute attribute;

                // This filter must match the one in GetMonitorContentPivoted exactly, or header
                // names and data cells fall out of line.
                if (!memberInfo.HasCustomAttribute(out attribute) || attribute.DoMonitorPivotedNever)
                    continue;

                // DoMonitorPivotedAlways bypasses CanDisplay, so such a member gets a column even
                // when it is, for example, a list in CSV.
                if (!attribute.DoMonitorPivotedAlways && !CanDisplay(format, memberInfo, true))
                    continue;

                htmlWriter?.Th(memberInfo.Name);
                if (stringBuilder != null)
                {
                    // A comma goes before every name except the first, giving e.g.
                    // Id,Version,Name.
                    if (!firstTimeThrough)
                        stringBuilder.Append(',');
                    else
                        firstTimeThrough = false;
                    stringBuilder.Append(memberInfo.Name);
                }
            }

            if (endRow)
            {
                htmlWriter?.TrEnd();
                stringBuilder?.AppendLine();
            }

            return htmlWriter?.ToString() ?? stringBuilder?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Writes one data row of a pivoted table for this instance, with member cells in the same
        /// order and under the same filter as GetMonitorHeaderPivoted.
        /// </summary>
        public static string GetMonitorContentPivoted(object instance, MonitorFormat format, bool createRow = true, bool endRow = true)
        {
            if (format == MonitorFormat.Json)
                return string.Empty;

            HtmlWriter htmlWriter = format == MonitorFormat.Html ? new HtmlWriter() : null;
            StringBuilder stringBuilder = format == MonitorFormat.Csv ? new StringBuilder() : null;
            ReflectionMemberInfo[] members = GetSortedMembers(instance);

            // Only a row is opened here, whereas the header call also opens the table, so many
            // content rows can follow one header.
            if (createRow && format == MonitorFormat.Html)
                htmlWriter?.Tr();

            bool firstTimeThrough = true;
            for (int i = 0; i < members.Length; i++)
            {
                ReflectionMemberInfo memberInfo = members[i];
                AutoMemberAttribute attribute;

                if (!memberInfo.HasCustomAttribute(out attribute) || attribute.DoMonitorPivotedNever)
                    continue;

                if (!attribute.DoMonitorPivotedAlways && !CanDisplay(format, memberInfo, true))
                    continue;

                if (htmlWriter != null)
                    AppendMonitorContentForMemberHtml(attribute, instance, memberInfo, htmlWriter, true);
                else if (format == MonitorFormat.Csv)
                {
                    // The separator is written before the member is appended. A member that writes
                    // nothing, such as a null value, therefore still leaves an empty cell and
                    // later columns stay aligned.
                    if (!firstTimeThrough)
                        stringBuilder.Append(',');
                    else
                        firstTimeThrough = false;
                    AppendMonitorContentForMemberCsv(attribute, instance, memberInfo, stringBuilder, true);
                }
            }

            if (endRow)
            {
                htmlWriter?.TrEnd();
                stringBuilder?.AppendLine();
            }

            return htmlWriter?.ToString() ?? stringBuilder?.ToString() ?? string.Empty;
        }



        /// <summary>
        /// Appends one member in CSV. Non-pivoted mode writes a whole Name,value line ending in a
        /// newline. Pivoted mode writes only the bare cell text, with no separator or newline,
        /// because the caller places the commas.
        /// </summary>
        private static void AppendMonitorContentForMemberCsv(AutoMemberAttribute attribute, object instance,
            ReflectionMemberInfo member, StringBuilder builder, bool isPivoted)
        {
            object item = member.GetValue(instance);
            Type overrideType = member.MemberType;

            // When an override is set, the attribute supplies the value to show. Unlike the HTML
            // path, overrideType stays the declared member type here.
            if (!string.IsNullOrEmpty(attribute.MonitorDisplayOverride))
                item = attribute.GetMonitorOverrideValue(instance, overrideType, item, MonitorFormat.Csv, isPivoted);

            if (item == null)
            {
                // A non-pivoted null writes the name with an empty value, e.g. Owner,. A pivoted
                // null writes nothing, so the cell stays empty.
                if (!isPivoted)
                    builder.Append(member.Name).AppendLine(",");
                return;
            }

            // In CSV a nested monitor object is shown only by its C# type name and is not
            // expanded.
            if (item is IMonitorHeaderContentFooter)
            {
                if (isPivoted)
                    builder.Append(ObjectUtility.GetCSharpTypeName(overrideType, true));
                else
                    builder.Append(member.Name).Append(',').AppendLine(ObjectUtility.GetCSharpTypeName(overrideType, true));
                return;
            }

            if (item is Array itemArray)
            {
                if (isPivoted)
                {
                    // In pivoted CSV only byte arrays produce text: 0x followed by StringUtility's
                    // hex string. Other arrays leave the cell empty.
                    if (item is byte[] bytes)
                        builder.Append("0x").Append(StringUtility.ConvertByteArrayToHexString(bytes));
                    return;
                }

                // Empty arrays, lists and collections write no line at all in non-pivoted CSV;
                // control simply falls out of the if chain.
                if (itemArray.Length > 0)
                {
                    builder.Append(member.Name).Append(',');

                    if (item is byte[] bytes2)
                        builder.Append("0x").AppendLine(StringUtility.ConvertByteArrayToHexString(item as byte[]));
                    else
                        AppendMonitorContentEnumerableCsv(itemArray, builder);
                    return;
                }
            }
            else if (item is IList itemList)
            {
                if (!isPivoted && itemList.Count > 0)
                {
                    builder.Append(member.Name).Append(',');
                    AppendMonitorContentEnumerableCsv(itemList, builder);
                    return;
                }
            }
            else if (overrideType.IsClass && overrideType.GenericTypeArguments.Length == 1
                && typeof(ICollection<object>).IsAssignableFrom(overrideType.GetGenericTypeDefinition().MakeGenericType(typeof(object))))
            {
                if (!isPivoted)
                {
                    int count = Convert.ToInt32(overrideType.GetProperty(nameof(ICollection<object>.Count)).GetValue(item));
                    if (count > 0)
                    {
                        builder.Append(member.Name).Append(',');
                        AppendMonitorContentEnumerableCsv(item as IEnumerable, builder);
                        return;
                    }
                }
            }
            else if (item is IDictionary itemDictionary)
            {
                if (!isPivoted && itemDictionary.Count > 0)
                {
                    builder.Append(member.Name).Append(',');
                    bool isFirst = false;
                    // The key type comes from the declared type's first generic argument. A
                    // non-generic dictionary gives null, which leaves its entries unsorted.
                    Type keyType = overrideType.GenericTypeArguments.Length > 0 ? overrideType.GenericTypeArguments[0] : null;

                    foreach (KeyValuePair<object, object> kvp in GetGenericDictionaryEnumerator(itemDictionary, keyType))
                    {
                        // Each entry becomes one quoted field holding {key,value}, with inner
                        // quotes doubled, so the comma inside does not split it into two CSV
                        // columns.
                        builder.Append("\"{").Append(GetMonitorValueAsString(kvp.Key, MonitorFormat.Csv)
                            .Replace("\"", "\"\"")).Append(",").Append(GetMonitorValueAsString(kvp.Value, MonitorFormat.Csv)
                            .Replace("\"", "\"\"")).Append("}\"");
                        if (!isFirst)
                            builder.Append(",");
                        else
                            isFirst = false;
                    }

                    builder.AppendLine();
                    return;
                }
            }
            else
            {
                // Scalar values go through GetMonitorValueAsString with the attribute, so its
                // timestamp format and the CSV quoting rules apply.
                if (isPivoted)
                {
                    builder.Append(GetMonitorValueAsString(item, MonitorFormat.Csv, attribute));
                    return;
                }

                builder.Append(member.Name).Append(',').AppendLine(GetMonitorValueAsString(item, MonitorFormat.Csv, attribute));
            }
        }

        /// <summary>
        /// Only the built-in numeric primitives count. Char, bool and enums are excluded, and a
        /// null value is never numeric.
        /// </summary>
        private static bool IsNumericValue(object value) =>
             value != null && (value is int
                || value is long
                || value is short
                || value is byte
                || value is double
                || value is float
                || value is decimal
                || value is uint
                || value is ulong
                || value is ushort
                || value is sbyte);

        /// <summary>
        /// Appends one member to the HTML writer. Pivoted mode writes exactly one td per call, so
        /// every row lines up with the header. Non-pivoted mode writes a key/value record, or
        /// nothing for a null value or an empty collection.
        /// </summary>
        private static void AppendMonitorContentForMemberHtml(AutoMemberAttribute attribute, object instance,
            ReflectionMemberInfo member, HtmlWriter writer, bool isPivoted)
        {
            object item = member.GetValue(instance);
            Type overrideType = member.MemberType;
            // Numeric alignment is judged on the raw member value, before any display override
            // replaces it, and only for value-type members in pivoted cells.
            bool isNumericValue = isPivoted && overrideType.IsValueType && IsNumericValue(item);

            if (!string.IsNullOrEmpty(attribute.MonitorDisplayOverride))
            {
                item = attribute.GetMonitorOverrideValue(instance, overrideType, item, MonitorFormat.Html, isPivoted);
                // After an override, the checks below use the override value's runtime type. An
                // override that returns a string is therefore rendered as a plain value.
                if (item != null)
                    overrideType = item.GetType();
            }

            if (item == null)
            {
                // A pivoted null still writes an empty cell so the columns stay aligned; a
                // non-pivoted null writes no record.
                if (isPivoted)
                    writer.Td(null);
                return;
            }

            if (item is IMonitorHeaderContentFooter monitorHeaderContent)
            {
                // A row cell has room only for the type name, while non-pivoted mode shows the
                // object's full nested header, content and footer.
                if (isPivoted)
                    writer.Td(ObjectUtility.GetCSharpTypeName(overrideType, true));
                else
                    writer.TableKeyValueRecord(member.Name, MonitorQuerySingleton.GetMonitorHeaderContentFooter<IMonitorHeaderContentFooter>(MonitorFormat.Html, monitorHeaderContent));
                return;
            }

            if (item is Array itemArray)
            {
                if (isPivoted)
                {
                    if (item is byte[] bytes)
                        writer.Td("0x" + StringUtility.ConvertByteArrayToHexString(bytes));
                    else
                        writer.Td("Count: " + itemArray.Length.ToString());
                    return;
                }

                if (itemArray.Length > 0)
                {
                    // The label carries the count, e.g. Items (3).
                    string memberName = $"{member.Name} ({itemArray.Length})";
                    if (item is byte[] bytes2)
                        writer.TableKeyValueRecord(memberName, "0x" + StringUtility.ConvertByteArrayToHexString(item as byte[]));
                    else
                    {
                        Type elementType = overrideType.GetElementType();
                        // Elements that can render pivoted form a nested table with one row each;
                        // other elements are listed one value per line.
                        if (typeof(IMonitorHeaderContentFooterPivoted).IsAssignableFrom(elementType))
                            writer.TableKeyValueRecord(memberName, GetMonitorContentPivotedHtml(itemArray, attribute.MaxArrayItems));
                        else writer.TableKeyValueRecord(memberName, GetMonitorContentEnumerableHtml(itemArray, attribute.MaxArrayItems));
                    }
                    return;
                }
            }
            else if (item is IList itemList)
            {
                if (isPivoted)
                {
                    writer.Td("Count: " + itemList.Count.ToString());
                    return;
                }


                if (itemList.Count > 0)
                {
                    string memberName = $"{member.Name} ({itemList.Count})";
                    // The element type comes from the declared generic argument. A non-generic
                    // IList falls back to object and is listed value by value.
                    Type elementType = overrideType.GenericTypeArguments.Length > 0 ? overrideType.GenericTypeArguments[0] : typeof(object);

                    if (typeof(IMonitorHeaderContentFooterPivoted).IsAssignableFrom(elementType))
                        writer.TableKeyValueRecord(memberName, GetMonitorContentPivotedHtml(itemList, attribute.MaxArrayItems));
                    else writer.TableKeyValueRecord(memberName, GetMonitorContentEnumerableHtml(itemList, attribute.MaxArrayItems));
                    return;
                }
            }
            else if (overrideType.IsClass && overrideType.GenericTypeArguments.Length == 1
                && typeof(ICollection<object>).IsAssignableFrom(overrideType.GetGenericTypeDefinition().MakeGenericType(typeof(object))))
            {
                // Count is read by reflection before the pivoted check because both modes need it.
                int count = Convert.ToInt32(overrideType.GetProperty(nameof(ICollection<object>.Count)).GetValue(item));

                if (isPivoted)
                {
                    writer.Td("Count: " + count.ToString());
                    return;
                }

                if (count > 0)
                {
                    string memberName = $"{member.Name} ({count})";
                    Type elementType = overrideType.GenericTypeArguments.Length > 0 ? overrideType.GenericTypeArguments[0] : typeof(object);

                    if (typeof(IMonitorHeaderContentFooterPivoted).IsAssignableFrom(elementType))
                        writer.TableKeyValueRecord(memberName, GetMonitorContentPivotedHtml(item as IEnumerable, attribute.MaxArrayItems));
                    else
                        writer.TableKeyValueRecord(memberName, GetMonitorContentEnumerableHtml(item as IEnumerable, attribute.MaxArrayItems));
                    return;
                }
            }
            else if (item is IDictionary itemDictionary)
            {
                if (isPivoted)
                    writer.Td("Count: " + itemDictionary.Count.ToString());
                else
                {
                    if (itemDictionary.Count > 0)
                    {
                        string memberName = $"{member.Name} ({itemDictionary.Count})";
                        Type[] genericArguments = overrideType.GenericTypeArguments;
                        Type keyType = genericArguments.Length > 0 ? genericArguments[0] : null;
                        // Only the value type chooses between a nested pivoted table of values and
                        // a key/value table; the key type is used only for sorting.
                        Type valueType = genericArguments.Length > 1 ? genericArguments[1] : typeof(object);

                        if (typeof(IMonitorHeaderContentFooterPivoted).IsAssignableFrom(valueType))
                            writer.TableKeyValueRecord(memberName, GetMonitorContentPivotedHtml(GetGenericDictionaryValuesEnumerator(itemDictionary, keyType), attribute.MaxArrayItems));
                        else
                        {
                            // Builds the nesting by hand: a row, a name cell, a value cell, and an
                            // inner table with its header. The records below go into that inner
                            // table, and the closing calls after them must run in reverse order.
                            writer.Tr().Td(memberName).Td().Table().TableKeyValueHeader();

                            foreach (KeyValuePair<object, object> kvp in GetGenericDictionaryEnumerator(itemDictionary, keyType))
                                writer.TableKeyValueRecord(GetMonitorValueAsString(kvp.Key, MonitorFormat.Html, null, true),
                                    GetMonitorValueAsString(kvp.Value, MonitorFormat.Html, null, true));

                            writer.TableEnd().TdEnd().TrEnd();
                        }

                        return;
                    }
                }
            }
            else
            {
                if (isPivoted)
                {
                    // Numeric cells are right-aligned. isPivoted is passed on as the centering
                    // flag, so booleans are centered in rows.
                    if (isNumericValue)
                        writer.Td(GetMonitorValueAsString(item, MonitorFormat.Html, attribute, isPivoted), "right");
                    else
                        writer.Td(GetMonitorValueAsString(item, MonitorFormat.Html, attribute, isPivoted));
                }
                else
                    writer.TableKeyValueRecord(member.Name, GetMonitorValueAsString(item, MonitorFormat.Html, attribute, isPivoted));
            }
        }

        /// <summary>
        /// Renders items implementing IMonitorHeaderContentFooterPivoted as one table: the first
        /// item writes the header, each item visited writes its own row, and the last item visited
        /// writes the footer. An empty sequence gives an empty string. The loop stops once the
        /// count of items already visited exceeds maxArrayItems.
        /// </summary>
        private static string GetMonitorContentPivotedHtml(IEnumerable enumerable, int maxArrayItems)
        {
            StringBuilder sb = new StringBuilder();
            bool firstItem = true;
            IMonitorHeaderContentFooterPivoted monitorContent = null;
            int iCount = 0;

            foreach (object item in enumerable)
            {
                if (maxArrayItems < iCount++)
                    break;
                monitorContent = item as IMonitorHeaderContentFooterPivoted;
                if (firstItem)
                {
                    sb.Append(monitorContent.GetMonitorHeaderPivoted(MonitorFormat.Html));
                    firstItem = false;
                }

                sb.Append(monitorContent.GetMonitorContentPivoted(MonitorFormat.Html));
            }

            // monitorContent holds the last item visited, so the footer comes from it. It stays
            // null for an empty sequence, so no footer is written then.
            if (monitorContent != null)
                sb.Append(monitorContent.GetMonitorFooter(MonitorFormat.Html));
            return sb.ToString();
        }


        /// <summary>
        /// Formats one value for display: null gives an empty string, DateTime uses a timestamp
        /// format, bool becomes Y or N, doubles and floats get three decimals, and flags enums list
        /// their set flags. In CSV, strings and other object-coded values are quoted; in HTML
        /// nothing is quoted.
        /// </summary>
        private static string GetMonitorValueAsString(object item, MonitorFormat format, AutoMemberAttribute attribute = null, bool isBooleanCentered = false)
        {
            if (item == null)
                return string.Empty;

            // Without an attribute, as for collection items and dictionary entries, the
            // MMDDYYYYHHMISS format is used.
            if (item is DateTime dateTime)
                return DateTimeUtility.GetString(dateTime, attribute?.TimestampFormat ?? DateTimeUtility.Format.MMDDYYYYHHMISS);

            string stringValue;

            Type type = item.GetType();
            // Three states: true quotes the text, false returns it unquoted (always the case for
            // HTML), and null, which only CSV uses, decides later from the type code.
            bool? forceString;

            if (type == typeof(bool) || type == typeof(bool?))
            {
                string booleanValue = Convert.ToBoolean(item) ? "Y" : "N";
                // Centering happens only when the format is HTML and the caller asks for it, as
                // the dictionary and pivoted paths do.
                return format == MonitorFormat.Html & isBooleanCentered ? HtmlUtility.Center(booleanValue) : booleanValue;
            }
            else if (format == MonitorFormat.Csv)
                forceString = null;
            else forceString = false;

            if (type.IsEnum)
            {
                FlagsAttribute flags = type.GetCustomAttribute<FlagsAttribute>();
                if (flags != null)
                {
                    // Closes the cached generic GetBitFlagsString over this enum type and invokes
                    // it with the value, false and true. A null result becomes an empty string.
                    MethodInfo methodInfoGeneric = GetBitFlagValuesGeneric.MakeGenericMethod(type);
                    stringValue = methodInfoGeneric.Invoke(null, new object[] { item, false, true })?.ToString() ?? string.Empty;
                    // Flags text is always quoted in CSV.
                    if (format == MonitorFormat.Csv)
                        forceString = true;
                }
                else stringValue = item.ToString();
            }
            else if (item is double @double)
                stringValue = string.Format("{0:f3}", @double);
            else if (item is float @float)
                stringValue = string.Format("{0:f3}", @float);
            else
                stringValue = item.ToString();

            // For CSV, only the String and Object type codes are quoted. Numbers and plain enums,
            // whose type code is that of their underlying integer, stay bare.
            if (forceString == false)
                return stringValue;
            else if (forceString == null)
                forceString = Type.GetTypeCode(type) is TypeCode code && (code == TypeCode.String || code == TypeCode.Object);

            // Quotes inside the value are doubled inside the surrounding quotes, the usual CSV
            // escaping.
            if (forceString == true)
                return $"\"{stringValue.Replace("\"", "\"\"")}\"";

            return stringValue;
        }

        /// <summary>
        /// Lists a sequence's values in one HTML cell, separated by &lt;br/&gt;, each formatted by
        /// GetMonitorValueAsString with no attribute. The same maxArrayItems check as
        /// GetMonitorContentPivotedHtml ends the loop.
        /// </summary>
        private static string GetMonitorContentEnumerableHtml(IEnumerable enumerable, int maxArrayItems)
        {
            StringBuilder builder = new StringBuilder();
            bool isFirst = true;
            int iCount = 0;
            foreach (object item in enumerable)
            {
                if (!isFirst)
                    builder.Append("<br/>");
                else
                    isFirst = false;

                if (maxArrayItems < iCount++)
                    break;

                builder.Append(GetMonitorValueAsString(item, MonitorFormat.Html));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Writes every item comma-separated, with no item limit, then ends the line, completing
        /// the Name,value line the caller started.
        /// </summary>
        private static void AppendMonitorContentEnumerableCsv(IEnumerable enumerable, StringBuilder builder)
        {
            bool isFirst = true;
            foreach (object item in enumerable)
            {
                if (!isFirst)
                    builder.Append(',');
                else
                    isFirst = false;
                builder.Append(GetMonitorValueAsString(item, MonitorFormat.Csv));
            }

            builder.AppendLine();
        }

        /// <summary>
        /// Decides from the declared member type whether a member may appear. Nested monitor
        /// objects appear only in non-pivoted HTML and byte arrays in every mode. Arrays, lists,
        /// dictionaries and one-argument generic collections never appear in pivoted CSV, where
        /// they would not fit one cell. Everything else is allowed.
        /// </summary>
        private static bool CanDisplay(MonitorFormat format, ReflectionMemberInfo member, bool isPivoted)
        {
            Type type = member.MemberType;
            if (typeof(IMonitorHeaderContentFooter).IsAssignableFrom(type))
                return format == MonitorFormat.Html && !isPivoted;
            else if (type == typeof(byte[]))
                return true;
            else if (isPivoted && format == MonitorFormat.Csv)
            {
                if (type.IsArray || typeof(IList).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type)
                    || (type.IsClass && type.GenericTypeArguments.Length == 1 &&
                        typeof(ICollection<object>).IsAssignableFrom(type.GetGenericTypeDefinition().MakeGenericType(typeof(object)))))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns entries sorted by key when there are at most MaxDictionarySizeForSorting entries
        /// and the key type implements IComparable. Otherwise entries come lazily in the
        /// dictionary's own order. Example: a Dictionary&lt;string,int&gt; with keys b and a lists
        /// a then b, while a Hashtable has no generic arguments, gets a null key type and keeps its
        /// order.
        /// </summary>
        private static IEnumerable<KeyValuePair<object, object>> GetGenericDictionaryEnumerator(IDictionary dictionary, Type keyType)
        {
            int size = dictionary.Count;
            if (size > MaxDictionarySizeForSorting || keyType == null || !typeof(IComparable).IsAssignableFrom(keyType))
                return GetGenericDictionaryEnumerator(dictionary);

            IDictionaryEnumerator enumerator = dictionary.GetEnumerator();
            int count = 0;
            // The array is sized from the Count taken before enumeration, so the dictionary must
            // not change while it is being copied.
            KeyValuePair<object, object>[] pairs = new KeyValuePair<object, object>[size];

            while (enumerator.MoveNext())
                pairs[count++] = new KeyValuePair<object, object>(enumerator.Key, enumerator.Value);

            try
            {
                // If any comparison throws, for example on keys of mixed types, the exception is
                // dropped and the array is returned in whatever order the sort left it.
                Array.Sort(pairs, (item1, item2) => ((IComparable)item1.Key).CompareTo(item2.Key));
            }
            catch { }

            return pairs;
        }

        /// <summary>
        /// Lazily yields only the values, in the same order as the sorted or unsorted entries, for
        /// the pivoted dictionary rendering.
        /// </summary>
        private static IEnumerable<object> GetGenericDictionaryValuesEnumerator(IDictionary dictionary, Type keyType)
        {
            foreach (KeyValuePair<object, object> kvp in GetGenericDictionaryEnumerator(dictionary, keyType))
                yield return kvp.Value;
        }

        /// <summary>
        /// Lazy, unsorted fallback that wraps each entry in a KeyValuePair&lt;object, object&gt;,
        /// so both paths return the same element type.
        /// </summary>
        private static IEnumerable<KeyValuePair<object, object>> GetGenericDictionaryEnumerator(IDictionary dictionary)
        {
            IDictionaryEnumerator enumerator = dictionary.GetEnumerator();

            while (enumerator.MoveNext())
                yield return new KeyValuePair<object, object>(enumerator.Key, enumerator.Value);
        }
    }
}
