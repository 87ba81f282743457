/*
 * Fills the members of an object that carry an AutoMemberAttribute with random values, recursing
 * into strings, arrays, lists, other collections, dictionaries, value tuples, enums, numbers,
 * dates and time spans. Randomize walks the members from ReflectionUtility.GetMembers and hands
 * each to RandomizeMember, which builds a dotted name such as "TypeName.Member" that keys lookups
 * in the optional parameters dictionary passed to RandomizeUtility. A version property for each
 * type is found once and cached in static concurrent dictionaries. A member whose attribute
 * Version is above the object's current version gets its type's default value instead of a random
 * one.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;

using TypeCode = System.TypeCode;

namespace MivoRia.Common.Core.Randomize
{
    public static class AutoRandomizeUtility
    {
        #region Public methods

        /// <summary>
        /// Caches, for the given type, a compiled getter that reads the version byte from a boxed
        /// instance, together with the property itself. A null property, or a getter that is not
        /// public or is static, stores a null function, which GetVersion reads as version 0.
        /// Registering a type here first means the property search in PopulateVersionFunction never
        /// runs for it.
        /// </summary>
        public static void RegisterVersionProperty(Type type, PropertyInfo versionProperty)
        {
            var versionGetMethod = versionProperty?.GetGetMethod();

            Func<object, byte> func = null;

            if (true == versionGetMethod?.IsPublic && false == versionGetMethod.IsStatic)
            {
                // Value types need an unboxing Convert, while reference types use TypeAs.
                // Compiling once spares a reflection Invoke on every later GetVersion call.
                ParameterExpression objectParameter = Expression.Parameter(typeof(object), "instance");
                Expression convertedInstance =
                    type.IsValueType ?
                        (Expression)Expression.Convert(objectParameter, type)
                      : Expression.TypeAs(objectParameter, type);

                Expression callExpression = Expression.Call(convertedInstance, versionGetMethod);

                func = Expression.Lambda<Func<object, byte>>(callExpression, objectParameter).Compile();
            }

            // Both entries are written even when null, so later lookups hit the cache instead of
            // scanning the type again.
            _dictionaryVersionFunc[type] = func;
            _dictionaryPropertyInfo[type] = versionProperty;
        }

        public static object GetDefaultValue(Type type)
        {
            // Boxes one default per type, for example 0 for typeof(int) and null for any class,
            // and reuses it on later calls.
            return _dictionaryDefaultValue.GetOrAdd(type, t => t.IsValueType ? Activator.CreateInstance(t) : null);
        }

        /// <summary>
        /// parent must not be null because its runtime type drives every lookup.
        /// </summary>
        public static void Randomize(object parent, IDictionary<string, RandomizeParameter> parameters = null)
        {
            var parentType = parent.GetType();

            PropertyInfo versionProperty = GetVersionProperty(parent);

            bool wrapped = false;
            List<(ReflectionMemberInfo, AutoMemberAttribute, AutoMemberAttribute[])> unwrapped = null;

            if (null != parameters && null != versionProperty)
            {
                // The key is the C# name of the parent's type, a dot, and the version property's
                // name, which matches the names RandomizeMember builds for that property.
                var key = $"{parentType.GetCSharpTypeName(true)}.{versionProperty.Name}";

                // When the caller supplies a parameter for the version property, that property is
                // randomized first and the other members wait, so they are checked against the new
                // version.
                wrapped = parameters.ContainsKey(key);
            }

            unwrapped = wrapped ? new List<(ReflectionMemberInfo, AutoMemberAttribute, AutoMemberAttribute[])>() : null;

            var members = ReflectionUtility.GetMembers(parent);

            foreach (var member in members)
            {
                var allAttributes = member.GetCustomAttributes<AutoMemberAttribute>();
                // The main attribute is the first one whose RndName has no '$'. Attributes whose
                // RndName contains '$' describe counts, keys, values or tuple items of this member
                // and are passed down as children.
                var mainAttribute = Array.Find(allAttributes, a => a.RndName?.Contains('$') != true);

                // Members without such an attribute, or whose DoRandomize is not true, are left
                // unchanged.
                if (true != mainAttribute?.DoRandomize)
                {
                    continue;
                }

                // When nothing is wrapped, every member is randomized in the order GetMembers
                // returns them. When something is wrapped, only the version property runs in this
                // loop.
                if (false == wrapped || member.PropertyInfo == versionProperty)
                {
                    RandomizeMember(parent, member, mainAttribute, allAttributes, parameters, member.PropertyInfo == versionProperty);
                }
                else
                {
                    unwrapped.Add((member, mainAttribute, allAttributes));
                }
            }

            // A null list yields a null Count, and the comparison is then false, so this loop is
            // skipped when nothing was deferred.
            if (0 < unwrapped?.Count)
            {
                foreach (var (member, mainAttribute, childAttributes) in unwrapped)
                {
                    RandomizeMember(parent, member, mainAttribute, childAttributes, parameters, false);
                }
            }
        }

        /// <summary>
        /// For the version property the name uses the parent's runtime type, which keeps it equal
        /// to the key tested in Randomize. Other members use a public static ClassName field on the
        /// declaring type if one is present and not empty, and otherwise the declaring type's C#
        /// name. Inherited members therefore keep their base type's prefix.
        /// </summary>
        private static void RandomizeMember(object parent, ReflectionMemberInfo member, AutoMemberAttribute mainAttribute, AutoMemberAttribute[] childAttributes, IDictionary<string, RandomizeParameter> parameters, bool isVersion)
        {
            string parentName;

            if (true == isVersion)
            {
                parentName = parent.GetType().GetCSharpTypeName(true);
            }
            else
            {
                var classNameField = member.DeclaringType.GetField("ClassName", BindingFlags.Static | BindingFlags.Public);
                parentName = classNameField?.GetValue(null)?.ToString();
                
                if (string.IsNullOrEmpty(parentName))
                {
                    parentName = member.DeclaringType.GetCSharpTypeName(true);
                }
            }

            var result = RandomizeMember(member.MemberType,
                                         $"{parentName}.{member.Name}",
                                         mainAttribute,
                                         childAttributes,
                                         parameters,
                                         parent);

            // The result is assigned even when it is null or a default value, so any earlier value
            // is overwritten.
            member.SetValue(parent, result);
        }

        public const string CountSuffix = "$Count";
        public const string HasValueSuffix = "$HasValue";
        public const string KeySuffix = "$Key";
        public const string ValueSuffix = "$Value";

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// The cache is filled on first use for each runtime type. A type without a version
        /// property yields 0, so only attributes with Version 0 pass the check in RandomizeMember.
        /// </summary>
        private static byte GetVersion(object parentObject)
        {
            Func<object, byte> func;

            if (false == _dictionaryVersionFunc.TryGetValue(parentObject.GetType(), out func))
            {
                PopulateVersionFunction(parentObject);
                _dictionaryVersionFunc.TryGetValue(parentObject.GetType(), out func);
            }

            if (null == func)
            {
                return 0;
            }

            return func(parentObject);
        }

        private static PropertyInfo GetVersionProperty(object parentObject)
        {
            PropertyInfo versionProperty;

            if (false == _dictionaryPropertyInfo.TryGetValue(parentObject.GetType(), out versionProperty))
            {
                PopulateVersionFunction(parentObject);
                _dictionaryPropertyInfo.TryGetValue(parentObject.GetType(), out versionProperty);
            }

            return versionProperty;
        }

        /// <summary>
        /// Direct subclasses of the two versioned base types use their public Version property.
        /// Other types look only at public instance properties declared on the type itself, keeping
        /// byte properties whose name contains "Version" and whose getter is public. Those with an
        /// AutoMemberAttribute come first, then higher names: VersionA and VersionB, both without
        /// the attribute, give VersionB. When nothing matches, null is registered.
        /// </summary>
        private static void PopulateVersionFunction(object parentObject)
        {
            var type = parentObject.GetType();
            var baseType = type.BaseType;

            PropertyInfo versionProperty;

            if (baseType == typeof(BaseVersionedData) || baseType == typeof(BaseVersionedDataAutoMember))
            {
                versionProperty = type.GetProperty("Version", BindingFlags.Instance | BindingFlags.Public);
            }
            else
            {
                versionProperty = type.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public)
                    .Select(p =>
                    {
                        bool isCandidate = p.PropertyType == typeof(byte) && p.Name.Contains("Version") && p.GetGetMethod().IsPublic;
                        bool hasAttribute = false;

                        try
                        {
                            // If reading attributes throws, the property counts as having no
                            // attribute.
                            hasAttribute = isCandidate && null != p.GetCustomAttribute<AutoMemberAttribute>();
                        }
                        catch { }

                        return (IsCandidate: isCandidate, HasAttribute: hasAttribute, Property: p);
                    })
                    .Where(tuple => tuple.IsCandidate)
                    .OrderByDescending(tuple => tuple.HasAttribute)
                    .ThenByDescending(tuple => tuple.Property.Name)
                    .Select(tuple => tuple.Property)
                    .FirstOrDefault();
            }

            RegisterVersionProperty(type, versionProperty);
        }

        /// <summary>
        /// Checks are made in this order: the attribute is set up, then the version check, then the
        /// chance of null, then IRandomize types, then class types, then value tuples, then bool,
        /// then the numeric type codes.
        /// </summary>
        private static object RandomizeMember(Type type, string name, AutoMemberAttribute mainAttribute, AutoMemberAttribute[] childAttributes, IDictionary<string, RandomizeParameter> parameters, object parentObject)
        {
            var underlyingType = Nullable.GetUnderlyingType(type);
            var unNullableType = underlyingType ?? type;
            // Every class counts as nullable, including string and collections. Nullable<T> counts
            // too, but plain structs never do.
            bool nullable = ((null != underlyingType) || type.IsClass);

            // This is called before the version check and before any Rnd setting is read below.
            mainAttribute.SetupRandomization(name, type, parentObject);

            // Version 0 means the member is not versioned. With attribute Version 3 and object
            // version 2, the member gets its default value, for example null for a class or 0 for
            // an int.
            if (mainAttribute.Version > 0 && mainAttribute.Version > GetVersion(parentObject))
            {
                return GetDefaultValue(type);
            }

            // The chance is keyed by the name plus "$HasValue", for example "Foo.Bar$HasValue",
            // and uses RndHasValuePercentage. A false draw makes the member null.
            if (nullable && false == RandomizeUtility.RandomBoolean(parameters, new BooleanRandomizeParameter(name + HasValueSuffix, mainAttribute.RndHasValuePercentage)))
            {
                return null;
            }

            // The type is created with its parameterless constructor, and its Randomize overload
            // that takes only the parameters dictionary is found by reflection and invoked. The
            // type fills its own contents, and this member's Rnd settings are not used beyond the
            // null chance.
            if (typeof(IRandomize).IsAssignableFrom(type))
            {
                var randomizable = Activator.CreateInstance(type) as IRandomize;

                var methodInfo = Array.Find(type.GetMethods(),
                    mi =>
                    {
                        if (mi.Name != nameof(IRandomize.Randomize))
                        {
                            return false;
                        }

                        var methodParameters = mi.GetParameters();

                        return
                            methodParameters.Length == 1
                            && methodParameters[0].ParameterType == typeof(IDictionary<string, RandomizeParameter>);
                    });

                methodInfo.Invoke(randomizable, new object[] { parameters });

                return randomizable;
            }

            RandomizeParameter param;

            if (type.IsClass)
            {
                // Strings are chosen in this order: an explicit list of values, then a set of
                // allowed characters with RndMinCount to RndMaxCount length, then an alphanumeric
                // string for None, Lower or Upper case, and otherwise an English-text string.
                if (type == typeof(string))
                {
                    if (null != mainAttribute.RndStringValues)
                    {
                        param = new RandomizeParameter(name, mainAttribute.RndStringValues);
                    }
                    else if (null != mainAttribute.RndAllowedCharacters)
                    {
                        param = new RandomizeParameter(name, mainAttribute.RndAllowedCharacters, mainAttribute.RndMinCount, mainAttribute.RndMaxCount);
                    }
                    else if (RandomizeStringCase.None == mainAttribute.RndString ||
                             RandomizeStringCase.Lower == mainAttribute.RndString ||
                             RandomizeStringCase.Upper == mainAttribute.RndString)
                    {
                        param = new AlphaNumericStringRandomizeParameter(name, mainAttribute.RndString, mainAttribute.RndMinCount, mainAttribute.RndMaxCount);
                    }
                    else
                    {
                        param = new EnglishStringRandomizeParameter(name, mainAttribute.RndString, mainAttribute.RndMinCount, mainAttribute.RndMaxCount);
                    }

                    return RandomizeUtility.RandomString(parameters, param);
                }

                if (type == typeof(IPAddress))
                {
                    // IP addresses ignore both the parameters and the attribute settings.
                    return RandomizeUtility.RandomIPAddress(false);
                }

                var isList = typeof(IList).IsAssignableFrom(type);

                // A type counts as a collection if it is an array, an IList, or has one generic
                // argument whose generic definition closed over object is assignable to
                // ICollection<object>. HashSet<T> passes that last test.
                if (type.IsArray ||
                    isList ||
                    (1 == type.GenericTypeArguments.Length &&
                    typeof(ICollection<>).MakeGenericType(typeof(object)).IsAssignableFrom(type.GetGenericTypeDefinition().MakeGenericType(typeof(object)))))
                {
                    // Elements are keyed by the attribute's RndName plus "$Value", not by the
                    // dotted member name. The same name is used to find their child attribute,
                    // with an empty attribute as the fallback.
                    var rndName = string.Concat(mainAttribute.RndName, AutoRandomizeUtility.ValueSuffix);

                    var valueAttribute = FindChildAttribute(rndName, childAttributes) ?? new AutoMemberAttribute();
                    var countAttribute = FindChildAttribute(mainAttribute.RndName + AutoRandomizeUtility.CountSuffix, childAttributes);

                    // A "$Count" child attribute sends the count through this method as an int.
                    // Otherwise an RndFixedCount above 0 gives a one-value list, for example 4.
                    // Without either, the count is drawn from RndMinCount to RndMaxCount under the
                    // member name plus "$Count".
                    int count = 
                        null != countAttribute
                        ?
                            Convert.ToInt32(RandomizeMember(typeof(int), mainAttribute.RndName + AutoRandomizeUtility.CountSuffix, countAttribute, childAttributes, parameters, parentObject))
                        : RandomizeUtility.RandomInt(parameters,
                            mainAttribute.RndFixedCount > 0
                            ? new RandomizeParameter(name + AutoRandomizeUtility.CountSuffix, new long[] { mainAttribute.RndFixedCount })
                            : new RandomizeParameter(name + AutoRandomizeUtility.CountSuffix, (long)mainAttribute.RndMinCount, (long)mainAttribute.RndMaxCount));

                    if (type.IsArray)
                    {
                        var elementType = type.GetElementType();

                        // Passing count to CreateInstance for an array type makes an array of
                        // exactly that length.
                        var arr = Activator.CreateInstance(type, count) as Array;

                        for (int i = 0; i < count; ++i)
                        {
                            arr.SetValue(RandomizeMember(elementType, rndName, valueAttribute, childAttributes, parameters, parentObject), i);
                        }

                        return arr;
                    }

                    if (true == isList)
                    {
                        var elementType = type.GenericTypeArguments[0];

                        var list = Activator.CreateInstance(type) as IList;

                        for (int i = 0; i < count; ++i)
                        {
                            list.Add(RandomizeMember(elementType, rndName, valueAttribute, childAttributes, parameters, parentObject));
                        }

                        return list;
                    }
                    else
                    {
                        var collection = Activator.CreateInstance(type);

                        var elementType = type.GenericTypeArguments[0];

                        // Add is looked up by name on the concrete collection type and called once
                        // per element.
                        var methodInfoAdd = type.GetMethod("Add");

                        for (int i = 0; i < count; ++i)
                        {
                            methodInfoAdd.Invoke(collection, new[] { RandomizeMember(elementType, rndName, valueAttribute, childAttributes, parameters, parentObject) });
                        }

                        return collection;
                    }
                }

                // Dictionaries take their keys and values from the "$Key" and "$Value" child
                // attributes, with empty attributes as the fallback, and their count works the
                // same way as for collections.
                if (typeof(IDictionary).IsAssignableFrom(type))
                {
                    var keyType = type.GenericTypeArguments[0];
                    var valueType = type.GenericTypeArguments[1];

                    var keyName = mainAttribute.RndName + AutoRandomizeUtility.KeySuffix;
                    var valueName = mainAttribute.RndName + AutoRandomizeUtility.ValueSuffix;

                    var keyAttribute = FindChildAttribute(keyName, childAttributes) ?? new AutoMemberAttribute();
                    var valueAttribute = FindChildAttribute(valueName, childAttributes) ?? new AutoMemberAttribute();

                    var countAttribute = FindChildAttribute(mainAttribute.RndName + AutoRandomizeUtility.CountSuffix, childAttributes);

                    var dictionary = Activator.CreateInstance(type) as IDictionary;

                    int count =
                        (null != countAttribute) ? 
                            Convert.ToInt32(RandomizeMember(typeof(int), mainAttribute.RndName + AutoRandomizeUtility.CountSuffix, countAttribute, childAttributes, parameters, parentObject))
                        : RandomizeUtility.RandomInt(parameters,
                            mainAttribute.RndFixedCount > 0
                            ? new RandomizeParameter(name + AutoRandomizeUtility.CountSuffix, new long[] { mainAttribute.RndFixedCount })
                            : new RandomizeParameter(name + AutoRandomizeUtility.CountSuffix, (long)mainAttribute.RndMinCount, (long)mainAttribute.RndMaxCount));

                    // When the value type implements IKey, each value's own Key property supplies
                    // its dictionary key.
                    var keyProperty = typeof(IKey).IsAssignableFrom(valueType) ? valueType.GetProperty(nameof(IKey.Key), BindingFlags.Instance | BindingFlags.Public) : null;

                    // Random keys are never drawn as null, because the IDictionary indexer would
                    // reject a null key. This sets the value on the found child attribute itself,
                    // so later uses of that instance keep 100.
                    keyAttribute.RndHasValuePercentage = 100;

                    for (int i = 0; i < count; ++i)
                    {
                        var valueObj = RandomizeMember(valueType, valueName, valueAttribute, childAttributes, parameters, parentObject);

                        if (null != keyProperty && null != valueObj)
                        {
                            var keyObj = keyProperty.GetValue(valueObj);

                            // If storing under the value's own key throws, the loop falls through
                            // and draws a random key instead. Either path writes through the
                            // indexer, so a repeated key replaces the earlier entry, and the
                            // dictionary can end up with fewer than count entries.
                            try
                            {
                                dictionary[keyObj] = valueObj;

                                continue;
                            }
                            catch { }
                        }

                        var arbitraryKeyObj = RandomizeMember(keyType, keyName, keyAttribute, childAttributes, parameters, parentObject);

                        dictionary[arbitraryKeyObj] = valueObj;
                    }

                    return dictionary;
                }

                // Any other class type is rejected.
                throw new NotImplementedException($"Randomization for type {type.Name} has not been implemented.");
            }

            object tupleObject;

            // The check runs on the type without Nullable, so a nullable tuple such as (int,
            // string)? is handled too.
            if (true == TryHandleValueTuple(unNullableType, mainAttribute, childAttributes, parameters, parentObject, out tupleObject))
            {
                return tupleObject;
            }

            if (unNullableType == typeof(bool))
            {
                param = new BooleanRandomizeParameter(name, mainAttribute.RndBoolPercentage);

                return RandomizeUtility.RandomBoolean(parameters, param);
            }

            // These settings serve every numeric branch below: either the RndDoubleValues list or
            // the range from RndMinValue to RndMaxValue.
            if (null != mainAttribute.RndDoubleValues)
            {
                param = new RandomizeParameter(name, mainAttribute.RndDoubleValues);
            }
            else
            {
                param = new RandomizeParameter(name, mainAttribute.RndMinValue, mainAttribute.RndMaxValue);
            }

            object result;

            var typeCode = Type.GetTypeCode(unNullableType);

            // Enums report the type code of their underlying type, so an int-backed enum is drawn
            // as Int32 and converted back further down.
            switch (typeCode)
            {
                case TypeCode.Byte:
                    {
                        result = RandomizeUtility.RandomByte(parameters, param);
                        break;
                    }
                case TypeCode.Char:
                    {
                        // Chars are drawn as a short within the same range and then cast.
                        result = (char)RandomizeUtility.RandomShort(parameters, param);
                        break;
                    }
                case TypeCode.DateTime:
                    {
                        // The random int counts minutes before the current UTC time. A draw of 90
                        // gives 90 minutes ago, and a negative draw gives a future time.
                        result = DateTime.UtcNow.AddMinutes(-RandomizeUtility.RandomInt(parameters, param));
                        break;
                    }
                case TypeCode.Double:
                    {
                        result = RandomizeUtility.RandomDouble(parameters, param);
                        break;
                    }
                case TypeCode.Int16:
                    {
                        result = RandomizeUtility.RandomShort(parameters, param);
                        break;
                    }
                case TypeCode.Int32:
                    {
                        result = RandomizeUtility.RandomInt(parameters, param);
                        break;
                    }
                case TypeCode.Int64:
                    {
                        result = RandomizeUtility.RandomLong(parameters, param);
                        break;
                    }
                case TypeCode.SByte:
                    {
                        result = RandomizeUtility.RandomSByte(parameters, param);
                        break;
                    }
                case TypeCode.Single:
                    {
                        result = RandomizeUtility.RandomFloat(parameters, param);
                        break;
                    }
                case TypeCode.UInt16:
                    {
                        result = RandomizeUtility.RandomUShort(parameters, param);
                        break;
                    }
                case TypeCode.UInt32:
                    {
                        result = RandomizeUtility.RandomUInt(parameters, param);
                        break;
                    }
                case TypeCode.UInt64:
                    {
                        result = RandomizeUtility.RandomULong(parameters, param);
                        break;
                    }
                default:
                    {
                        if (typeof(TimeSpan) == unNullableType)
                        {
                            // The draw becomes the minutes of the TimeSpan, with hours and seconds
                            // set to 0.
                            result = new TimeSpan(0, RandomizeUtility.RandomInt(parameters, param), 0);
                        }
                        else if (typeof(IPAddressStruct) == unNullableType)
                        {
                            result = RandomizeUtility.RandomIPAddressStruct(false);
                        }
                        else
                        {
                            throw new NotImplementedException($"Randomization for type {type.Name} has not been implemented.");
                        }

                        break;
                    }
            }

            if (null == result)
            {
                return null;
            }

            if (unNullableType.IsEnum)
            {
                // This turns the numeric draw into the enum member with that value.
                return Enum.ToObject(unNullableType, result);
            }

            return result;
        }

        /// <summary>
        /// First looks for an exact RndName match. If none is found and the name has a '$' after
        /// its first character, it retries with the part from that '$' onward, so "Items$Value" can
        /// fall back to a shared "$Value" attribute.
        /// </summary>
        private static AutoMemberAttribute FindChildAttribute(string rndName, AutoMemberAttribute[] childAttributes)
        {
            var found = Array.Find(childAttributes, a => a.RndName == rndName);

            if (null != found)
            {
                return found;
            }

            int indexOfCurrency = rndName.IndexOf('$');

            if (indexOfCurrency > 0)
            {
                rndName = rndName.Substring(indexOfCurrency);

                found = Array.Find(childAttributes, a => a.RndName == rndName);

                if (null != found)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches types by their "ValueTuple`" name prefix. It creates a default tuple and fills
        /// each public field whose name starts with "Item" by recursing with names such as
        /// RndName$Item1.
        /// </summary>
        private static bool TryHandleValueTuple(Type type, AutoMemberAttribute mainAttribute, AutoMemberAttribute[] childAttributes, IDictionary<string, RandomizeParameter> parameters, object parentObject, out object tupleValue)
        {
            tupleValue = null;

            if (false == type.Name.StartsWith("ValueTuple`"))
            {
                return false;
            }

            tupleValue = Activator.CreateInstance(type);

            var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => f.Name.StartsWith("Item"));

            foreach (var field in fields)
            {
                var name = mainAttribute.RndName + "$" + field.Name;

                var attribute = FindChildAttribute(name, childAttributes) ?? new AutoMemberAttribute();

                var valueObject = RandomizeMember(field.FieldType, name, attribute, childAttributes, parameters, parentObject);

                // SetValue changes the boxed tuple held in tupleValue, which is the object
                // returned, so the filled fields are kept.
                field.SetValue(tupleValue, valueObject);
            }

            return true;
        }
        #endregion Private methods

        #region Private fields

        /// <summary>
        /// These caches are shared by all threads and are keyed by runtime type. Entries are only
        /// added or replaced and never removed.
        /// </summary>
        private static ConcurrentDictionary<Type, object> _dictionaryDefaultValue = new ConcurrentDictionary<Type, object>();

        private static ConcurrentDictionary<Type, Func<object, byte>> _dictionaryVersionFunc = new ConcurrentDictionary<Type, Func<object, byte>>();

        private static ConcurrentDictionary<Type, PropertyInfo> _dictionaryPropertyInfo = new ConcurrentDictionary<Type, PropertyInfo>();

        #endregion Private fields
    }
}
