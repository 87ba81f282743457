using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Core.Randomize
{
    /// <summary>
    /// Singleton class containing utilities for randomizing objects
    /// </summary>
    public class RandomizeSingleton
    {
        /// <summary>
        /// Per type, maps each declared member carrying a RandomizeAttribute to that attribute;
        /// filled lazily by AddParametersToCache and never cleared.
        /// </summary>
        private IDictionary<Type, IDictionary<MemberInfo, RandomizeAttribute>> _cache;

        private static RandomizeSingleton _instance;

        /// <summary>
        /// Singleton instance of RandomizeSingleton.
        /// </summary>
        public static RandomizeSingleton Instance
        {
            get
            {
                // Lazy creation with no locking, so two threads arriving at the same time could
                // each build an instance.
                if (null == _instance)
                {
                    _instance = new RandomizeSingleton();
                }
                return _instance;
            }
        }

        private RandomizeSingleton()
        {
            _cache = new Dictionary<Type, IDictionary<MemberInfo, RandomizeAttribute>>();
        }

        /// <summary>
        /// Randomize an object using its defined attributes
        /// </summary>
        public void RandomizeUsingAttributes<T>(T obj, byte? version = null)
        {
            Randomize<T>(obj, true, version);
        }

        /// <summary>
        /// Randomize an obect according to its IRandomize definition if it has one, otherwise use attributes
        /// if specified
        /// </summary>
        public void Randomize<T>(T obj, bool defaultToAttributes = false, byte? version = null)
        {
            Randomize(obj, typeof (T), defaultToAttributes, version);
        }

        /// <summary>
        /// Randomize a property of an object using its defined attributes
        /// </summary>
        public void RandomizeUsingAttributes<T>(T obj, string memberName, byte? version = null)
        {
            Randomize(obj, memberName, true, version);
        }

        /// <summary>
        /// Randomize a property of an object according to its IRandomize definition if it has one, otherwise use attributes
        /// if specified
        /// </summary>
        public void Randomize<T>(T obj, string memberName, bool defaultToAttributes = false, byte? version = null)
        {
            Randomize(obj, typeof(T), memberName, defaultToAttributes, version);
        }

        /// <summary>
        /// Randomize an object
        /// </summary>
        private void Randomize(object obj, Type type, bool defaultToAttributes = false, byte? version = null)
        {
            // When defaultToAttributes is true, IRandomize is skipped entirely; otherwise
            // attributes are used only when the type does not implement IRandomize.
            if (defaultToAttributes || !TryRandomizeUsingIRandomize(obj, type))
            {
                RandomizeUsingAttributesIfAvailable(obj, type, defaultToAttributes, version);
            }
        }

        /// <summary>
        /// Randomize a single named member of an object
        /// </summary>
        private void Randomize(object obj, Type type, string memberName, bool defaultToAttributes = false,
            byte? version = null)
        {
            // DeclaredOnly means a member inherited from a base class is not found here and causes
            // the exception below.
            var members = type.GetMember(memberName,
                BindingFlags.DeclaredOnly |
                BindingFlags.Instance |
                BindingFlags.Public | BindingFlags.NonPublic);

            if (0 == members.Length)
            {
                throw new InvalidOperationException("Cannot find a member with that name.");
            }

            var member = members[0];

            // The cache must be filled before any version lookup or member randomization, because
            // both index _cache[type] directly.
            AddParametersToCache(type);

            // Cache the random version unless it is overwritten
            var typeVersion = version ?? GetTypeVersion(obj, type);

            RandomizeMember(obj, type, member, defaultToAttributes, typeVersion);
        }

        /// <summary>
        /// Check if the IRandomize interface is defined and use IRandomize to order the randomization if so.
        /// Return true if IRandomize defined or false if not.
        /// </summary>
        private bool TryRandomizeUsingIRandomize(object obj, Type type)
        {
            if (null == type.GetInterface("IRandomize"))
            {
                return false;
            }

            // Assumes exactly one public method named Randomize taking a single argument, which is
            // passed as null.
            type.GetMethod("Randomize").Invoke(obj, new object[1]);
            return true;
        }

        /// <summary>
        /// Determine if there are RandomizeMember attributes defined and use the attributes to produce random values.
        /// The Randomize method defined in the IRandomize interface will be ignored.
        /// </summary>
        private void RandomizeUsingAttributesIfAvailable(object obj, Type type,
            [SuppressMessage("ReSharper", "UnusedParameter.Local")] bool defaultToAttributes = true,
            byte? version = null)
        {
            var hierarchy = GetTypeHierarchy(type);
            var orderToRandomize = new Stack<Type>();

            // This loop determines what classes have attributes.
            foreach (var currType in hierarchy)
            {
                // Walks from the most derived type towards the base; each type that has attributes
                // is pushed so that popping later randomizes base types first.
                AddParametersToCache(currType);

                if (_cache[currType].Count > 0)
                {
                    orderToRandomize.Push(currType);
                    continue;
                }

                // The first type with no attributes ends the walk: it must handle itself through
                // IRandomize, unless it is BaseVersionedData, or an exception is thrown. Ancestors
                // above it are never visited.
                if (!TryRandomizeUsingIRandomize(obj, currType)
                    && currType != typeof (BaseVersionedData))
                {
                    throw new InvalidOperationException("No IRandomize interface or RandomizeMember attributes.");
                }
                break;
            }

            // This loop iterates over all classes that have attributes, and does the work
            Type baseType = hierarchy[0];
            // The starting version comes from the most derived type; each popped type may replace
            // it with its own version member, and the caller's version overrides only for the last
            // type popped.
            var nextVersion = GetTypeVersion(obj, baseType);
            while (orderToRandomize.Count > 0)
            {
                var currType = orderToRandomize.Pop();
                nextVersion = orderToRandomize.Count == 0
                                  ? version ?? GetTypeVersion(obj, currType, nextVersion)
                                  : GetTypeVersion(obj, currType, nextVersion);
                // Dictionary key order decides the member order, so a version member may be set
                // before or after the members that depend on it.
                foreach (var member in _cache[currType].Keys)
                {
                    // The version member holds the version used to select the other members.
                    if (null != Attribute.GetCustomAttribute(member, typeof(VersionAttribute)))
                    {
                        if (nextVersion.HasValue)
                        {
                            if (member.MemberType == MemberTypes.Field)
                            {
                                ((FieldInfo)member).SetValue(obj, nextVersion.Value);
                            }
                            else if (member.MemberType == MemberTypes.Property)
                            {
                                ((PropertyInfo)member).GetSetMethod(true)
                                    .Invoke(obj, new object[] { nextVersion.Value });
                            }
                        }
                        continue;
                    }
                    RandomizeMember(obj, currType, member, defaultToAttributes, nextVersion);
                }
            }
        }

        /// <summary>
        /// Randomize a single member of an object using the defined attributes
        /// </summary>
        private void RandomizeMember(object obj, Type type, MemberInfo member, bool defaultToAttributes = false, byte? version = null)
        {
            // If the version is specified then check it against the randomize attribute min and max, if set.
            if (version == null || CheckVersion(_cache[type][member], version.Value))
            {
                if (member.MemberType == MemberTypes.Field)
                {
                    var fieldInfo = (FieldInfo)member;
                    fieldInfo.SetValue(obj, GetRandomizedObject(type, member, fieldInfo.FieldType, defaultToAttributes));
                }
                else
                {
                    var propertyInfo = (PropertyInfo)member;
                    // The getter's return type is read, so a property needs a getter, including a
                    // private one, as well as a setter.
                    var memberType = propertyInfo.GetGetMethod(true).ReturnType;
                    propertyInfo.GetSetMethod(true).Invoke(obj,
                        new[] { GetRandomizedObject(type, member, memberType, defaultToAttributes) });
                }
            }
        }

        /// <summary>
        /// Assign a random value to a member, determined by its type and the defined attributes
        /// </summary>
        private object GetRandomizedObject(Type type, MemberInfo member, Type memberType,
                                           bool defaultToAttributes = false)
        {
            object randObject = null;

            // Enums are built from a random long through the member's Parameter, so a null
            // Parameter must be handled by RandomizeUtility.
            if (memberType.IsEnum)
            {
                randObject = Enum.ToObject(memberType, RandomizeUtility.RandomLong(
                    _cache[type][member].Parameter));
            }
            else if (memberType == typeof(string))
            {
                randObject = RandomizeUtility.RandomString(_cache[type][member].Parameter);
            }
            else if (memberType == typeof(bool) || memberType == typeof(bool?))
            {
                randObject = RandomizeUtility.RandomBoolean(_cache[type][member].Parameter);
            }
            else if (memberType == typeof(sbyte) || memberType == typeof(sbyte?))
            {
                randObject = RandomizeUtility.RandomSByte(_cache[type][member].Parameter);
            }
            else if (memberType == typeof(byte) || memberType == typeof(byte?))
            {
                randObject = RandomizeUtility.RandomByte(_cache[type][member].Parameter);
            }
            else if (memberType == typeof(short) || memberType == typeof(short?))
            {
                randObject = RandomizeUtility.RandomShort(_cache[type][member].Parameter);
            }
            else if (memberType == typeof(ushort) || memberType == typeof(ushort?))
            {
                randObject = RandomizeUtility.RandomUShort(_cache[type][member].Parameter);
            }
            else if (memberType == typeof(int) || memberType == typeof(int?))
            {
                randObject = RandomizeUtility.RandomInt(_cache[type][member].Parameter);
            }
            else if (memberType == typeof(uint) || memberType == typeof(uint?))
            {
                randObject = RandomizeUtility.RandomUInt(_cache[type][member].Parameter);
            }
            else if (memberType == typeof(long) || memberType == typeof(long?))
            {
                randObject = RandomizeUtility.RandomLong(_cache[type][member].Parameter);
            }
            else if (memberType == typeof(ulong) || memberType == typeof(ulong?))
            {
                randObject = RandomizeUtility.RandomULong(_cache[type][member].Parameter);
            }
            else if (memberType == typeof(float) || memberType == typeof(float?))
            {
                randObject = RandomizeUtility.RandomFloat(_cache[type][member].Parameter);
            }
            else if (memberType == typeof(double) || memberType == typeof(double?))
            {
                randObject = RandomizeUtility.RandomDouble(_cache[type][member].Parameter);
            }
            else if (memberType == typeof(DateTime) || memberType == typeof(DateTime?))
            {
                randObject = RandomizeUtility.RandomDateTime(_cache[type][member].Parameter);
            }
            else if (memberType == typeof(TimeSpan) || memberType == typeof(TimeSpan?))
            {
                randObject = RandomizeUtility.RandomTimeSpan(_cache[type][member].Parameter);
            }
            else if (memberType.IsArray)
            {
                randObject = GetRandomizedArray(type, member, memberType, defaultToAttributes);
            }
            else if ((memberType.IsGenericType && memberType.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                     || (memberType.IsClass
                         && !memberType.IsAbstract
                         && null != memberType.GetInterface("IDictionary`2")))
            {
                randObject = GetRandomizedDictionary(type, member, memberType, defaultToAttributes);
            }
            else if ((memberType.IsGenericType &&
                     (memberType.GetGenericTypeDefinition() == typeof(ICollection<>) ||
                      memberType.GetGenericTypeDefinition() == typeof(IList<>)))
                     || (memberType.IsClass
                         && !memberType.IsAbstract
                         && null != memberType.GetInterface("IList`1")))
            {
                randObject = GetRandomizedList(type, member, memberType, defaultToAttributes);
            }
            else if (memberType.IsClass && !memberType.IsAbstract)
            {
                // A nested class needs a parameterless constructor, which may be private, and is
                // then randomized recursively without the version.
                randObject = Activator.CreateInstance(memberType, nonPublic: true);
                Randomize(randObject, memberType, defaultToAttributes);
            }
            else
            {
                throw new InvalidOperationException("Randomization is not supported for this type.");
            }
            return randObject;
        }

        /// <summary>
        /// Get random array member
        /// </summary>
        private object GetRandomizedArray(Type type, MemberInfo member, Type memberType,
                                          bool defaultToAttributes = false)
        {
            var countParameter = (_cache[type][member]).CountParameter;

            if (null == countParameter)
            {
                throw new InvalidOperationException("RandomCount attribute necessary to randomize arrays.");
            }

            var arrayCount = RandomizeUtility.RandomLong(countParameter);
            // Elements reuse the array member's own attribute, so the Parameter applies to each
            // element, while CountParameter gives the length.
            var array = Array.CreateInstance(memberType.GetElementType(), new long[] { arrayCount });

            for (int i = 0; i < arrayCount; i++)
            {
                // Nested arrays or collections would also reuse this same CountParameter for their
                // own lengths.
                var val = GetRandomizedObject(
                    type,
                    member,
                    memberType.GetElementType(),
                    defaultToAttributes);

                array.SetValue(val, i);
            }
            return array;
        }

        /// <summary>
        /// Get random dictionary
        /// </summary>
        /// <remarks>
        /// The type contained by the dictionary must implement IKey, which means there is a Key property which
        /// acts as the unique key, and the item can simply be added to the dictionary.
        /// </remarks>
        private object GetRandomizedDictionary(Type type, MemberInfo member, Type memberType,
                                               bool defaultToAttributes = false)
        {
            // Instantiate a dictionary
            Type dictType;
            // Interface types are built as Dictionary<,> with the same type arguments; concrete
            // types must have a public parameterless constructor.
            if (memberType.IsInterface)
            {
                dictType = typeof (Dictionary<,>).MakeGenericType(memberType.GenericTypeArguments);
            }
            else
            {
                dictType = memberType;
            }
            var dictObj = Activator.CreateInstance(dictType);

            // Get the type contained by the dictionary
            var objectMemberType = memberType.GenericTypeArguments[1];

            if (null == objectMemberType.GetInterface("IKey"))
            {
                throw new InvalidOperationException("Dictionary TValue must implement IKey.");
            }

            var countParameter = (_cache[type][member]).CountParameter;

            if (null == countParameter)
            {
                throw new InvalidOperationException("RandomCount attribute necessary to randomize collections.");
            }

            var collectionCount = RandomizeUtility.RandomLong(countParameter);

            int count = 0;
            // Duplicate keys are thrown away and redrawn, so the loop never ends if the key space
            // holds fewer distinct keys than collectionCount.
            while (count < collectionCount)
            {
                // Get the item we are going to add to the dictionary
                var item = GetRandomizedObject(
                    type,
                    member,
                    objectMemberType,
                    defaultToAttributes);

                // Get the key of the item
                var key = item.GetType().GetProperty("Key").GetValue(item, null);

                // If already in the dictionary then don't add
                var containsKey = (bool)dictType.GetMethod("ContainsKey").Invoke(dictObj, new[] { key });
                if (containsKey)
                {
                    continue;
                }

                // Add the item
                dictType.GetMethod("Add").Invoke(dictObj, new[] { key, item });

                count++;
            }

            return dictObj;
        }

        /// <summary>
        /// Get random list
        /// </summary>
        private object GetRandomizedList(Type type, MemberInfo member, Type memberType,
                                         bool defaultToAttributes = false)
        {
            // Instantiate a list
            Type dictType;
            if (memberType.IsInterface)
            {
                dictType = typeof(List<>).MakeGenericType(memberType.GenericTypeArguments);
            }
            else
            {
                dictType = memberType;
            }

            var dictObj = Activator.CreateInstance(dictType);

            // Get the type contained by the list
            var objectMemberType = memberType.GenericTypeArguments[0];

            var countParameter = (_cache[type][member]).CountParameter;

            if (null == countParameter)
            {
                throw new InvalidOperationException("RandomCount attribute necessary to randomize collections.");
            }

            var collectionCount = RandomizeUtility.RandomLong(countParameter);

            for (int i = 0; i < collectionCount; i++)
            {
                // Get the item we are going to add to the list
                var item = GetRandomizedObject(
                    type,
                    member,
                    objectMemberType,
                    defaultToAttributes);

                // Add the item
                dictType.GetMethod("Add").Invoke(dictObj, new[] { item });
            }

            return dictObj;
        }
        /// <summary>
        /// Check for a version parameter.
        /// </summary>
        /// <param name="obj">Object containing the version.</param>
        /// <param name="type">Randomize type</param>
        /// <param name="version">Version to override parameter (optional)</param>
        /// <returns>Version randomized based on version parameter, overridden version (if specified) or based on parameter passed in</returns>
        private byte? GetTypeVersion(object obj, Type type, byte? version = null)
        {
            // Get the members with version attribute, with or without a randomize attribute
            var versionMembers = from member in type.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                 where Attribute.GetCustomAttribute(member, typeof(VersionAttribute)) != null
                                 select member;

            if (versionMembers.Count() > 1)
            {
                throw new InvalidOperationException("Can only have one version member per type.");
            }

            var versionMember = versionMembers.FirstOrDefault();

            byte randomVersion = (byte)0;

            if (null != versionMember)
            {
                if (_cache[type].ContainsKey(versionMember))
                {
                    // If there are RandomizeVersion attributes on our version member then use them to generate it.
                    randomVersion = RandomizeUtility.RandomByte(_cache[type][versionMember].Parameter);
                    if (versionMember.MemberType == MemberTypes.Field)
                    {
                        ((FieldInfo)versionMember).SetValue(obj, randomVersion);
                    }
                    else if (versionMember.MemberType == MemberTypes.Property)
                    {
                        ((PropertyInfo)versionMember).GetSetMethod(true)
                            .Invoke(obj, new object[] { randomVersion });
                    }
                }
                else if (versionMember.MemberType == MemberTypes.Field)
                {
                    // Otherwise just use the value either preset or leftover from a previous random
                    randomVersion = (byte)((FieldInfo)versionMember).GetValue(obj);
                }
                else if (versionMember.MemberType == MemberTypes.Property)
                {
                    randomVersion = (byte)((PropertyInfo)versionMember).GetGetMethod(true).Invoke(obj, new object[] { });
                }
            }

            // Zero means no version, so a randomly drawn 0 falls back to the version that was
            // passed in.
            if (randomVersion > 0)
            {
                return randomVersion;
            }

            // Otherwise, use the dafault version
            return version;
        }

        /// <summary>
        /// Create the parameters for a type.
        /// </summary>
        private void AddParametersToCache(Type type)
        {
            if (!_cache.ContainsKey(type))
            {
                _cache.Add(type, new Dictionary<MemberInfo, RandomizeAttribute>());

                var members = type.GetMembers(BindingFlags.DeclaredOnly |
                                              BindingFlags.Instance |
                                              BindingFlags.Public | BindingFlags.NonPublic);
                foreach (var member in members)
                {
                    var attr =
                        (RandomizeAttribute)
                        Attribute.GetCustomAttribute(member, typeof(RandomizeAttribute));

                    if (null != attr)
                    {
                        _cache[type][member] = attr;
                    }
                }
            }
        }

        /// <summary>
        /// Get the hierarchy of types for this class
        /// </summary>
        private static IList<Type> GetTypeHierarchy(Type type)
        {
            IList<Type> hierarchy = new List<Type>();

            // Stops before object, so the list runs from the given type up to, but not including,
            // System.Object; an interface type would reach a null BaseType.
            while (type != typeof (object))
            {
                hierarchy.Add(type);

                type = type.BaseType;
            }

            return hierarchy;
        }

        /// <summary>
        /// Check the version if we have a Version attribute defined
        /// </summary>
        private bool CheckVersion(RandomizeAttribute attribute, byte version)
        {
            // The range is inclusive at both ends; with the defaults, version 0 matches no member.
            return attribute.VersionMin <= version && attribute.VersionMax >= version;
        }
    }
}
