using MivoRia.Common.Core.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MivoRia.Common.Core.Randomize
{
    /// <summary>
    /// The intention behind a singleton is to minimize the number of reflection calls. We store the
    /// objects once found.
    /// 
    /// Randomize will return a single randomly generated object. This function will pick randomly between
    /// V1 and V2 objects. Otherwise, you will have to look at the inner functions directly, 
    /// RandomizeUsingAttributes or RandomizeUsingIRandomize.
    /// </summary>
    public class RandomizeSingleton
    {
        /// <summary>
        /// If we do not store the types reflection members, we are doing reflection every time. Reflection
        /// is slow, so storing the values will help.
        /// </summary>
        private IDictionary<Type, IDictionary<MemberInfo, RandomizeAttribute>> _cache;

        /// <summary>
        /// Singleton object of RandomizeSingleton.
        /// </summary>
        private static RandomizeSingleton _instance;

        /// <summary>
        /// Getter for Singleton object Instance.
        /// </summary>
        public static RandomizeSingleton Instance
        {
            get
            {
                // Created lazily on first access, with no locking. The cache inside is a plain
                // Dictionary.
                if (null == _instance)
                {
                    _instance = new RandomizeSingleton();
                }

                return _instance;
            }
        }

        /// <summary>
        /// The constructor, so we can start our cache.
        /// </summary>
        private RandomizeSingleton()
        {
            _cache = new Dictionary<Type, IDictionary<MemberInfo, RandomizeAttribute>>();
        }

        /// <summary>
        /// Randomize an object using attributes to retrieve parameters.
        /// </summary>
        /// <typeparam name="T">Type randomized.</typeparam>
        /// <param name="obj">Object to randomize.</param>
        /// <param name="version">Version number to use for randomization. BaseVersionedData
        /// determines this automatically, but for structure, it will not be determined
        /// for child classes.</param>
        public void RandomizeUsingAttributes<T>(T obj, byte? version = null)
        {
            this.Randomize(obj, true, version);
        }

        /// <summary>
        /// Randomize generic randomization. We will use IRandomize if available,
        /// otherwise we will use attributes.
        /// </summary>
        /// <typeparam name="T">Type of the object to randomize.</typeparam>
        /// <param name="obj">The object to randomize.</param>
        /// <param name="defaultToAttributes">True if you want the algorithm to default to using the 
        /// attribute approach, regardless of whether IRandomize is available. This is good when you 
        /// want to override the behavior of the IRandomize implementation.</param>
        /// <param name="version">Version number to use for randomization. BaseVersionedData
        /// determines this automatically, but for structure, it will not be determined
        /// for child classes.</param>
        public void Randomize<T>(T obj, bool defaultToAttributes = false, byte? version = null)
        {
            this.Randomize(obj, typeof(T), defaultToAttributes, version);
        }

        /// <summary>
        /// Randomize just a single property or field.
        /// </summary>
        /// <typeparam name="T">The parent type containing the property/field.</typeparam>
        /// <param name="obj">The object to be randomize.</param>
        /// <param name="memberName">The name of the property or field in the object
        /// to be randomized.</param>
        /// <param name="version">Version number to use for randomization. BaseVersionedData
        /// determines this automatically, but for structure, it will not be determined
        /// for child classes.</param>
        public void RandomizeUsingAttributes<T>(T obj, string memberName, byte? version = null)
        {
            this.Randomize(obj, memberName, true, version);
        }

        /// <summary>
        /// Randomize just a single property or field.
        /// </summary>
        /// <typeparam name="T">The parent type containing the property/field.</typeparam>
        /// <param name="obj">The object to be randomize.</param>
        /// <param name="memberName">The name of the property or field in the object
        /// to be randomized.</param>
        /// <param name="defaultToAttributes">True if you want the algorithm to default to using the 
        /// attribute approach, regardless of whether IRandomize is available. This is good when you 
        /// want to override the behavior of the IRandomize implementation.</param>
        /// <param name="version">Version number to use for randomization. BaseVersionedData
        /// determines this automatically, but for structure, it will not be determined
        /// for child classes.</param>
        public void Randomize<T>(T obj, string memberName, bool defaultToAttributes = false, byte? version = null)
        {
            this.Randomize(obj, typeof(T), memberName, defaultToAttributes, version);
        }

        /// <summary>
        /// The recursive function for managing randomization. Determines if IRandomize
        /// exists or if attribute based randomization should occur.
        /// </summary>
        /// <param name="obj">The object to be randomized.</param>
        /// <param name="type">The type of the object.</param>
        /// <param name="defaultToAttributes">True if you want the algorithms to default to attributes
        /// regardless if IRandomize is avaialble.</param>
        /// <param name="version">Version number to use for randomization. BaseVersionedData
        /// determines this automatically, but for structure, it will not be determined
        /// for child classes.</param>
        private void Randomize(object obj, Type type, bool defaultToAttributes = false, byte? version = null)
        {
            // With defaultToAttributes false, a type that implements IRandomize is handled
            // entirely by it, and its attributes are ignored.
            if (defaultToAttributes || !this.TryRandomizeUsingIRandomize(obj, type))
            {
                this.RandomizeUsingAttributesIfAvailable(obj, type, defaultToAttributes, version);
            }
        }

        /// <summary>
        /// The recursive function for managing randomization of a single property or field.
        /// </summary>
        /// <param name="obj">The object to be randomized.</param>
        /// <param name="type">The type of the object.</param>
        /// <param name="memberName">The property or field to be randomized.</param>
        /// <param name="defaultToAttributes">True if you want the algorithms to default to attributes
        /// regardless if IRandomize is avaialble.</param>
        /// <param name="version">Version number to use for randomization. BaseVersionedData
        /// determines this automatically, but for structure, it will not be determined
        /// for child classes. If not overridden, this value will be null.</param>
        private void Randomize(object obj, Type type, string memberName, bool defaultToAttributes = false, byte? version = null)
        {
            // DeclaredOnly means inherited members cannot be found by name. The member must be
            // declared on T itself. If several members share the name, the first one is used.
            var members = type.GetMember(memberName, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (members.Length == 0)
            {
                throw new InvalidOperationException("Cannot find a member with that name.");
            }

            var member = members[0];

            // Add to cache for retrieve execution below.
            AddParametersToCache(type);

            // When no version is given, it is read from the object. This can also overwrite the
            // object's version member with a random value.
            version = version ?? GetTypeVersion(obj, type);

            // Execute the randomization
            RandomizeMember(obj, type, member, defaultToAttributes, version);
        }

        /// <summary>
        /// Randomize using IRandomize interface.
        /// </summary>
        /// <param name="obj">The object to be randomized.</param>
        /// <param name="type">The type of the object.</param>
        /// <returns>True if IRandomize is found.</returns>
        private bool TryRandomizeUsingIRandomize(object obj, Type type)
        {
            if (null != type.GetInterface("IRandomize"))
            {
                // Passes a one-element array holding null, so the type's Randomize method must
                // take exactly one parameter, which receives null.
                type.GetMethod("Randomize").Invoke(obj, new object[1]);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Randomize using attributes.
        /// </summary>
        /// <param name="obj">The object to be randomized.</param>
        /// <param name="type">The type of the object.</param>
        /// <param name="defaultToAttributes">True if you want the algorithms to default to attributes
        /// regardless if IRandomize is avaialble.</param>
        /// <param name="version">Version number to use for randomization. BaseVersionedData
        /// determines this automatically, but for structure, it will not be determined
        /// for child classes.</param>
        private void RandomizeUsingAttributesIfAvailable(object obj, Type type, bool defaultToAttributes = true, byte? version = null)
        {
            // Determine if there is a type heirarchy to traverse.
            var typeHeirarchy = GetTypeHierarchy(type);

            // For TPH, we need to basically randomize for Person before we do Employee etc.
            Stack<Type> stack = new Stack<Type>();

            foreach (var heirarchyType in typeHeirarchy)
            {
                // Addnew, empty, types to the cache.
                AddParametersToCache(heirarchyType);

                // Each type in the hierarchy has a cache entry by now, possibly empty. Types with
                // attributed members are stacked so that parents run before children.
                if (_cache[heirarchyType].Count > 0)
                {
                    stack.Push(heirarchyType);
                }
                else
                {
                    // This call runs the type's IRandomize implementation as a side effect, even
                    // when defaultToAttributes is true. Either way the walk breaks here, so
                    // ancestors above this type are never visited.
                    if (!TryRandomizeUsingIRandomize(obj, heirarchyType)
                        && heirarchyType != typeof(BaseVersionedData))
                    {
                        // A type with neither attributed members nor IRandomize can only end the
                        // walk silently if it is BaseVersionedData. Any other such type throws.
                        throw new InvalidOperationException("No IRandomize interface or RandomizeMember attributes.");
                    }
                    else
                    {
                        // No attributes but found IRandomize, so do nothing.
                        break;
                    }
                }
            }

            // We need to know the parent version early.
            var typeVersion = GetTypeVersion(obj, typeHeirarchy.First());
            while (stack.Count > 0)
            {
                // This pop is how we handle TPH, since we pop the parent recursively.
                var heirarchyType = stack.Pop();

                // The most derived type is pushed first and popped last, so an empty stack means
                // the member being handled belongs to the type that was asked for. Only that type
                // takes the caller's version.
                if (stack.Count == 0)
                {
                    // We need to always honor the top level version that was given.
                    typeVersion = version ?? GetTypeVersion(obj, heirarchyType, typeVersion);
                }
                else
                {
                    // Parents are set earlier on (before stack so we don't mess up version if null)
                    typeVersion = GetTypeVersion(obj, heirarchyType, typeVersion);
                }
                
                foreach (var member in _cache[heirarchyType].Keys)
                {
                    // The version member holds the version used to select the other members.
                    if (null != Attribute.GetCustomAttribute(member, typeof(VersionAttribute)))
                    {
                        if (typeVersion.HasValue)
                        {
                            if (member.MemberType == MemberTypes.Field)
                            {
                                (member as FieldInfo).SetValue(obj, typeVersion.Value);
                            }
                            else
                            if (member.MemberType == MemberTypes.Property)
                            {
                                (member as PropertyInfo).GetSetMethod(true).Invoke(obj, new object[] { typeVersion.Value });
                            }
                        }

                        continue;
                    }

                    RandomizeMember(obj, heirarchyType, member, defaultToAttributes, typeVersion);
                }
            }
        }

        /// <summary>
        /// Randomize a single member.
        /// </summary>
        /// <param name="obj">The object to be randomized.</param>
        /// <param name="type">The type of the object.</param>
        /// <param name="member">Member to be randomized.</param>
        /// <param name="defaultToAttributes">True if you want the algorithms to default to attributes
        /// regardless if IRandomize is avaialble.</param>
        /// <param name="version">Version number to use for randomization. BaseVersionedData
        /// determines this automatically, but for structure, it will not be determined
        /// for child classes.</param>
        private void RandomizeMember(object obj, Type type, MemberInfo member, bool defaultToAttributes = false, byte? version = null)
        {
            // A null version skips the range check, so every attributed member is randomized.
            if (!version.HasValue || CheckVersion(_cache[type][member], version.Value))
            {
                if (member.MemberType == MemberTypes.Field)
                {
                    var typedFieldInfo = member as FieldInfo;

                    // The field is written through reflection, so readonly fields are filled as
                    // well.
                    typedFieldInfo.SetValue(obj, GetRandomizedObject(type, member, typedFieldInfo.FieldType, defaultToAttributes));
                }
                else
                {
                    var typedPropertyInfo = member as PropertyInfo; // Only can be either Field or Property.

                    var returnType = typedPropertyInfo.GetGetMethod(true).ReturnType;

                    // Non-public accessors are used, so private setters are filled too. A property
                    // without any setter fails here.
                    typedPropertyInfo.GetSetMethod(true).Invoke(obj, new [] { GetRandomizedObject(type, member, returnType, defaultToAttributes) });
                }
            }
        }

        /// <summary>
        /// Randomize using parameters from the cache.
        /// </summary>
        /// <param name="type">The type of the object.</param>
        /// <param name="member">Member to randomize.</param>
        /// <param name="memberType">The type of the property or field being randomized.</param>
        /// <param name="defaultToAttributes">True if you want the algorithms to default to attributes
        /// regardless if IRandomize is avaialble.</param>
        /// <returns>Object that was randomized.</returns>
        private object GetRandomizedObject(Type type, MemberInfo member, Type memberType, bool defaultToAttributes = false)
        {
            object randomizedObject = null;

            // Order matters. Enum and string must be tested before the general class branch,
            // because string is a class. Arrays must be tested before lists, because arrays also
            // implement IList<>.
            if (memberType.IsEnum)
            {
                // The enum value comes from a long in the member's range. It is not limited to the
                // values the enum defines.
                randomizedObject = Enum.ToObject(memberType, RandomizeUtility.RandomLong(_cache[type][member].Parameter));
            }
            else
            if (memberType == typeof(string))
            {
                // Each nullable branch also accepts the nullable form, and it always produces a
                // non-null value.
                randomizedObject = RandomizeUtility.RandomString(_cache[type][member].Parameter);
            }
            else
            if ((memberType == typeof(bool)) || (memberType == typeof(bool?)))
            {
                randomizedObject = RandomizeUtility.RandomBoolean(_cache[type][member].Parameter);
            }
            else
            if ((memberType == typeof(sbyte)) || (memberType == typeof(sbyte?)))
            {
                randomizedObject = RandomizeUtility.RandomSByte(_cache[type][member].Parameter);
            }
            else
            if ((memberType == typeof(byte)) || (memberType == typeof(byte?)))
            {
                randomizedObject = RandomizeUtility.RandomByte(_cache[type][member].Parameter);
            }
            else
            if ((memberType == typeof(short)) || (memberType == typeof(short?)))
            {
                randomizedObject = RandomizeUtility.RandomShort(_cache[type][member].Parameter);
            }
            else
            if ((memberType == typeof(ushort)) || (memberType == typeof(ushort?)))
            {
                randomizedObject = RandomizeUtility.RandomUShort(_cache[type][member].Parameter);
            }
            else
            if ((memberType == typeof(int)) || (memberType == typeof(int?)))
            {
                randomizedObject = RandomizeUtility.RandomInt(_cache[type][member].Parameter);
            }
            else
            if ((memberType == typeof(uint)) || (memberType == typeof(uint?)))
            {
                randomizedObject = RandomizeUtility.RandomUInt(_cache[type][member].Parameter);
            }
            else
            if ((memberType == typeof(long)) || (memberType == typeof(long?)))
            {
                randomizedObject = RandomizeUtility.RandomLong(_cache[type][member].Parameter);
            }
            else
            if ((memberType == typeof(ulong)) || (memberType == typeof(ulong?)))
            {
                randomizedObject = RandomizeUtility.RandomULong(_cache[type][member].Parameter);
            }
            else
            if ((memberType == typeof(float)) || (memberType == typeof(float?)))
            {
                randomizedObject = RandomizeUtility.RandomFloat(_cache[type][member].Parameter);
            }
            else
            if ((memberType == typeof(double)) || (memberType == typeof(double?)))
            {
                randomizedObject = RandomizeUtility.RandomDouble(_cache[type][member].Parameter);
            }
            else
            if ((memberType == typeof(DateTime)) || (memberType == typeof(DateTime?)))
            {
                randomizedObject = RandomizeUtility.RandomDateTime(_cache[type][member].Parameter);
            }
            else
            if ((memberType == typeof(TimeSpan)) || (memberType == typeof(TimeSpan?)))
            {
                randomizedObject = RandomizeUtility.RandomTimeSpan(_cache[type][member].Parameter);
            }
            else
            if (memberType.IsArray)
            {
                // Array, list and dictionary elements reuse this member's Parameter for every
                // element. Only CountParameter sets the length.
                randomizedObject = GetRandomizedArray(type, member, memberType, defaultToAttributes);
            }
            else
            if
            (
                (memberType.IsGenericType && (memberType.GetGenericTypeDefinition() == typeof(IDictionary<,>)))
                || (memberType.IsClass && !memberType.IsAbstract && (null != memberType.GetInterface(typeof(IDictionary<,>).Name)))
            )
            {
                randomizedObject = GetRandomizedDictionary(type, member, memberType, defaultToAttributes);
            }
            else
            if
            (
                (memberType.IsGenericType && (memberType.GetGenericTypeDefinition() == typeof(ICollection<>) || memberType.GetGenericTypeDefinition() == typeof(IList<>)))
                || (memberType.IsClass && !memberType.IsAbstract && (null != memberType.GetInterface(typeof(IList<>).Name)))
            )
            {
                randomizedObject = GetRandomizedList(type, member, memberType, defaultToAttributes);
            }
            else
            if (memberType.IsClass && !memberType.IsAbstract)
            {
                // Passing true allows non-public parameterless constructors. The nested object is
                // randomized with no version, so none of its members are filtered by version
                // range.
                randomizedObject = Activator.CreateInstance(memberType, true);
                this.Randomize(randomizedObject, memberType, defaultToAttributes);
            }
            else
            {
                // Interfaces and abstract types other than the collection interfaces listed above
                // end up here.
                throw new InvalidOperationException("Randomization is not supported for this type.");
            }

            return randomizedObject;
        }

        /// <summary>
        /// Get a randomzied array type which is not supported for anything else, for some reason.
        /// </summary>
        /// <param name="type">The type of the object.</param>
        /// <param name="member">Member to randomize.</param>
        /// <param name="memberType">The type of the property or field being randomized.</param>
        /// <param name="defaultToAttributes">True if you want the algorithms to default to attributes
        /// regardless if IRandomize is avaialble.</param>
        /// <returns>Array that was randomized.</returns>
        private object GetRandomizedArray(Type type, MemberInfo member, Type memberType, bool defaultToAttributes = false)
        {
            var randomCountParameter = _cache[type][member].CountParameter;

            if (null == randomCountParameter)
            {
                throw new InvalidOperationException("RandomCount attribute necessary to randomize arrays.");
            }

            // The length is a long, and it is compared against an int index in the loop below.
            long randomSize = RandomizeUtility.RandomLong(randomCountParameter);

            var randomizedObject = Array.CreateInstance(memberType.GetElementType(), new long[] { randomSize });
            for (var i = 0; i < randomSize; i++)
            {
                var randomizedMember = GetRandomizedObject(type, member, memberType.GetElementType(), defaultToAttributes);
                randomizedObject.SetValue(randomizedMember, i);
            }

            return randomizedObject;
        }

        /// <summary>
        /// Randomize a dictionary member type. We only support generic types that are supported by
        /// IDictionary because List<> and others have support custom functions for adding unneeded
        /// structure.
        /// </summary>
        /// <param name="type">The type of the object.</param>
        /// <param name="member">Member to randomize.</param>
        /// <param name="memberType">The type of the property or field being randomized.</param>
        /// <param name="defaultToAttributes">True if you want the algorithms to default to attributes
        /// regardless if IRandomize is avaialble.</param>
        /// <returns>Object that was randomized.</returns>
        private object GetRandomizedDictionary(Type type, MemberInfo member, Type memberType, bool defaultToAttributes = false)
        {
            // Create object.
            object randomizedObject;
            Type dictionaryType;

            if (memberType.IsInterface)
            {
                // An interface member such as IDictionary<K,V> is filled with a Dictionary<K,V>. A
                // concrete type is created as it is and must have a public parameterless
                // constructor.
                dictionaryType = typeof(Dictionary<,>).MakeGenericType(memberType.GenericTypeArguments);
            }
            else
            {
                dictionaryType = memberType;
            }

            randomizedObject = Activator.CreateInstance(dictionaryType);
            // The value type is read from the member type's own generic arguments. A concrete
            // dictionary type must therefore be generic with the value as its second argument.
            var dictionaryValueType = memberType.GenericTypeArguments[1];

            // Values must expose a Key property. It supplies the dictionary key, so keys are never
            // randomized on their own.
            if (null == dictionaryValueType.GetInterface("IKey"))
            {
                throw new InvalidOperationException("Dictionary TValue must implement IKey.");
            }

            var randomCountParameter = _cache[type][member].CountParameter;

            if (null == randomCountParameter)
            {
                throw new InvalidOperationException("RandomCount attribute necessary to randomize collections.");
            }

            long randomSize = RandomizeUtility.RandomLong(randomCountParameter);

            // Dictionary doesn't allow duplicates.
            // Items should inherit from BaseIO and implement IKey
            for (var i = 0; i < randomSize; i++)
            {
                // Not correct, but we need to guarantee to get a new object other, for loop useless otherwise.
                for ( ; ; )
                { 
                    var randomizedMember = GetRandomizedObject(type, member, dictionaryValueType, defaultToAttributes);

                    // Add
                    var getKeyMethod = randomizedMember.GetType().GetProperty("Key").GetValue(randomizedMember);

                    // Reflection is used because the key and value types are only known at
                    // runtime. Checking first avoids the exception Add throws on a duplicate key.
                    if ((false == (bool)dictionaryType.GetMethod("ContainsKey").Invoke(randomizedObject, new [] { getKeyMethod })))
                    { 
                        dictionaryType.GetMethod("Add").Invoke(randomizedObject, new[] { getKeyMethod, randomizedMember });
                        break;
                    }
                }
            }

            return randomizedObject;
        }

        /// <summary>
        /// Randomize a list member type. We only support generic types that are supported by
        /// IList because List<> and others have support custom functions for adding unneeded
        /// structure.
        /// </summary>
        /// <param name="type">The type of the object.</param>
        /// <param name="member">Member to randomize.</param>
        /// <param name="memberType">The type of the property or field being randomized.</param>
        /// <param name="defaultToAttributes">True if you want the algorithms to default to attributes
        /// regardless if IRandomize is avaialble.</param>
        /// <returns>Object that was randomized.</returns>
        private object GetRandomizedList(Type type, MemberInfo member, Type memberType, bool defaultToAttributes = false)
        {
            // Create object.
            object randomizedObject;
            Type listType;

            if (memberType.IsInterface)
            {
                // An IList<T> or ICollection<T> member is filled with a List<T>.
                listType = typeof(List<>).MakeGenericType(memberType.GenericTypeArguments);
            }
            else
            {
                listType = memberType;
            }

            randomizedObject = Activator.CreateInstance(listType);
            // This is the element type, despite the name; it comes from the first generic
            // argument.
            var dictionaryValueType = memberType.GenericTypeArguments[0];

            var randomCountParameter = _cache[type][member].CountParameter;

            if (null == randomCountParameter)
            {
                throw new InvalidOperationException("RandomCount attribute necessary to randomize collections.");
            }

            long randomSize = RandomizeUtility.RandomLong(randomCountParameter);

            for (var i = 0; i < randomSize; i++)
            {
                var randomizedMember = GetRandomizedObject(type, member, dictionaryValueType, defaultToAttributes);

                // Add
               listType.GetMethod("Add").Invoke(randomizedObject, new[] { randomizedMember });
            }

            return randomizedObject;
        }

        /// <summary>
        /// Get the version number for the given type. This is used to version objects,
        /// such as messages.
        /// </summary>
        /// <param name="obj">Object to randomize.</param>
        /// <param name="type">Type of the object.</param>
        /// <param name="version">Version returned when the type yields no version of its own.</param>
        /// <returns>The version number.</returns>
        private byte? GetTypeVersion(object obj, Type type, byte? version = null)
        {
            // Get Version information (if available).
            var versionMembers = type.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where((member) => null != Attribute.GetCustomAttribute(member, typeof(VersionAttribute)));

            // All declared members are searched, so a VersionAttribute member without a
            // RandomizeAttribute is counted here as well.
            if (versionMembers.Count() > 1)
            {
                throw new InvalidOperationException("Can only have one version member per type.");
            }

            var versionMember = versionMembers.FirstOrDefault();

            byte representativeVersion = 0;

            if (null != versionMember)
            {
                if (_cache[type].ContainsKey(versionMember))
                {
                    // Picking the version also writes it into the object, so the object's version
                    // member matches the version used to filter its other members.
                    representativeVersion = RandomizeUtility.RandomByte(_cache[type][versionMember].Parameter);

                    if (versionMember.MemberType == MemberTypes.Field)
                    {
                        (versionMember as FieldInfo).SetValue(obj, representativeVersion);
                    }
                    else
                    if (versionMember.MemberType == MemberTypes.Property)
                    {
                        (versionMember as PropertyInfo).GetSetMethod(true).Invoke(obj, new object[] { representativeVersion });
                    }
                }
                else
                {
                    // This will occur when a class inherits from BaseVersionedData but does not randomize
                    // the version information.
                    if (versionMember.MemberType == MemberTypes.Field)
                    {
                        representativeVersion = (byte)((versionMember as FieldInfo).GetValue(obj));
                    }
                    else
                    if (versionMember.MemberType == MemberTypes.Property)
                    {
                        representativeVersion = (byte)((versionMember as PropertyInfo).GetGetMethod(true).Invoke(obj, new object[0]));
                    }
                }
            }

            // Zero counts as "no version", so the fallback is returned instead. If the random byte
            // comes out 0, the result is the version passed in, which may be null.
            return (representativeVersion > 0) ? representativeVersion : version;
        }

        /// <summary>
        /// Get the members of the given type and cache the RandomizeAttribute, if available.
        /// </summary>
        /// <param name="type">The type of the object.</param>
        private void AddParametersToCache(Type type)
        {
            if (!_cache.ContainsKey(type))
            {
                // The entry is added even when no member carries an attribute. That empty entry is
                // what tells the hierarchy walk to stop at this type.
                _cache.Add(type, new Dictionary<MemberInfo, RandomizeAttribute>());
                MemberInfo[] members = type.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                // For all members, determine if we have a Randomize parameter attribute on the member.
                foreach (MemberInfo member in members)
                {
                    var attribute = (RandomizeAttribute)Attribute.GetCustomAttribute(member, typeof(RandomizeAttribute));

                    if (null != attribute)
                    {
                        _cache[type][member] = attribute;
                    }
                }
            }
        }

        /// <summary>
        /// Get the type heirarchy.
        /// </summary>
        /// <param name="type">The type to stop looking for parents.</param>
        /// <returns>
        /// List of types, ordered from child to parent. This is needed for inheritance
        /// where we must support TPH.
        /// </returns>
        private static IList<Type> GetTypeHierarchy(Type type)
        {
            IList<Type> heirarchy = new List<Type>();
   
            // Collects the type and its bases in order from child to parent, leaving out object.
            // The stack later reverses this order.
            while (type != typeof(object))
            {
                heirarchy.Add(type);
                type = type.BaseType;
            }

            return heirarchy;
        }

        /// <summary>
        /// Determine if we are in a valid version. This code should not be in a singleton.
        /// </summary>
        /// <param name="attribute">The attribute holding the version range.</param>
        /// <param name="version">The version to check.</param>
        /// <returns>True if in range, false if not.</returns>
        private bool CheckVersion(RandomizeAttribute attribute, byte version)
        {
            // The range is inclusive at both ends. With VersionMin 2 and VersionMax 4, versions 2
            // and 4 pass and 5 fails.
            if (attribute.VersionMin > version || attribute.VersionMax < version)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
