/*
 * Converts objects whose public properties carry DbBulkMemberAttribute to and from a positional
 * binary record, and describes the same properties as DataField entries on a DbBulk. For each
 * runtime type, reflection and expression trees build a read, write or field-setup delegate,
 * compile it once, and keep it in one of three static ConcurrentDictionary caches for later calls.
 * All three builders walk the properties in the order that GetPropertiesWithDbBulkMemberAttribute
 * returns, so the field list, the written values and the values read back line up property by
 * property. Each record is closed by an end-of-record call. Container properties travel as JSON
 * text under the shared ClickHouse serializer settings, which drop empty strings, empty
 * collections and default values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// All state lives in the static settings object and the three delegate caches, so every caller
    /// in the process shares them.
    /// </summary>
    public static class DbBulkSerializer
    {
        /// <summary>
        /// Contract resolver for the ClickHouse settings. It forces DbBulkMemberAttribute
        /// properties into the contract and attaches emptiness checks to string and collection
        /// properties.
        /// </summary>
        public class SkipEmptyCollectionsResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization serialization)
            {
                var prop = base.CreateProperty(member, serialization);
                // A DbBulkMemberAttribute overrides any ignore decision the base resolver made, so
                // such a property stays in the JSON contract even when another rule would have
                // dropped it.
                if (member.GetCustomAttribute<DbBulkMemberAttribute>() != null)
                {   // always write this property
                    prop.Ignored = false;
                }

                // Both null and zero-length strings make ShouldSerialize return false, so the key
                // is left out of the JSON entirely rather than written as null or "".
                if (prop.PropertyType == typeof(string))
                {   // skip empty strings
                    prop.ShouldSerialize = instance =>
                        {
                            // The getter runs at serialization time against the instance being
                            // written, through the value provider the base resolver attached.
                            var val = prop.ValueProvider.GetValue(instance);
                            var s = val as string;
                            return s != null && s.Length > 0;
                        };
                }
                else if (typeof(ICollection).IsAssignableFrom(prop.PropertyType))
                {   // skip empty collections
                    // The test is on the declared property type, so any property typed as an
                    // ICollection implementer (arrays, List<T>, dictionaries) is written only when
                    // its value is non-null with Count above zero. An empty list therefore
                    // produces no key at all.
                    prop.ShouldSerialize = instance =>
                        {
                            var val = prop.ValueProvider.GetValue(instance);
                            var collection = val as ICollection;
                            return collection != null && collection.Count > 0;
                        };
                }
                return prop;
            }
        }   // end of SkipEmptyCollectionsResolver

        /// <summary>
        /// Writes a two-item value tuple as a JSON array instead of an object with Item1 and Item2
        /// keys. For example, (3, "abc") becomes [3,"abc"].
        /// </summary>
        public class TupleToArrayConverter<T1, T2> : JsonConverter<(T1, T2)>
        {
            public override void WriteJson(JsonWriter writer, (T1, T2) value, JsonSerializer serializer)
            {
                // Each item goes through the outer serializer, so the same settings and converters
                // apply to the elements as well.
                writer.WriteStartArray();
                serializer.Serialize(writer, value.Item1);
                serializer.Serialize(writer, value.Item2);
                writer.WriteEndArray();
            }

            public override (T1, T2) ReadJson(JsonReader reader, Type objectType, (T1, T2) existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                // Loading the whole array moves the reader past the closing bracket. Items beyond
                // the second are read and discarded, and an array with fewer than two elements
                // fails on the index access.
                var jArray = JArray.Load(reader);
                var item1 = jArray[0].ToObject<T1>(serializer);
                var item2 = jArray[1].ToObject<T2>(serializer);
                return (item1, item2);
            }
        }   // end of TupleToArrayConverter

        /// <summary>
        /// Used by both SerializeJson and DeserializeJson, so any change here alters the JSON
        /// stored for every container property and must still read existing data.
        /// DefaultValueHandling.Ignore drops members equal to their type default (0, false, null)
        /// on top of the resolver's emptiness checks. Dates use a fixed space-separated format with
        /// milliseconds. Only the (byte, string) tuple shape gets the array converter.
        /// </summary>
        public static readonly JsonSerializerSettings ClickHouseJsonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new SkipEmptyCollectionsResolver(),
            DefaultValueHandling = DefaultValueHandling.Ignore,
            DateFormatString = "yyyy-MM-dd HH:mm:ss.fff",
            Converters = new List<JsonConverter> { new TupleToArrayConverter<byte, string>() }
        };

        /// <summary>
        /// Holds one compiled delegate per runtime type for each of reading, writing and field
        /// setup. Nothing removes entries, so each type pays the reflection and compile cost once
        /// per process.
        /// </summary>
        private static ConcurrentDictionary<Type, Action<object, BinaryReader>> _dictionaryActionsDataRead = new ConcurrentDictionary<Type, Action<object, BinaryReader>>();
        private static ConcurrentDictionary<Type, Action<object, BinaryWriter>> _dictionaryActionsDataWrite = new ConcurrentDictionary<Type, Action<object, BinaryWriter>>();
        private static ConcurrentDictionary<Type, Action<DbBulk>> _dictionaryActionsPrepareControlFile = new ConcurrentDictionary<Type, Action<DbBulk>>();
        /// <summary>
        /// Fills an existing instance from the reader with the delegate built for obj's runtime
        /// type, so a derived instance uses the derived type's properties. The reader must be
        /// positioned at the start of a record that DataWrite produced for that same type.
        /// </summary>
        public static void DataRead(object obj, BinaryReader reader)
        {
            Type t = obj.GetType();
            // When threads race on a new type, GetOrAdd can run the factory more than once, but
            // only one delegate is stored and the extra builds do equivalent work.
            Action<object, BinaryReader> actionDataRead = _dictionaryActionsDataRead.GetOrAdd(t, t => InitializeDataRead(t));
            actionDataRead(obj, reader);
        }

        /// <summary>
        /// Writes every supported attributed property of obj in sorted order, followed by the
        /// end-of-record marker. A null obj fails at GetType before anything is written.
        /// </summary>
        public static void DataWrite(object obj, BinaryWriter writer)
        {
            Type t = obj.GetType();
            Action<object, BinaryWriter> actionDataWrite = _dictionaryActionsDataWrite.GetOrAdd(t, t => InitializeDataWrite(t));
            actionDataWrite(obj, writer);
        }

        /// <summary>
        /// Returns the public instance properties that carry DbBulkMemberAttribute, each paired
        /// with its attribute and sorted by ComparePropertyMembers. This order is the binary field
        /// order and also the DataField order on DbBulk. Changing an Order value, or renaming a
        /// property that has no Order, changes the record layout.
        /// </summary>
        public static List<(PropertyInfo property, DbBulkMemberAttribute memberAttribute)> GetPropertiesWithDbBulkMemberAttribute(Type t)
        {
            var members = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField | BindingFlags.SetField).ToList();
            var retval = new List<(PropertyInfo property, DbBulkMemberAttribute memberAttribute)>(members.Count);
            foreach (var member in members)
            {
                // Properties without the attribute are skipped here, so they are invisible to
                // reading, writing and field setup alike.
                var attr = member.GetCustomAttribute<DbBulkMemberAttribute>();
                if (attr == null) continue;
                retval.Add((member, attr));
            }
            // List.Sort is not stable, but the comparer returns 0 only for members with equal
            // Order (or both unset) and case-insensitively equal names, so distinct names still
            // get a fixed order.
            retval.Sort(ComparePropertyMembers);
            return retval;
        }

        /// <summary>
        /// Members with an Order come first, in ascending Order, and members without one follow.
        /// Ties fall back to a case-insensitive comparison of GetName. Example: A (Order 2), B
        /// (Order 1), c (no Order) and D (no Order) sort as B, A, c, D.
        /// </summary>
        private static int ComparePropertyMembers((PropertyInfo property, DbBulkMemberAttribute memberAttribute) a, (PropertyInfo property, DbBulkMemberAttribute memberAttribute) b)
        {
            // ordering: first by order in attribute if specified, then by corresponding name
            byte? orderA = a.memberAttribute.Order;
            byte? orderB = b.memberAttribute.Order;
            // When only a has an Order the result is -1, so a sorts first. When only b has one the
            // result is 1. When neither has one the result is 0, which defers to the name.
            int i = orderA.HasValue && orderB.HasValue ? orderA.Value.CompareTo(orderB.Value) : orderA.HasValue ? -1 : orderB.HasValue ? 1 : 0;
            if (i == 0)
                i = string.Compare(GetName(a), GetName(b), true);
            return i;
        }

        /// <summary>
        /// The attribute's Name, when set, overrides the property name. The result serves both as a
        /// sort key and as the DataField name.
        /// </summary>
        private static string GetName((PropertyInfo property, DbBulkMemberAttribute memberAttribute) x) => x.memberAttribute.Name ?? x.property.Name;

        #region initialize actions to handle objects of type T

        /// <summary>
        /// Closes the private generic SetupDataRead over a Type known only at run time and invokes
        /// it. The string must match the method's name; otherwise GetMethod returns null and
        /// MakeGenericMethod throws.
        /// </summary>
        private static Action<object, BinaryReader> InitializeDataRead(Type type)
        {   // call generic method SetupDataRead with type as argument
            MethodInfo method = typeof(DbBulkSerializer).GetMethod("SetupDataRead", BindingFlags.Static | BindingFlags.NonPublic);
            MethodInfo generic = method.MakeGenericMethod(type);
            return generic.Invoke(null, null) as Action<object, BinaryReader>;
        }

        /// <summary>
        /// Same reflection bridge as InitializeDataRead, for the write builder.
        /// </summary>
        private static Action<object, BinaryWriter> InitializeDataWrite(Type type)
        {   // call generic method SetupDataWrite with type as argument
            MethodInfo method = typeof(DbBulkSerializer).GetMethod("SetupDataWrite", BindingFlags.Static | BindingFlags.NonPublic);
            MethodInfo generic = method.MakeGenericMethod(type);
            return generic.Invoke(null, null) as Action<object, BinaryWriter>;
        }

        /// <summary>
        /// Same reflection bridge as InitializeDataRead, for the field-setup builder.
        /// </summary>
        private static Action<DbBulk> InitializePrepareControlFile(Type type)
        {   // call generic method SetupPrepareControlFile with type as argument
            MethodInfo method = typeof(DbBulkSerializer).GetMethod("SetupPrepareControlFile", BindingFlags.Static | BindingFlags.NonPublic);
            MethodInfo generic = method.MakeGenericMethod(type);
            return generic.Invoke(null, null) as Action<DbBulk>;
        }

        /// <summary>
        /// Compiles a lambda that sets data = obj as S, adds one assignment per supported
        /// attributed property read from r in sorted order, and ends with
        /// BinaryFileUtility.ReadEndOfRecord(r). Values are read back purely by position, so the
        /// read method chosen for each property must mirror the write method SetupDataWrite picks
        /// for it.
        /// </summary>
        private static Action<object, BinaryReader> SetupDataRead<S>()
        {
            Type t = typeof(S);
            Type tBinaryFieldsUtility = typeof(BinaryFileUtility);
            Type tBinaryReader = typeof(BinaryReader);

            // Looked up once here, then closed over each container property's type further down.
            MethodInfo methodJsonDeserialize = typeof(DbBulkSerializer).GetMethod("DeserializeJson", BindingFlags.Static | BindingFlags.NonPublic);  // JSON deserialize method

            // object obj, BinaryReader r
            ParameterExpression _obj = Expression.Parameter(typeof(object), "obj");
            ParameterExpression _r = Expression.Parameter(tBinaryReader, "r");
            // A typed local lets every member assignment compile against S directly, without a
            // cast per property.
            ParameterExpression _data = Expression.Variable(t, "data");

            // S data = obj as S, generate a block of expressions to set values on obj of type S
            var exprList = new List<Expression>
            {
                Expression.Assign(_data, Expression.TypeAs(_obj, t))
            };

            // loop through the properties of S - only processing DbBulkMemberAttribute decorated properties
            foreach (var (prop, attProp) in GetPropertiesWithDbBulkMemberAttribute(t))
            {
                // property, e.g. _data.DataID
                string name = GetName((prop, attProp));
                Type type = prop.PropertyType;
                // get the underlying type if it's nullable
                Type typeCore = Nullable.GetUnderlyingType(type);
                bool isNullable = typeCore != null;
                if (!isNullable)
                    typeCore = type;
                MethodInfo method = null;
                // These thresholds pick the variant suffix: a MaxLengthToUse up to 255 uses the
                // variant suffixed 1, 256 to 65535 uses 2, and anything above 65535 uses 4. For
                // example, 300 selects ReadVarString2.
                const int LEN_LIMIT_0 = 255;
                const int LEN_LIMIT_1 = 65535;
                int maxStrLenToUse = attProp.MaxLengthToUse;
                TypeCode typeCode = Type.GetTypeCode(typeCore);
                if (!isNullable)
                {
                    // BinaryReader has no DateTime reader, so the value goes through
                    // BinaryFileUtility.ReadDateTime, which must match WriteDateTime on the write
                    // side.
                    if (typeCode == TypeCode.DateTime)
                    {   // e.g. _data.Time = BinaryFileUtility.ReadDateTime(r);
                        method = tBinaryFieldsUtility.GetMethod("ReadDateTime", new Type[] { tBinaryReader });
                        Expression call = Expression.Call(method, _r);
                        var _assign = Expression.Assign(Expression.MakeMemberAccess(_data, prop), call);
                        exprList.Add(_assign);
                    }
                    else if (typeCode == TypeCode.String)
                    {   // e.g. _data.Name = BinaryFileUtility.ReadVarString{1,2,4}(r);
                        // Unlike the container branch, a MaxLengthToUse of 0 falls into the 1
                        // variant here: 0 or 255 gives ReadVarString1, and 256 gives
                        // ReadVarString2.
                        method = tBinaryFieldsUtility.GetMethod($"ReadVarString{(maxStrLenToUse > LEN_LIMIT_1 ? 4 : maxStrLenToUse > LEN_LIMIT_0 ? 2 : 1)}", new Type[] { tBinaryReader });
                        Expression call = Expression.Call(method, _r);
                        var _assign = Expression.Assign(Expression.MakeMemberAccess(_data, prop), call);
                        exprList.Add(_assign);
                    }
                    // handle byte[] values and JSON containers
                    else if (typeCore == typeof(byte[]))
                    {
                        // _data.ByteStream = BinaryFileUtility.ReadVarBinary{1,2,4}(r)
                        method = tBinaryFieldsUtility.GetMethod($"ReadVarBinary{(maxStrLenToUse > LEN_LIMIT_1 ? 4 : maxStrLenToUse > LEN_LIMIT_0 ? 2 : 1)}", new Type[] { tBinaryReader });
                        // byte[] has TypeCode.Object, so testing it ahead of the container branch
                        // keeps an attributed byte array from being treated as JSON. The
                        // thresholds pick ReadVarBinary1, 2 or 4 as they do for strings.
                        Expression call = Expression.Call(method, _r);
                        var _assign = Expression.Assign(Expression.MakeMemberAccess(_data, prop), call);
                        exprList.Add(_assign);
                    }
                    else if (attProp.IsContainer && typeCode == TypeCode.Object)
                    {
                        // primitive read method from file
                        // r.ReadVarString{1,2,4}()
                        int nLenPrefix = (maxStrLenToUse == 0 || maxStrLenToUse > LEN_LIMIT_1) ? 4 : (maxStrLenToUse > LEN_LIMIT_0 ? 2 : 1);
                        // For containers, an unset MaxLengthToUse of 0 selects the 4 variant,
                        // which lines up with the int.MaxValue length SetupPrepareControlFile
                        // gives such fields. For example, 0 gives ReadVarString4 and 200 gives
                        // ReadVarString1.
                        method = tBinaryFieldsUtility.GetMethod($"ReadVarString{nLenPrefix}", new Type[] { tBinaryReader });

                        // convert string to T using generic JSON UTF-8 deserialize
                        MethodInfo methodJson = methodJsonDeserialize.MakeGenericMethod(prop.PropertyType);
                        // The string read from r goes straight into DeserializeJson; an empty
                        // string leaves the property null instead of being parsed.
                        var call = Expression.Call(methodJson, Expression.Call(method, _r));

                        // _data.TimeoutsByNode = DeserializeJson<Dictionary<ushort,uint>>(r.ReadVarString1()) as Dictionary<ushort,uint>;
                        var _assign = Expression.Assign(Expression.MakeMemberAccess(_data, prop), call);
                        exprList.Add(_assign);
                    }
                    else
                    {
                        // Remaining non-nullable types map to BinaryReader's own readers. Any type
                        // code not listed, such as Char or an object without IsContainer, leaves
                        // method null, and the property is skipped just as SetupDataWrite skips
                        // it.
                        switch (typeCode)
                        {
                            case TypeCode.Boolean: method = tBinaryReader.GetMethod("ReadBoolean"); break;
                            case TypeCode.Byte: method = tBinaryReader.GetMethod("ReadByte"); break;
                            // Note: we don't handle DateTimeOffset
                            case TypeCode.Decimal: method = tBinaryReader.GetMethod("ReadDecimal"); break;
                            case TypeCode.Double: method = tBinaryReader.GetMethod("ReadDouble"); break;
                            case TypeCode.Int16: method = tBinaryReader.GetMethod("ReadInt16"); break;
                            case TypeCode.Int32: method = tBinaryReader.GetMethod("ReadInt32"); break;
                            case TypeCode.Int64: method = tBinaryReader.GetMethod("ReadInt64"); break;
                            case TypeCode.SByte: method = tBinaryReader.GetMethod("ReadSByte"); break;
                            case TypeCode.Single: method = tBinaryReader.GetMethod("ReadSingle"); break;
                            case TypeCode.UInt16: method = tBinaryReader.GetMethod("ReadUInt16"); break;
                            case TypeCode.UInt32: method = tBinaryReader.GetMethod("ReadUInt32"); break;
                            case TypeCode.UInt64: method = tBinaryReader.GetMethod("ReadUInt64"); break;
                        }
                        if (null != method)
                        {   // e.g. _data.Complex1 = r.ReadInt32();
                            // An instance call on r, unlike the static BinaryFileUtility calls in
                            // the branches above.
                            Expression call = Expression.Call(_r, method);
                            var _assign = Expression.Assign(Expression.MakeMemberAccess(_data, prop), call);
                            exprList.Add(_assign);
                        }
                    }
                }
                else
                {
                    // Nullable properties all go through BinaryFileUtility readers, each of which
                    // must mirror the WriteNullable overload for the same type. A Nullable<T> of a
                    // non-primitive struct matches no case and is skipped.
                    switch (typeCode)
                    {
                        case TypeCode.Boolean: method = tBinaryFieldsUtility.GetMethod("ReadNullableBool", new Type[] { tBinaryReader }); break;
                        case TypeCode.Byte: method = tBinaryFieldsUtility.GetMethod("ReadNullableByte", new Type[] { tBinaryReader }); break;
                        case TypeCode.DateTime: method = tBinaryFieldsUtility.GetMethod("ReadNullableDateTime", new Type[] { tBinaryReader }); break;
                        // Note: we don't handle DateTimeOffset
                        case TypeCode.Decimal: method = tBinaryFieldsUtility.GetMethod("ReadNullableDecimal", new Type[] { tBinaryReader }); break;
                        case TypeCode.Double: method = tBinaryFieldsUtility.GetMethod("ReadNullableDouble", new Type[] { tBinaryReader }); break;
                        case TypeCode.Int16: method = tBinaryFieldsUtility.GetMethod("ReadNullableShort", new Type[] { tBinaryReader }); break;
                        case TypeCode.Int32: method = tBinaryFieldsUtility.GetMethod("ReadNullableInt", new Type[] { tBinaryReader }); break;
                        case TypeCode.Int64: method = tBinaryFieldsUtility.GetMethod("ReadNullableLong", new Type[] { tBinaryReader }); break;
                        case TypeCode.SByte: method = tBinaryFieldsUtility.GetMethod("ReadNullableSByte", new Type[] { tBinaryReader }); break;
                        case TypeCode.Single: method = tBinaryFieldsUtility.GetMethod("ReadNullableFloat", new Type[] { tBinaryReader }); break;
                        case TypeCode.UInt16: method = tBinaryFieldsUtility.GetMethod("ReadNullableUShort", new Type[] { tBinaryReader }); break;
                        case TypeCode.UInt32: method = tBinaryFieldsUtility.GetMethod("ReadNullableUInt", new Type[] { tBinaryReader }); break;
                        case TypeCode.UInt64: method = tBinaryFieldsUtility.GetMethod("ReadNullableULong", new Type[] { tBinaryReader }); break;
                    }
                    if (null != method)
                    {
                        Expression call = Expression.Call(method, _r);
                        var _assign = Expression.Assign(Expression.MakeMemberAccess(_data, prop), call);
                        exprList.Add(_assign);
                    }
                }
            }

            // end of record
            exprList.Add(Expression.Call(tBinaryFieldsUtility.GetMethod("ReadEndOfRecord", new Type[] { tBinaryReader }), _r));

            // _data is the block's only variable, so it is scoped to a single call. The
            // ReadEndOfRecord call appended just above closes every record and pairs with
            // WriteEndOfRecord.
            BlockExpression _block = Expression.Block(new[] { _data }, exprList);
            // Compilation happens once per type; DataRead caches the resulting delegate.
            return Expression.Lambda<Action<object, BinaryReader>>(_block, _obj, _r).Compile();
        }

        /// <summary>
        /// Mirror of SetupDataRead: it compiles data = obj as S, one write per supported attributed
        /// property in the same sorted order, then BinaryFileUtility.WriteEndOfRecord(w). Every
        /// branch choice here, including the length variant, must match the reader's choice for the
        /// same property, or every later field is read from the wrong position.
        /// </summary>
        private static Action<object, BinaryWriter> SetupDataWrite<S>()
        {
            Type t = typeof(S);
            Type tBinaryFieldsUtility = typeof(BinaryFileUtility);
            Type tBinaryWriter = typeof(BinaryWriter);

            // JSON serialize method
            MethodInfo methodJsonSerialize = typeof(DbBulkSerializer).GetMethod("SerializeJson", BindingFlags.Static | BindingFlags.NonPublic);

            // object obj, BinaryWriter w
            ParameterExpression _obj = Expression.Parameter(typeof(object), "obj");
            ParameterExpression _w = Expression.Parameter(tBinaryWriter, "w");
            ParameterExpression _data = Expression.Variable(t, "data");

            // S data = obj as S, generate a block of expressions to write values of obj of type S
            var exprList = new List<Expression> { Expression.Assign(_data, Expression.TypeAs(_obj, t)) };

            // loop through the properties of S - only processing DbBulkMemberAttribute decorated properties
            foreach (var (prop, attProp) in GetPropertiesWithDbBulkMemberAttribute(t))
            {
                // property, e.g. _data.DataID
                string name = GetName((prop, attProp));
                Type type = prop.PropertyType;
                // get the underlying type if it's nullable
                Type typeCore = Nullable.GetUnderlyingType(type);
                bool isNullable = typeCore != null;
                if (!isNullable)
                    typeCore = type;
                MethodInfo method = null;
                int maxStrLenToUse = attProp.MaxLengthToUse;
                var typeCode = Type.GetTypeCode(typeCore);
                if (!isNullable)
                {
                    if (typeCode == TypeCode.DateTime)
                    {   // special handling for DateTime since DateTimeUtility can specify CH type
                        // Bound by exact signature to the (BinaryWriter, DateTime) overload, so
                        // all DateTime encoding is decided inside BinaryFileUtility.
                        method = tBinaryFieldsUtility.GetMethod("WriteDateTime", new Type[] { tBinaryWriter, typeof(DateTime) });
                        Expression call = Expression.Call(method, _w, Expression.MakeMemberAccess(_data, prop));
                        exprList.Add(call);
                    }
                    else if (typeCode == TypeCode.String)
                    {   // BinaryFileUtility.WriteVarString{1,2,4}(w, _data.Name)
                        // Uses the same thresholds as the reader: a MaxLengthToUse of 0 to 255
                        // gives WriteVarString1, 256 to 65535 gives 2, and anything larger gives
                        // 4.
                        method = tBinaryFieldsUtility.GetMethod($"WriteVarString{(maxStrLenToUse > 65535 ? 4 : maxStrLenToUse > 255 ? 2 : 1)}", new Type[] { tBinaryWriter, typeof(string) });
                        Expression call = Expression.Call(method, _w, Expression.MakeMemberAccess(_data, prop));
                        exprList.Add(call);
                    }
                    else if (typeCore == typeof(byte[]))
                    {
                        // BinaryFileUtility.WriteVarBinary{1,2,4}(w, _data.ByteStream)
                        method = tBinaryFieldsUtility.GetMethod($"WriteVarBinary{(maxStrLenToUse > 65535 ? 4 : maxStrLenToUse > 255 ? 2 : 1)}", new Type[] { tBinaryWriter, typeof(byte[]) });
                        // Tested before the container branch because byte[] also has
                        // TypeCode.Object.
                        var _assign = Expression.Call(method, _w, Expression.MakeMemberAccess(_data, prop));
                        exprList.Add(_assign);
                    }
                    // handle container
                    else if (attProp.IsContainer && typeCode == TypeCode.Object)
                    {
                        // convert generic object to a JSON string
                        // var str = SerializeJson(_data.TimeoutsByNode);

                        Expression call = Expression.Call(methodJsonSerialize, Expression.MakeMemberAccess(_data, prop));
                        // The JSON text is produced inside the compiled delegate on every write. A
                        // MaxLengthToUse of 0 uses the 4 variant, matching the reader's choice.
                        int nLenPrefix = (maxStrLenToUse == 0 || maxStrLenToUse > 65535) ? 4 : (maxStrLenToUse > 255 ? 2 : 1);
                        method = tBinaryFieldsUtility.GetMethod($"WriteVarString{nLenPrefix}", new Type[] { tBinaryWriter, typeof(string) });
                        var _assign = Expression.Call(method, _w, call);
                        exprList.Add(_assign);
                    }
                    else
                    {
                        // The exact-type lookup picks the matching BinaryWriter.Write overload;
                        // for example, typeof(short) selects Write(short) rather than a widened
                        // int.
                        switch (typeCode)
                        {
                            case TypeCode.Boolean: method = tBinaryWriter.GetMethod("Write", new Type[] { typeof(bool) }); break;
                            case TypeCode.Byte: method = tBinaryWriter.GetMethod("Write", new Type[] { typeof(byte) }); break;
                            // Note: we don't handle DateTimeOffset
                            case TypeCode.Decimal: method = tBinaryWriter.GetMethod("Write", new Type[] { typeof(decimal) }); break;
                            case TypeCode.Double: method = tBinaryWriter.GetMethod("Write", new Type[] { typeof(double) }); break;
                            case TypeCode.Int16: method = tBinaryWriter.GetMethod("Write", new Type[] { typeof(short) }); break;
                            case TypeCode.Int32: method = tBinaryWriter.GetMethod("Write", new Type[] { typeof(int) }); break;
                            case TypeCode.Int64: method = tBinaryWriter.GetMethod("Write", new Type[] { typeof(long) }); break;
                            case TypeCode.SByte: method = tBinaryWriter.GetMethod("Write", new Type[] { typeof(sbyte) }); break;
                            case TypeCode.Single: method = tBinaryWriter.GetMethod("Write", new Type[] { typeof(float) }); break;
                            case TypeCode.UInt16: method = tBinaryWriter.GetMethod("Write", new Type[] { typeof(ushort) }); break;
                            case TypeCode.UInt32: method = tBinaryWriter.GetMethod("Write", new Type[] { typeof(uint) }); break;
                            case TypeCode.UInt64: method = tBinaryWriter.GetMethod("Write", new Type[] { typeof(ulong) }); break;
                        }
                        if (null != method)
                        {   // w.Write(_data.Complex1);
                            Expression call = Expression.Call(_w, method, Expression.MakeMemberAccess(_data, prop));
                            exprList.Add(call);
                        }
                    }
                }
                else
                {
                    // Every nullable case binds an overload with the same name, WriteNullable,
                    // told apart only by its Nullable<T> parameter type. Supporting a new type
                    // needs both such an overload and the matching ReadNullable reader.
                    switch (typeCode)
                    {
                        case TypeCode.Boolean: method = tBinaryFieldsUtility.GetMethod("WriteNullable", new Type[] { tBinaryWriter, typeof(bool?) }); break;
                        case TypeCode.Byte: method = tBinaryFieldsUtility.GetMethod("WriteNullable", new Type[] { tBinaryWriter, typeof(byte?) }); break;
                        // special handling for DateTime since DateTimeUtility can specify CH type
                        case TypeCode.DateTime: method = tBinaryFieldsUtility.GetMethod("WriteNullable", new Type[] { tBinaryWriter, typeof(DateTime?) }); break;
                        // Note: we don't handle DateTimeOffset
                        case TypeCode.Decimal: method = tBinaryFieldsUtility.GetMethod("WriteNullable", new Type[] { tBinaryWriter, typeof(decimal?) }); break;
                        case TypeCode.Double: method = tBinaryFieldsUtility.GetMethod("WriteNullable", new Type[] { tBinaryWriter, typeof(double?) }); break;
                        case TypeCode.Int16: method = tBinaryFieldsUtility.GetMethod("WriteNullable", new Type[] { tBinaryWriter, typeof(short?) }); break;
                        case TypeCode.Int32: method = tBinaryFieldsUtility.GetMethod("WriteNullable", new Type[] { tBinaryWriter, typeof(int?) }); break;
                        case TypeCode.Int64: method = tBinaryFieldsUtility.GetMethod("WriteNullable", new Type[] { tBinaryWriter, typeof(long?) }); break;
                        case TypeCode.SByte: method = tBinaryFieldsUtility.GetMethod("WriteNullable", new Type[] { tBinaryWriter, typeof(sbyte?) }); break;
                        case TypeCode.Single: method = tBinaryFieldsUtility.GetMethod("WriteNullable", new Type[] { tBinaryWriter, typeof(float?) }); break;
                        case TypeCode.UInt16: method = tBinaryFieldsUtility.GetMethod("WriteNullable", new Type[] { tBinaryWriter, typeof(ushort?) }); break;
                        case TypeCode.UInt32: method = tBinaryFieldsUtility.GetMethod("WriteNullable", new Type[] { tBinaryWriter, typeof(uint?) }); break;
                        case TypeCode.UInt64: method = tBinaryFieldsUtility.GetMethod("WriteNullable", new Type[] { tBinaryWriter, typeof(ulong?) }); break;
                    }
                    if (null != method)
                    {   // BinaryFileUtility.WriteNullable(w, _data.Complex1)
                        Expression call = Expression.Call(method, _w, Expression.MakeMemberAccess(_data, prop));
                        exprList.Add(call);
                    }
                }
            }

            // end of record
            exprList.Add(Expression.Call(tBinaryFieldsUtility.GetMethod("WriteEndOfRecord", new Type[] { tBinaryWriter }), _w));

            // As in the reader, the block is compiled once per type and DataWrite caches the
            // result.
            BlockExpression _block = Expression.Block(new[] { _data }, exprList);
            return Expression.Lambda<Action<object, BinaryWriter>>(_block, _obj, _w).Compile();
        }

        /// <summary>
        /// Compiles a lambda that constructs a DataField for each attributed property, in the same
        /// sorted order, and passes it to dbBulk.AddField, so the field list follows the binary
        /// column order. Properties that map to no DataType add nothing, mirroring the skips in the
        /// read and write builders.
        /// </summary>
        private static Action<DbBulk> SetupPrepareControlFile<S>()
        {
            Type t = typeof(S);
            Type tDbBulk = typeof(DbBulk);
            Type tField = typeof(DataField);

            ParameterExpression _dbBulk = Expression.Parameter(tDbBulk, "dbBulk");
            // One local is reused for every field: each new DataField is assigned to it and handed
            // to AddField before the next one overwrites it.
            ParameterExpression _field = Expression.Variable(tField, "field");

            // Seven-argument constructor: name, DataType, flags, update type, key flag, a further
            // bool that is always passed false here, and a maximum length. Strings, binary and
            // containers use it, while numeric and DateTime fields use the shorter constructor
            // below.
            var ctorNamePending = tField.GetConstructor(new Type[] { typeof(string), typeof(DataType), typeof(DataField.ModifyFlags), typeof(DataField.UpdateType), typeof(bool), typeof(bool), typeof(int) });

            var exprList = new List<Expression>();

            // loop through the properties of S - only processing DbBulkMemberAttribute decorated properties
            foreach (var (prop, attProp) in GetPropertiesWithDbBulkMemberAttribute(t))
            {
                // property, e.g. _data.DataID
                string name = GetName((prop, attProp));
                var type = prop.PropertyType;
                // get the underlying type if it's nullable
                Type typeCore = Nullable.GetUnderlyingType(type);
                bool isNullable = typeCore != null;
                if (!isNullable)
                    typeCore = type;
                // can't set the expression constant due to different ctors
                Expression _expr = null;
                int maxLengthToUse = attProp.MaxLengthToUse;
                Expression _fieldType = null;
                var typeCode = Type.GetTypeCode(typeCore);
                switch (typeCode)
                {
                    // byte[] and other reference types report TypeCode.Object. Only byte[] and
                    // IsContainer properties produce a field; any other object property is
                    // skipped.
                    case TypeCode.Object:
                        if (typeCore == typeof(byte[]))
                        {
                            // A binary field keeps MaxLengthToUse as given, including 0.
                            _expr = Expression.New(ctorNamePending, Expression.Constant(name), Expression.Constant(DataType.Binary), Expression.Constant(attProp.ModifyFlags), Expression.Constant(attProp.UpdateType), Expression.Constant(attProp.IsKey), Expression.Constant(false), Expression.Constant(maxLengthToUse));
                        }
                        else if (attProp.IsContainer)
                        {   // take JSON as a string
                            // An unset length of 0 on a container becomes int.MaxValue, which
                            // lines up with the 4 variant the reader and writer choose for 0.
                            if (maxLengthToUse == 0)
                                maxLengthToUse = int.MaxValue;
                            _expr = Expression.New(ctorNamePending, Expression.Constant(name), Expression.Constant(DataType.StringContainer), Expression.Constant(attProp.ModifyFlags), Expression.Constant(attProp.UpdateType), Expression.Constant(attProp.IsKey), Expression.Constant(false), Expression.Constant(maxLengthToUse));
                        }
                        break;
                    case TypeCode.String:
                        // A string property marked IsContainer is declared as DataType.Container.
                        // Its value is still written and read by the plain string branches, with
                        // no JSON conversion.
                        _expr = Expression.New(ctorNamePending, Expression.Constant(name), Expression.Constant(attProp.IsContainer ? DataType.Container : DataType.StringStandard), Expression.Constant(attProp.ModifyFlags), Expression.Constant(attProp.UpdateType), Expression.Constant(attProp.IsKey), Expression.Constant(false), Expression.Constant(maxLengthToUse));
                        break;
                    default:
                        // The nullable and non-nullable forms of a primitive share a type code and
                        // are told apart by isNullable: int? gives NullableInt32 and int gives
                        // Int32.
                        switch (typeCode)
                        {
                            case TypeCode.Boolean: _fieldType = Expression.Constant(isNullable ? DataType.NullableBoolean : DataType.Boolean); break;
                            case TypeCode.Byte: _fieldType = Expression.Constant(isNullable ? DataType.NullableByte : DataType.Byte); break;
                            case TypeCode.DateTime: _fieldType = Expression.Constant(isNullable ? DataType.NullableDateTime : DataType.DateTime); break;
                            case TypeCode.Decimal: _fieldType = Expression.Constant(isNullable ? DataType.NullableDecimal : DataType.Decimal); break;
                            case TypeCode.Double: _fieldType = Expression.Constant(isNullable ? DataType.NullableDouble : DataType.Double); break;
                            case TypeCode.Int16: _fieldType = Expression.Constant(isNullable ? DataType.NullableInt16 : DataType.Int16); break;
                            case TypeCode.Int32: _fieldType = Expression.Constant(isNullable ? DataType.NullableInt32 : DataType.Int32); break;
                            case TypeCode.Int64: _fieldType = Expression.Constant(isNullable ? DataType.NullableInt64 : DataType.Int64); break;
                            case TypeCode.Single: _fieldType = Expression.Constant(isNullable ? DataType.NullableFloat : DataType.Float); break;
                            case TypeCode.SByte: _fieldType = Expression.Constant(isNullable ? DataType.NullableSByte : DataType.SByte); break;
                            case TypeCode.UInt16: _fieldType = Expression.Constant(isNullable ? DataType.NullableUInt16 : DataType.UInt16); break;
                            case TypeCode.UInt32: _fieldType = Expression.Constant(isNullable ? DataType.NullableUInt32 : DataType.UInt32); break;
                            case TypeCode.UInt64: _fieldType = Expression.Constant(isNullable ? DataType.NullableUInt64 : DataType.UInt64); break;
                        }
                        if (null != _fieldType)
                        {
                            // This shorter constructor omits the extra flag and the length,
                            // because these types have a fixed size.
                            var ctorNameStandard = tField.GetConstructor(new Type[] { typeof(string), typeof(DataType), typeof(DataField.ModifyFlags), typeof(DataField.UpdateType), typeof(bool) });
                            _expr = Expression.New(ctorNameStandard, Expression.Constant(name), _fieldType, Expression.Constant(attProp.ModifyFlags), Expression.Constant(attProp.UpdateType), Expression.Constant(attProp.IsKey));
                        }
                        break;
                }

                if (null != _expr)
                {
                    // field = new DataField(name, dataType, ...)
                    var _assign = Expression.Assign(_field, _expr);
                    exprList.Add(_assign);


                    // dbBulk.AddField(field)
                    var methodAddField = tDbBulk.GetMethod("AddField", new Type[] { typeof(DataField) });
                    // AddField is resolved by its DataField parameter and called on the lambda's
                    // dbBulk argument.
                    var _call = Expression.Call(_dbBulk, methodAddField, _field);
                    exprList.Add(_call);
                }
            }

            // Only _field is declared, so the block holds just the construction and AddField
            // pairs.
            var _block = Expression.Block(new[] { _field }, exprList);
            // Compilation happens once per type; PrepareControlFile caches the resulting delegate.
            return Expression.Lambda<Action<DbBulk>>(_block, _dbBulk).Compile();
        }

        #endregion

        /// <summary>
        /// Adds the DataFields for type to dbBulk through the cached delegate, then applies the
        /// per-database adjustment and finally the caller's hook. Because actionAdditionalSetup
        /// runs last, it sees every field already added and can change SkipSelectCheck again.
        /// </summary>
        public static void PrepareControlFile(Type type, DbBulk dbBulk, Interfaces.Core.DatabaseKind dbKind = Interfaces.Core.DatabaseKind.ClickHouse, Action<DbBulk> actionAdditionalSetup = null)
        {
            Action<DbBulk> actionPrepareControlFile = _dictionaryActionsPrepareControlFile.GetOrAdd(type, t => InitializePrepareControlFile(t));
            actionPrepareControlFile(dbBulk);

            // Only the ClickHouse kind, which is the default, sets SkipSelectCheck. For other
            // kinds the flag keeps whatever value dbBulk already had.
            if (dbKind == Interfaces.Core.DatabaseKind.ClickHouse)
                dbBulk.SkipSelectCheck = true;

            // any additional setup
            if (null != actionAdditionalSetup)
                actionAdditionalSetup(dbBulk);
        }

        /// <summary>
        /// Returns null for a null container rather than the text "null". Otherwise it produces
        /// compact JSON under the ClickHouse settings, so empty strings, empty collections and
        /// default-valued members inside the object are omitted.
        /// </summary>
        private static string SerializeJson(object obj)
        {
            if (null == obj) return null;

            return JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None, ClickHouseJsonSerializerSettings);
        }

        /// <summary>
        /// Inverse of SerializeJson. A null or empty string read from the record gives a null
        /// property rather than an empty instance. Members absent from the JSON keep whatever
        /// values the new object's constructor gave them.
        /// </summary>
        private static T DeserializeJson<T>(string str) where T : class
        {
            if (string.IsNullOrEmpty(str)) return default(T);

            return JsonConvert.DeserializeObject<T>(str, ClickHouseJsonSerializerSettings);
        }
    }
}
