/*
 * Maps the public properties marked with DbBulkMemberAttribute to a fixed binary record layout and
 * to the field list of a DbBulk, and supplies the JSON settings used for container members.
 * DataRead, DataWrite and PrepareControlFile each look up a delegate per type in a
 * ConcurrentDictionary. On first use, the matching Initialize method calls a generic Setup method
 * by reflection, which builds an expression tree and compiles it. All three Setup methods walk the
 * same sorted list from GetPropertiesWithDbBulkMemberAttribute, so the order fields are written,
 * the order they are read back and the order of the DbBulk fields agree. Container members travel
 * as JSON text through SerializeJson and DeserializeJson.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Holds only static caches and the compiled delegates in them; an entry, once created for a
    /// type, is kept for the life of the process.
    /// </summary>
    public static class DbBulkSerializer
    {
        #region implementation

        /// <summary>
        /// Compiled readers keyed by the exact runtime type passed to DataRead; each is built once
        /// by InitializeDataRead and reused by every later call for that type.
        /// </summary>
        static ConcurrentDictionary<Type, Action<object, BinaryReader>> _dictionaryActionsDataRead
            = new ConcurrentDictionary<Type, Action<object, BinaryReader>>();

        /// <summary>
        /// Compiled writers keyed by the runtime type passed to DataWrite, built once by
        /// InitializeDataWrite.
        /// </summary>
        static ConcurrentDictionary<Type, Action<object, BinaryWriter>> _dictionaryActionsDataWrite
            = new ConcurrentDictionary<Type, Action<object, BinaryWriter>>();

        /// <summary>
        /// Keyed by the Type argument given to PrepareControlFile rather than by an instance's
        /// runtime type.
        /// </summary>
        static ConcurrentDictionary<Type, Action<DbBulk>> _dictionaryActionsPrepareControlFile
            = new ConcurrentDictionary<Type, Action<DbBulk>>();

        /// <summary>
        /// Shared by SerializeJson and DeserializeJson, so a change here alters both the JSON
        /// written for container members and how it is read back. DefaultValueHandling.Ignore omits
        /// members holding their default (0, false, null), the resolver omits empty strings and
        /// empty collections, and dates are formatted with millisecond precision and no offset. One
        /// resolver instance lets Json.NET reuse its contract cache across calls.
        /// </summary>
        public static readonly JsonSerializerSettings ClickHouseJsonSerializerSettings =
            new JsonSerializerSettings()
        {
            ContractResolver = new SkipEmptyCollectionsResolver(),
            DefaultValueHandling = DefaultValueHandling.Ignore,
            DateFormatString = "yyyy-MM-dd HH:mm:ss.fff",
            Converters = new List<JsonConverter> { new TupleToArrayConverter<byte, string>() }
        };

        /// <summary>
        /// Contract resolver that keeps DbBulkMemberAttribute members in the JSON even when
        /// otherwise ignored, and drops empty strings and empty collections from it.
        /// </summary>
        public class SkipEmptyCollectionsResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member,
                MemberSerialization serialization)
            {
                // The base contract is built first, so the steps below only change Ignored and
                // ShouldSerialize and keep everything else Json.NET derived for the member.
                var prop = base.CreateProperty(member, serialization);

                // Fix ignored property
                if (member.GetCustomAttribute<DbBulkMemberAttribute>() != null)
                {
                    // Undoes the ignore decision the base resolver made, for example from
                    // [JsonIgnore], so a member marked for bulk transfer is not dropped for that
                    // reason.
                    prop.Ignored = false;
                }

                // Matches the declared type string only; a member declared as object that holds a
                // string is not filtered here.
                if (prop.PropertyType == typeof(string))
                {
                    // Replaces any ShouldSerialize predicate the base resolver set. A null value
                    // fails the type pattern, so both null and an empty string are omitted, while
                    // "a" is written.
                    prop.ShouldSerialize = instance =>
                    {
                        var value = prop.ValueProvider.GetValue(instance);
                        return value is string s && s.Length > 0;
                    };
                }
                else if (typeof(ICollection).IsAssignableFrom(prop.PropertyType))
                {
                    // Arrays, lists and other ICollection types are written only with at least one
                    // element; null and Count 0 are both omitted, so after a round trip such
                    // members keep whatever value the type's constructor gives them.
                    prop.ShouldSerialize = instance =>
                    {
                        var value = prop.ValueProvider.GetValue(instance);
                        return value is ICollection c && c.Count > 0;
                    };
                }

                return prop;
            }
        }

        /// <summary>
        /// Writes a two-item value tuple as a two-element JSON array, e.g. (3, "ab") becomes
        /// [3,"ab"]; the shared settings register it for (byte, string).
        /// </summary>
        public class TupleToArrayConverter<T1, T2> : JsonConverter<(T1, T2)>
        {
            public override void WriteJson(JsonWriter writer, (T1, T2) value, JsonSerializer serializer)
            {
                writer.WriteStartArray();
                // Each item goes through the serializer, so its settings and converters apply to
                // the item as well.
                serializer.Serialize(writer, value.Item1);
                serializer.Serialize(writer, value.Item2);
                writer.WriteEndArray();
            }

            public override (T1, T2) ReadJson(JsonReader reader, Type objectType, (T1, T2) existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                // JArray.Load throws when the current token is not an array.
                var jArray = JArray.Load(reader);
                // Only the first two elements are used: an array with fewer than two throws when
                // indexed, and extra elements are ignored.
                var item1 = jArray[0].ToObject<T1>(serializer);
                var item2 = jArray[1].ToObject<T2>(serializer);
                return (item1, item2);
            }
        }

        /// <summary>
        /// Fills an existing object from the reader; the caller creates the instance. The cache key
        /// is obj.GetType(), so a null obj throws before anything is read, and a derived instance
        /// gets its own delegate that also covers its inherited marked public properties.
        /// </summary>
        public static void DataRead(object obj, BinaryReader reader)
        {
            // GetOrAdd may run the factory more than once when threads race on a new type; one
            // delegate is stored and the others are dropped, costing only an extra compilation.
            var a = _dictionaryActionsDataRead.GetOrAdd(
                obj.GetType(), t => InitializeDataRead(t));
            // One call consumes every mapped field and then the end-of-record mark.
            a(obj, reader);
        }

        /// <summary>
        /// Counterpart of DataRead: writes the marked properties in the same sorted order followed
        /// by an end-of-record mark, so DataRead on the same type reads the record back field for
        /// field.
        /// </summary>
        public static void DataWrite(object obj, BinaryWriter writer)
        {
            var a = _dictionaryActionsDataWrite.GetOrAdd(
                obj.GetType(), t => InitializeDataWrite(t));
            a(obj, writer);
        }

        /// <summary>
        /// Collects the public instance properties carrying DbBulkMemberAttribute and sorts them;
        /// this list fixes the field order for reading, writing and the DbBulk fields alike. A type
        /// with no marked property yields an empty list, so its records hold only the end mark and
        /// it adds no fields.
        /// </summary>
        public static List<(PropertyInfo, DbBulkMemberAttribute)> GetPropertiesWithDbBulkMemberAttribute(Type t)
        {
            var members = ((PropertyInfo[])t
                .GetProperties(BindingFlags.Public | BindingFlags.Instance
                    | BindingFlags.GetField | BindingFlags.SetField))
                .ToList();

            // Capacity is the full property count, an upper bound on the marked ones.
            var r = new List<(PropertyInfo, DbBulkMemberAttribute)>(members.Count);
            foreach (var m in members)
            {
                var a = m.GetCustomAttribute<DbBulkMemberAttribute>();
                if (a != null)
                {
                    r.Add((m, a));
                }
            }
            // Sorting makes the order independent of the order reflection returns properties in.
            // Example: Order 1 named "b", Order 1 named "A" and Order 0 named "z" sort as z, A, b.
            r.Sort(ComparePropertyMembers);

            return r;
        }

        /// <summary>
        /// Adds one DataField per mapped property of type to dbBulk through a delegate cached per
        /// type, then applies the database-kind setting, and finally runs the caller's hook, which
        /// comes last and can therefore override anything set before it.
        /// </summary>
        public static void PrepareControlFile(Type type, DbBulk dbBulk, DatabaseKind dbKind = DatabaseKind.MSSQL,
            Action<DbBulk> actionAdditionalSetup = null)
        {
            var a = _dictionaryActionsPrepareControlFile.GetOrAdd(
                type, t => InitializePrepareControlFile(t));
            a(dbBulk);

            // Only MSSQL, which is also the default when dbKind is omitted, sets SkipSelectCheck;
            // for other kinds the flag keeps whatever value dbBulk already had.
            if (dbKind == DatabaseKind.MSSQL)
            {
                dbBulk.SkipSelectCheck = true;
            }

            if (actionAdditionalSetup != null)
            {
                actionAdditionalSetup(dbBulk);
            }
        }

        /// <summary>
        /// Orders by the attribute's Order first, then by the effective name ignoring case. When
        /// both compare equal, e.g. "Id" and "ID" with the same Order, it returns 0 and List.Sort,
        /// which is not stable, leaves their relative order unspecified.
        /// </summary>
        static int ComparePropertyMembers((PropertyInfo, DbBulkMemberAttribute) a, (PropertyInfo, DbBulkMemberAttribute) b)
        {
            var order = (a.Item2.Order).CompareTo(b.Item2.Order);
            if (order == 0)
            {
                order = String.Compare(GetName(a), GetName(b), true);
            }
            return order;
        }

        /// <summary>
        /// Effective name: the attribute's Name when it is not null, otherwise the property name;
        /// used for sorting and as the DataField name.
        /// </summary>
        static string GetName((PropertyInfo, DbBulkMemberAttribute) x)
        {
            return x.Item2.Name ?? x.Item1.Name;
        }

        /// <summary>
        /// Bridges from a runtime Type to the generic SetupDataRead&lt;S&gt;, since the cache only
        /// has a Type. An exception thrown while building arrives wrapped in
        /// TargetInvocationException from MethodInfo.Invoke.
        /// </summary>
        static Action<object, BinaryReader> InitializeDataRead(Type type)
        {
            // NonPublic | Static is required because SetupDataRead is private and static; nameof
            // keeps the lookup in step with a rename.
            var method = typeof(DbBulkSerializer)
                .GetMethod(nameof(SetupDataRead), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(type);

            return method.Invoke(null, null) as Action<object, BinaryReader>;
        }

        /// <summary>
        /// Same reflection bridge as InitializeDataRead, targeting SetupDataWrite&lt;S&gt;.
        /// </summary>
        static Action<object, BinaryWriter> InitializeDataWrite(Type type)
        {
            var method = typeof(DbBulkSerializer)
                .GetMethod(nameof(SetupDataWrite), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(type);

            return method.Invoke(null, null) as Action<object, BinaryWriter>;
        }

        /// <summary>
        /// Same reflection bridge, targeting SetupPrepareControlFile&lt;S&gt;.
        /// </summary>
        static Action<DbBulk> InitializePrepareControlFile(Type type)
        {
            var method = typeof(DbBulkSerializer)
                .GetMethod(nameof(SetupPrepareControlFile), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(type);

            return method.Invoke(null, null) as Action<DbBulk>;
        }

        /// <summary>
        /// Builds and compiles, once per type, a lambda (obj, r) that views obj as S, assigns each
        /// mapped property from the reader in sorted order and then reads the end-of-record mark.
        /// Each branch must read exactly what the matching branch of SetupDataWrite writes, or
        /// every later field in the record shifts. A property whose type fits no branch gets no
        /// statement and is skipped; the writer and the DbBulk field setup skip the same types.
        /// </summary>
        static Action<object, BinaryReader> SetupDataRead<S>()
        {
            var type = typeof(S);
            var binRwType = typeof(BinaryFileUtility);
            var binRType = typeof(BinaryReader);

            // Private generic helper, closed over each container property's type further down.
            var jsonDeserializeMethod = typeof(DbBulkSerializer)
                .GetMethod(nameof(DeserializeJson), BindingFlags.Static | BindingFlags.NonPublic);

            var objParam = Expression.Parameter(typeof(object), "obj");
            var rParam = Expression.Parameter(binRType, "r");
            var block = new List<Expression>();

            var dataVar = Expression.Variable(type, "data");
            // When reached through DataRead the cache key is obj's runtime type, so TypeAs yields
            // obj itself viewed as S rather than null.
            block.Add(Expression.Assign(dataVar, Expression.TypeAs(objParam, type)));

            // Same sorted order as SetupDataWrite, which is what lets a written record be read
            // back field by field.
            foreach (var (property, attr) in GetPropertiesWithDbBulkMemberAttribute(type))
            {
                var memberName = GetName((property, attr));
                var propertyType = property.PropertyType;
                // For int? this yields int and isNullable becomes true; for other types the
                // property type itself is used, so typeCode below always describes the value
                // inside.
                var underlyingNullableType = Nullable.GetUnderlyingType(propertyType);
                var isNullable = (underlyingNullableType != null);
                if (!isNullable)
                {
                    underlyingNullableType = propertyType;
                }

                MethodInfo readMethod = null;
                MethodCallExpression e;
                // MaxLengthToUse selects which variant of the string and binary helpers is called.
                var maxLen = attr.MaxLengthToUse;

                var typeCode = Type.GetTypeCode(underlyingNullableType);
                if (!isNullable)
                {
                    // DateTime goes through BinaryFileUtility because BinaryReader has no DateTime
                    // method.
                    if (typeCode == TypeCode.DateTime)
                    {
                        readMethod = binRwType.GetMethod(
                            nameof(BinaryFileUtility.ReadDateTime),
                            new Type[] { binRType });
                        e = Expression.Call(readMethod, rParam);
                        block.Add(Expression.Assign(Expression.MakeMemberAccess(dataVar, property), e));
                    }
                    else if (typeCode == TypeCode.String)
                    {
                        // Helper suffix from the maximum length: above 65535 gives 4, above 255
                        // gives 2, otherwise 1. Examples: 100 gives ReadVarString1, 300 gives
                        // ReadVarString2, 70000 gives ReadVarString4, and 0 gives 1. A string
                        // property marked IsContainer also lands here, since this branch is tested
                        // first, and is read as the string itself.
                        readMethod = binRwType.GetMethod(
                            string.Format("ReadVarString{0}", maxLen > ushort.MaxValue ? 4 : maxLen > 255 ? 2 : 1),
                            new Type[] { binRType });
                        e = Expression.Call(readMethod, rParam);
                        block.Add(Expression.Assign(Expression.MakeMemberAccess(dataVar, property), e));
                    }
                    else if (underlyingNullableType == typeof(byte[]))
                    {
                        // byte[] is matched by exact type because its TypeCode is Object; it is
                        // tested before the container branch, so a byte[] marked IsContainer is
                        // still read as binary.
                        readMethod = binRwType.GetMethod(
                            string.Format("ReadVarBinary{0}", maxLen > ushort.MaxValue ? 4 : maxLen > 255 ? 2 : 1),
                            new Type[] { binRType });
                        e = Expression.Call(readMethod, rParam);
                        block.Add(Expression.Assign(Expression.MakeMemberAccess(dataVar, property), e));
                    }
                    else if (attr.IsContainer && typeCode == TypeCode.Object)
                    {
                        // Same suffix rule, except that 0 counts as unbounded and selects 4: 0
                        // gives 4, 200 gives 1, 1000 gives 2, matching the writer.
                        var lenBytes = maxLen == 0 || maxLen > ushort.MaxValue ? 4 : maxLen > 255 ? 2 : 1;
                        readMethod = binRwType.GetMethod(
                            string.Format("ReadVarString{0}", lenBytes),
                            new Type[] { binRType });
                        // DeserializeJson has a class constraint, so a value-type property marked
                        // IsContainer makes MakeGenericMethod throw while the reader is being
                        // built, not while data is read.
                        var json = jsonDeserializeMethod.MakeGenericMethod(property.PropertyType);
                        // The string read first is handed to DeserializeJson, so a null or empty
                        // string leaves the property null.
                        e = Expression.Call(json, Expression.Call(readMethod, rParam));
                        block.Add(Expression.Assign(Expression.MakeMemberAccess(dataVar, property), e));
                    }
                    else
                    {
                        // Plain primitives use BinaryReader's own fixed-size methods, e.g.
                        // ReadInt32 for 4 bytes and ReadDecimal for 16 bytes.
                        switch (typeCode)
                        {
                            case TypeCode.Boolean:
                                readMethod = binRType.GetMethod(nameof(BinaryReader.ReadBoolean));
                                break;
                            case TypeCode.Byte:
                                readMethod = binRType.GetMethod(nameof(BinaryReader.ReadByte));
                                break;
                            case TypeCode.Decimal:
                                readMethod = binRType.GetMethod(nameof(BinaryReader.ReadDecimal));
                                break;
                            case TypeCode.Double:
                                readMethod = binRType.GetMethod(nameof(BinaryReader.ReadDouble));
                                break;
                            case TypeCode.Int16:
                                readMethod = binRType.GetMethod(nameof(BinaryReader.ReadInt16));
                                break;
                            case TypeCode.Int32:
                                readMethod = binRType.GetMethod(nameof(BinaryReader.ReadInt32));
                                break;
                            case TypeCode.Int64:
                                readMethod = binRType.GetMethod(nameof(BinaryReader.ReadInt64));
                                break;
                            case TypeCode.SByte:
                                readMethod = binRType.GetMethod(nameof(BinaryReader.ReadSByte));
                                break;
                            case TypeCode.Single:
                                readMethod = binRType.GetMethod(nameof(BinaryReader.ReadSingle));
                                break;
                            case TypeCode.UInt16:
                                readMethod = binRType.GetMethod(nameof(BinaryReader.ReadUInt16));
                                break;
                            case TypeCode.UInt32:
                                readMethod = binRType.GetMethod(nameof(BinaryReader.ReadUInt32));
                                break;
                            case TypeCode.UInt64:
                                readMethod = binRType.GetMethod(nameof(BinaryReader.ReadUInt64));
                                break;
                        }

                        // Other type codes, such as Char or an Object not marked as a container,
                        // leave readMethod null and the property is skipped, as in SetupDataWrite.
                        if (null != readMethod)
                        {
                            // Instance call on the reader, unlike the static BinaryFileUtility
                            // calls used by the other branches.
                            e = Expression.Call(rParam, readMethod);
                            block.Add(Expression.Assign(Expression.MakeMemberAccess(dataVar, property), e));
                        }
                    }
                }
                else
                {
                    // Nullable values go through one BinaryFileUtility helper per underlying type,
                    // paired with the WriteNullable overloads chosen in SetupDataWrite.
                    switch (typeCode)
                    {
                        case TypeCode.Boolean:
                            readMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.ReadNullableBool),
                                new Type[] { binRType });
                            break;
                        case TypeCode.Byte:
                            readMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.ReadNullableByte),
                                new Type[] { binRType });
                            break;
                        case TypeCode.DateTime:
                            readMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.ReadNullableDateTime),
                                new Type[] { binRType });
                            break;
                        case TypeCode.Decimal:
                            readMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.ReadNullableDecimal),
                                new Type[] { binRType });
                            break;
                        case TypeCode.Double:
                            readMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.ReadNullableDouble),
                                new Type[] { binRType });
                            break;
                        case TypeCode.Int16:
                            readMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.ReadNullableShort),
                                new Type[] { binRType });
                            break;
                        case TypeCode.Int32:
                            readMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.ReadNullableInt),
                                new Type[] { binRType });
                            break;
                        case TypeCode.Int64:
                            readMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.ReadNullableLong),
                                new Type[] { binRType });
                            break;
                        case TypeCode.SByte:
                            readMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.ReadNullableSByte),
                                new Type[] { binRType });
                            break;
                        case TypeCode.Single:
                            readMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.ReadNullableFloat),
                                new Type[] { binRType });
                            break;
                        case TypeCode.UInt16:
                            readMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.ReadNullableUShort),
                                new Type[] { binRType });
                            break;
                        case TypeCode.UInt32:
                            readMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.ReadNullableUInt),
                                new Type[] { binRType });
                            break;
                        case TypeCode.UInt64:
                            readMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.ReadNullableULong),
                                new Type[] { binRType });
                            break;
                    }

                    if (null != readMethod)
                    {
                        e = Expression.Call(readMethod, rParam);
                        block.Add(Expression.Assign(Expression.MakeMemberAccess(dataVar, property), e));
                    }
                }
            }

            // Read after all fields, at the point where SetupDataWrite writes WriteEndOfRecord.
            var endMark = Expression.Call(binRwType.GetMethod(nameof(BinaryFileUtility.ReadEndOfRecord),
                new Type[] { binRType }), rParam);
            block.Add(endMark);

            // Declaring dataVar on the block scopes it to one invocation; the delegate captures
            // nothing, so each call works only on its own arguments.
            var body = Expression.Block(new[] { dataVar }, block);

            // Compilation is the costly step and runs once per type because DataRead caches the
            // result.
            return Expression.Lambda<Action<object, BinaryReader>>(body, objParam, rParam).Compile();
        }

        /// <summary>
        /// Builds the writing counterpart of SetupDataRead: a compiled lambda (obj, w) that writes
        /// each mapped property of S in sorted order and then the end-of-record mark. The branch
        /// tests and helper choices mirror the reader one for one; changing one side without the
        /// other misaligns every record.
        /// </summary>
        static Action<object, BinaryWriter> SetupDataWrite<S>()
        {
            var type = typeof(S);
            var binRwType = typeof(BinaryFileUtility);
            var binWType = typeof(BinaryWriter);

            var jsonSerializeMethod = typeof(DbBulkSerializer)
                .GetMethod(nameof(SerializeJson), BindingFlags.Static | BindingFlags.NonPublic);

            var objParam = Expression.Parameter(typeof(object), "obj");
            var wParam = Expression.Parameter(binWType, "w");
            var block = new List<Expression>();

            var dataVar = Expression.Variable(type, "data");
            // As in the reader, TypeAs yields obj itself for objects routed through DataWrite.
            block.Add(Expression.Assign(dataVar, Expression.TypeAs(objParam, type)));

            foreach (var (property, attr) in GetPropertiesWithDbBulkMemberAttribute(type))
            {
                var memberName = GetName((property, attr));
                var propertyType = property.PropertyType;
                var underlyingNullableType = Nullable.GetUnderlyingType(propertyType);
                var isNullable = (underlyingNullableType != null);
                if (!isNullable)
                {
                    underlyingNullableType = propertyType;
                }

                MethodInfo writeMethod = null;
                MethodCallExpression e;
                var maxLen = attr.MaxLengthToUse;

                var typeCode = Type.GetTypeCode(underlyingNullableType);
                if (!isNullable)
                {
                    if (typeCode == TypeCode.DateTime)
                    {
                        // Lookup by the exact signature (BinaryWriter, DateTime) selects the
                        // non-nullable overload; DateTime? members use WriteNullable instead.
                        writeMethod = binRwType.GetMethod(
                            nameof(BinaryFileUtility.WriteDateTime),
                            new Type[] { binWType, typeof(DateTime) });
                        e = Expression.Call(writeMethod, wParam, Expression.MakeMemberAccess(dataVar, property));
                        block.Add(e);
                    }
                    else if (typeCode == TypeCode.String)
                    {
                        // Suffix rule identical to the reader's: 100 gives WriteVarString1, 300
                        // gives WriteVarString2, 70000 gives WriteVarString4.
                        writeMethod = binRwType.GetMethod(
                            string.Format("WriteVarString{0}", maxLen > ushort.MaxValue ? 4 : maxLen > 255 ? 2 : 1),
                            new Type[] { binWType, typeof(string) });
                        e = Expression.Call(writeMethod, wParam, Expression.MakeMemberAccess(dataVar, property));
                        block.Add(e);
                    }
                    else if (underlyingNullableType == typeof(byte[]))
                    {
                        writeMethod = binRwType.GetMethod(
                            string.Format("WriteVarBinary{0}", maxLen > ushort.MaxValue ? 4 : maxLen > 255 ? 2 : 1),
                            new Type[] { binWType, typeof(byte[]), typeof(int?) });
                        // The third, int? parameter always receives a null constant.
                        e = Expression.Call(writeMethod, wParam, Expression.MakeMemberAccess(dataVar, property),
                            Expression.Constant(null, typeof(int?)));
                        block.Add(e);
                    }
                    else if (attr.IsContainer && typeCode == TypeCode.Object)
                    {
                        // Containers treat maxLen 0 as unbounded and choose 4, as the reader does.
                        var lenBytes = maxLen == 0 || maxLen > ushort.MaxValue ? 4 : maxLen > 255 ? 2 : 1;
                        writeMethod = binRwType.GetMethod(
                            string.Format("WriteVarString{0}", lenBytes),
                            new Type[] { binWType, typeof(string)});
                        // SerializeJson turns a null member into a null string and anything else
                        // into single-line JSON with the shared settings; that text is then
                        // written by the string helper.
                        e = Expression.Call(writeMethod, wParam,
                            Expression.Call(jsonSerializeMethod,
                                Expression.MakeMemberAccess(dataVar, property)));
                        block.Add(e);
                    }
                    else
                    {
                        // Each case selects the BinaryWriter.Write overload by exact parameter
                        // type, so the width written matches the BinaryReader method chosen for
                        // the same type code.
                        switch (typeCode)
                        {
                            case TypeCode.Boolean:
                                writeMethod = binWType.GetMethod(
                                    nameof(BinaryWriter.Write),
                                    new Type[] { typeof(bool)}
                                );
                                break;
                            case TypeCode.Byte:
                                writeMethod = binWType.GetMethod(
                                    nameof(BinaryWriter.Write),
                                    new Type[] { typeof(byte)}
                                );
                                break;
                            case TypeCode.Decimal:
                                writeMethod = binWType.GetMethod(
                                    nameof(BinaryWriter.Write),
                                    new Type[] { typeof(decimal)}
                                );
                                break;
                            case TypeCode.Double:
                                writeMethod = binWType.GetMethod(
                                    nameof(BinaryWriter.Write),
                                    new Type[] { typeof(double)}
                                );
                                break;
                            case TypeCode.Int16:
                                writeMethod = binWType.GetMethod(
                                    nameof(BinaryWriter.Write),
                                    new Type[] { typeof(Int16)}
                                );
                                break;
                            case TypeCode.Int32:
                                writeMethod = binWType.GetMethod(
                                    nameof(BinaryWriter.Write),
                                    new Type[] { typeof(Int32)}
                                );
                                break;
                            case TypeCode.Int64:
                                writeMethod = binWType.GetMethod(
                                    nameof(BinaryWriter.Write),
                                    new Type[] { typeof(Int64)}
                                );
                                break;
                            case TypeCode.SByte:
                                writeMethod = binWType.GetMethod(
                                    nameof(BinaryWriter.Write),
                                    new Type[] { typeof(sbyte)}
                                );
                                break;
                            case TypeCode.Single:
                                writeMethod = binWType.GetMethod(
                                    nameof(BinaryWriter.Write),
                                    new Type[] { typeof(float)}
                                );
                                break;
                            case TypeCode.UInt16:
                                writeMethod = binWType.GetMethod(
                                    nameof(BinaryWriter.Write),
                                    new Type[] { typeof(UInt16)}
                                );
                                break;
                            case TypeCode.UInt32:
                                writeMethod = binWType.GetMethod(
                                    nameof(BinaryWriter.Write),
                                    new Type[] { typeof(UInt32)}
                                );
                                break;
                            case TypeCode.UInt64:
                                writeMethod = binWType.GetMethod(
                                    nameof(BinaryWriter.Write),
                                    new Type[] { typeof(UInt64)}
                                );
                                break;
                        }

                        // Unmatched type codes write nothing, which keeps the stream in step with
                        // the reader, since it skips the same ones.
                        if (null != writeMethod)
                        {
                            e = Expression.Call(wParam, writeMethod,
                                Expression.MakeMemberAccess(dataVar, property));
                            block.Add(e);
                        }
                    }
                }
                else
                {
                    // Every nullable type uses the name WriteNullable; the parameter list
                    // (BinaryWriter, T?) selects the overload.
                    switch (typeCode)
                    {
                        case TypeCode.Boolean:
                            writeMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.WriteNullable),
                                new Type[] { binWType, typeof(bool?)});
                            break;
                        case TypeCode.Byte:
                            writeMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.WriteNullable),
                                new Type[] { binWType, typeof(byte?)});
                            break;
                        case TypeCode.DateTime:
                            writeMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.WriteNullable),
                                new Type[] { binWType, typeof(DateTime?) });
                            break;
                        case TypeCode.Decimal:
                            writeMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.WriteNullable),
                                new Type[] { binWType, typeof(decimal?)});
                            break;
                        case TypeCode.Double:
                            writeMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.WriteNullable),
                                new Type[] { binWType, typeof(double?)});
                            break;
                        case TypeCode.Int16:
                            writeMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.WriteNullable),
                                new Type[] { binWType, typeof(Int16?)});
                            break;
                        case TypeCode.Int32:
                            writeMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.WriteNullable),
                                new Type[] { binWType, typeof(Int32?)});
                            break;
                        case TypeCode.Int64:
                            writeMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.WriteNullable),
                                new Type[] { binWType, typeof(Int64?)});
                            break;
                        case TypeCode.SByte:
                            writeMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.WriteNullable),
                                new Type[] { binWType, typeof(sbyte?)} );
                            break;
                        case TypeCode.Single:
                            writeMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.WriteNullable),
                                new Type[] { binWType, typeof(float?) });
                            break;
                        case TypeCode.UInt16:
                            writeMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.WriteNullable),
                                new Type[] { binWType, typeof(UInt16?) });
                            break;
                        case TypeCode.UInt32:
                            writeMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.WriteNullable),
                                new Type[] { binWType, typeof(UInt32?) });
                            break;
                        case TypeCode.UInt64:
                            writeMethod = binRwType.GetMethod(
                                nameof(BinaryFileUtility.WriteNullable),
                                new Type[] { binWType, typeof(UInt64?) });
                            break;
                    }

                    if (null != writeMethod)
                    {
                        // Static call passing the writer and the member's T? value.
                        e = Expression.Call(writeMethod, wParam,
                            Expression.MakeMemberAccess(dataVar, property));
                        block.Add(e);
                    }
                }
            }

            // Written after every field; DataRead expects it at exactly this point.
            var endMark = Expression.Call(binRwType.GetMethod(nameof(BinaryFileUtility.WriteEndOfRecord),
                new Type[] { binWType }), wParam);
            block.Add(endMark);

            var body = Expression.Block(new[] { dataVar }, block);

            return Expression.Lambda<Action<object, BinaryWriter>>(body, objParam, wParam).Compile();
        }

        /// <summary>
        /// Compiles a lambda that adds one DataField per mapped property of S to a DbBulk, in the
        /// same sorted order as the binary record. Strings, byte[] and containers use the
        /// seven-argument constructor that carries a maximum length; the other supported types use
        /// the five-argument one. Name, data type and flags are baked in as constants, so the
        /// attribute is read only while the delegate is built.
        /// </summary>
        static Action<DbBulk> SetupPrepareControlFile<S>()
        {
            var type = typeof(S);
            var dbBulkType = typeof(DbBulk);
            var fieldType = typeof(DataField);

            var objParam = Expression.Parameter(dbBulkType, "dbBulk");
            var fieldVar = Expression.Variable(fieldType, "field");
            // Constructor taking name, DataType, modify flags, update type, key flag, a bool that
            // is passed as false for every field built here, and a maximum length.
            var dataFieldCtor = fieldType.GetConstructor(
                new Type[] { typeof(string), typeof(DataType), typeof(DataField.ModifyFlags), typeof(DataField.UpdateType), typeof(bool), typeof(bool), typeof(int) });

            var block = new List<Expression>();
            foreach (var (property, attr) in GetPropertiesWithDbBulkMemberAttribute(type))
            {
                var memberName = GetName((property, attr));
                var propertyType = property.PropertyType;
                var underlyingNullableType = Nullable.GetUnderlyingType(propertyType);
                var isNullable = (underlyingNullableType != null);
                if (!isNullable)
                {
                    underlyingNullableType = propertyType;
                }

                ConstructorInfo ctor;
                Expression dataNewExp = null;
                var maxLen = attr.MaxLengthToUse;
                Expression typeConstant = null;
                var typeCode = Type.GetTypeCode(underlyingNullableType);
                // First pass covers the types that carry a length: byte[], containers and strings.
                switch (typeCode)
                {
                    case TypeCode.Object:
                        // Tested before IsContainer, so a byte[] marked as a container is declared
                        // Binary, as the reader and writer treat it.
                        if (underlyingNullableType == typeof(byte[]))
                        {
                            dataNewExp = Expression.New(dataFieldCtor, new Expression[] {
                                Expression.Constant(memberName),
                                Expression.Constant(DataType.Binary),
                                Expression.Constant(attr.ModifyFlags),
                                Expression.Constant(attr.UpdateType),
                                Expression.Constant(attr.IsKey),
                                Expression.Constant(false),
                                Expression.Constant(maxLen)
                            });
                        }
                        else if (attr.IsContainer)
                        {
                            // Only the local copy changes and the attribute keeps 0; the field is
                            // declared with length int.MaxValue, in line with the 4 suffix the
                            // reader and writer pick for 0.
                            if (maxLen == 0)
                                maxLen = int.MaxValue;
                            dataNewExp = Expression.New(dataFieldCtor, new Expression[] {
                                Expression.Constant(memberName),
                                Expression.Constant(DataType.StringContainer),
                                Expression.Constant(attr.ModifyFlags),
                                Expression.Constant(attr.UpdateType),
                                Expression.Constant(attr.IsKey),
                                Expression.Constant(false),
                                Expression.Constant(maxLen)
                            });
                        }
                        break;
                    // A string property marked IsContainer is declared StringContainer; its value
                    // is transferred as the string itself.
                    case TypeCode.String:
                        dataNewExp = Expression.New(dataFieldCtor, new Expression[] {
                            Expression.Constant(memberName),
                            Expression.Constant(attr.IsContainer ? DataType.StringContainer : DataType.String),
                            Expression.Constant(attr.ModifyFlags),
                            Expression.Constant(attr.UpdateType),
                            Expression.Constant(attr.IsKey),
                            Expression.Constant(false),
                            Expression.Constant(maxLen)
                        });
                        break;
                }

                // Reached for every other type code, including non-nullable DateTime, and for
                // Object properties that are neither byte[] nor containers, which match no case
                // below and are skipped.
                if (null == dataNewExp)
                {
                    switch (typeCode)
                    {
                        case TypeCode.Boolean:
                            // Each case picks the nullable variant when the property was T?, e.g.
                            // int? gives IntNullable and int gives Int.
                            typeConstant = Expression.Constant(isNullable ? DataType.BoolNullable : DataType.Bool);
                            break;
                        case TypeCode.Byte:
                            typeConstant = Expression.Constant(isNullable ? DataType.ByteNullable : DataType.Byte);
                            break;
                        case TypeCode.DateTime:
                            typeConstant = Expression.Constant(isNullable ? DataType.DateTimeNullable : DataType.DateTime);
                            break;
                        case TypeCode.Decimal:
                            typeConstant = Expression.Constant(isNullable ? DataType.DecimalNullable : DataType.Decimal);
                            break;
                        case TypeCode.Double:
                            typeConstant = Expression.Constant(isNullable ? DataType.DoubleNullable : DataType.Double);
                            break;
                        case TypeCode.Int16:
                            typeConstant = Expression.Constant(isNullable ? DataType.ShortNullable : DataType.Short);
                            break;
                        case TypeCode.Int32:
                            typeConstant = Expression.Constant(isNullable ? DataType.IntNullable : DataType.Int);
                            break;
                        case TypeCode.Int64:
                            typeConstant = Expression.Constant(isNullable ? DataType.LongNullable : DataType.Long);
                            break;
                        case TypeCode.Single:
                            typeConstant = Expression.Constant(isNullable ? DataType.FloatNullable : DataType.Float);
                            break;
                        case TypeCode.SByte:
                            typeConstant = Expression.Constant(isNullable ? DataType.SByteNullable : DataType.SByte);
                            break;
                        case TypeCode.UInt16:
                            typeConstant = Expression.Constant(isNullable ? DataType.UShortNullable : DataType.UShort);
                            break;
                        case TypeCode.UInt32:
                            typeConstant = Expression.Constant(isNullable ? DataType.UIntNullable : DataType.UInt);
                            break;
                        case TypeCode.UInt64:
                            typeConstant = Expression.Constant(isNullable ? DataType.ULongNullable : DataType.ULong);
                            break;
                    }
                    if (typeConstant != null)
                    {
                        // Five-argument constructor: no length is passed for fixed-size types.
                        ctor = fieldType.GetConstructor(
                            new Type[] { typeof(string), typeof(DataType), typeof(DataField.ModifyFlags), typeof(DataField.UpdateType), typeof(bool) });
                        dataNewExp = Expression.New(ctor, new Expression[] {
                            Expression.Constant(memberName),
                            typeConstant,
                            Expression.Constant(attr.ModifyFlags),
                            Expression.Constant(attr.UpdateType),
                            Expression.Constant(attr.IsKey)
                        });
                    }
                }
                // A property that produced no expression adds no field, matching the types the
                // reader and writer skip.
                if (null != dataNewExp)
                {
                    block.Add(Expression.Assign(fieldVar, dataNewExp));
                    // The compiled lambda calls AddField in loop order, so the fields end up in
                    // record order.
                    var addFieldMethod = dbBulkType.GetMethod(nameof(DbBulk.AddField), new Type[] { typeof(DataField) });
                    var addCall = Expression.Call(objParam, addFieldMethod, new Expression[] { fieldVar });
                    block.Add(addCall);
                }
            }

            // fieldVar is reused for every field; each assignment is followed directly by its
            // AddField call.
            var body = Expression.Block(new[] { fieldVar }, block);
            return Expression.Lambda<Action<DbBulk>>(body, new[] { objParam }).Compile();
        }

        /// <summary>
        /// Null stays null so the string helper receives null; any other object becomes single-line
        /// JSON with the shared settings, where empty strings, empty collections and default values
        /// are left out.
        /// </summary>
        static string SerializeJson(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            return JsonConvert.SerializeObject(obj, Formatting.None, DbBulkSerializer.ClickHouseJsonSerializerSettings);
        }

        /// <summary>
        /// Null and empty input both yield null; otherwise the text is parsed with the settings
        /// used to write it, so members left out of the JSON keep the values the type's constructor
        /// gives them. The class constraint limits containers to reference types.
        /// </summary>
        static T DeserializeJson<T>(string str) where T : class
        {
            if (String.IsNullOrEmpty(str))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<T>(str, ClickHouseJsonSerializerSettings);
        }

        #endregion implementation
    }
}
