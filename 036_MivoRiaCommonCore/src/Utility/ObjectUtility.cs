using System.Collections;
using System.Collections.Concurrent;
using MivoRia.Common.Core.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MivoRia.Common.Core.Utility
{
    public static class ObjectUtility
    {
        public static double? SafeDoubleCast(int? value)
        {
            return value;
        }

        /// <summary>The value, or default(T) when null.</summary>
        public static T GetValueOrDefaultStruct<T>(this T? value) where T : struct
        {
            return value.GetValueOrDefault();
        }

        public static T SafeValue<T>(this T? value) where T : struct
        {
            return value.GetValueOrDefault();
        }

        #region "Utilities"

        #region "Equality Sniffers"

        /// <summary>
        /// Compares two object that implement <see cref="IEquatable{T}"/> and returns TRUE when both are NULL or both a and b are equal.
        /// </summary>
        /// <typeparam name="T">type of a and b (must implement IEquatable)</typeparam>
        /// <param name="a">first IEquatable object</param>
        /// <param name="b">second IEquatable object</param>
        /// <returns></returns>
        public static bool Equals<T>(T a, T b) where T : IEquatable<T>
        {
            // For value types a and b are never null, so this always calls Equals.
            if (a != null && b != null)
                return a.Equals(b);

            return a == null && b == null;
        }

        /// <summary>
        /// Compares two object that implement <see cref="IEquatable{T}"/> and returns TRUE when both are NULL or both a and b are equal.
        /// </summary>
        /// <typeparam name="T">value type of a and b (must implement IEquatable)</typeparam>
        /// <param name="a">first IEquatable object</param>
        /// <param name="b">second IEquatable object</param>
        /// <returns></returns>
        public static bool Equals<T>(T? a, T? b) where T : struct, IEquatable<T>
        {
            // Two nulls are equal, a value and a null are not, and two values compare through
            // IEquatable.
            bool retVal = false;
            if (a.HasValue)
            {
                if (b.HasValue)
                    retVal = a.Value.Equals(b.Value);
            }
            else if (!b.HasValue)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Compares two collections that implement <see cref="IList{T}"/> and returns TRUE when both of them are NULL or each of them has the same length and all
        /// their items are equal.
        /// </summary>
        /// <typeparam name="T">type of IList items (must implement IEquatable)</typeparam>
        /// <param name="a">first IList to compare</param>
        /// <param name="b">second IList to compare</param>
        /// <param name="considerNullEquivalentToEmptyList"></param>
        /// <returns></returns>
        public static bool Equals<T>(IList<T> a, IList<T> b, bool considerNullEquivalentToEmptyList = false) where T : IEquatable<T>
        {
            // With the flag set, null is treated as an empty list, so it matches an empty list.
            // Without it, null matches only null.
            if (!considerNullEquivalentToEmptyList &&
                ((a == null && b != null) || (a != null && b == null)))
            {
                return false;
            }

            int count = a?.Count ?? 0;
            if (!count.Equals(b?.Count ?? 0))
                return false;

            if (0 < count)
            {
                for (int i = 0; i < count; i++)
                {
                    // Items go through the null-safe generic overload, so null items at the same
                    // index match.
                    if (!Equals(a[i], b[i]))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares two dictionaries using the provided IEqualityComparer or the default one (obtained by calling EqualityComparer{TKey}.Default) if no IEqualityComparer is provided
        /// </summary>
        /// <typeparam name="TKey">type of keys that are contained in the dictionaries (key can't implement IEquatable because it must be unique and can't be NULL so there's no point)</typeparam>
        /// <typeparam name="TValue">type of values that are contained in the dictionary (must implement IEquatable)</typeparam>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool Equals<TKey, TValue>(IDictionary<TKey, TValue> a, IDictionary<TKey, TValue> b) where TValue : IEquatable<TValue>
        {
            // Null counts as zero entries here, so a null and an empty dictionary compare equal,
            // as do two nulls.
            bool isequal = CollectionsAreSameLength(a, b, out int count);
            if (isequal)
            {
                if (0 < count)
                {
                    foreach (KeyValuePair<TKey, TValue> pair in a)
                    {
                        // A key missing from b fails the match. Since the counts are equal,
                        // matching every key of a means both hold the same keys.
                        isequal = b.TryGetValue(pair.Key, out TValue value) && Equals(pair.Value, value);

                        if (!isequal)
                            break;//at least some value didn't match
                    }
                }
            }

            return isequal;
        }

        /// <summary>
        /// Compares two dictionaries of <see cref="List{T}"/>
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool Equals<TKey, TValue>(IDictionary<TKey, List<TValue>> a, IDictionary<TKey, List<TValue>> b) where TValue : IEquatable<TValue>
        {
            bool isequal = CollectionsAreSameLength(a, b, out int count);
            if (isequal)
            {
                if (0 < count)
                {
                    foreach (KeyValuePair<TKey, List<TValue>> pair in a)
                    {
                        // Lists are compared with null not matching empty, so a null list and an
                        // empty list under the same key differ.
                        isequal = b.TryGetValue(pair.Key, out List<TValue> value) && Equals(pair.Value, value, false);

                        if (!isequal)
                            break;//at least some value didn't match
                    }
                }
            }
            return isequal;
        }

        /// <summary>
        /// Compares two byte arrays and returns TRUE if their length and contents are equal. Optimized for performance.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool Equals(byte[] a, byte[] b)
        {
            bool equal = false;
            if (a != null && b != null)
            {
                if (a.Length == b.Length)
                {
                    equal = true;//guilty until proven different

                    int count = a.Length;
                    for (int i = 0; i < count; i++)
                    {
                        if (a[i] != b[i])
                        {
                            equal = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Two null arrays are equal; a single null array never equals any array, an empty
                // one included.
                equal = a == null && b == null;
            }
            return equal;
        }

        /// <summary>
        /// Compares two arrays of value types and returns TRUE if their length and contents are equal. Optimized for performance using a for loop.
        /// </summary>
        /// <typeparam name="T">array type that must implement <see cref="IEquatable{T}"/></typeparam>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool Equals<T>(T[] a, T[] b) where T : struct, IEquatable<T>
        {
            bool equal = false;
            if (a != null && b != null)
            {
                if (a.Length == b.Length)
                {
                    equal = true;//guilty until proven different

                    int count = a.Length;
                    for (int i = 0; i < count; i++)
                    {
                        if (!a[i].Equals(b[i]))
                        {
                            equal = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                equal = a == null && b == null;
            }
            return equal;
        }

        /// <summary>
        /// Compares two arrays of nullable value types and returns TRUE if their length and contents are equal. Optimized for performance using a for loop.
        /// </summary>
        /// <typeparam name="T">array type that must implement <see cref="IEquatable{T}"/></typeparam>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool Equals<T>(T?[] a, T?[] b) where T : struct, IEquatable<T>
        {
            bool equal = false;
            if (a != null && b != null)
            {
                if (a.Length == b.Length)
                {
                    equal = true;//guilty until proven different

                    int count = a.Length;
                    for (int i = 0; i < count; i++)
                    {
                        // Nullable equality treats two null elements as equal and a null against a
                        // value as unequal.
                        if (!a[i].Equals(b[i]))
                        {
                            equal = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                equal = a == null && b == null;
            }
            return equal;
        }

        public static bool Equals(ushort[] a, ushort[] b)
        {
            bool equal = false;
            if (a != null && b != null)
            {
                var length = a.Length;
                if (length == b.Length)
                {
                    equal = true;
                    for (int i = 0; i < length; i++)
                    {
                        equal = a[i].Equals(b[i]);
                        if (!equal)
                        {
                            break;
                        }
                    }
                }
            }
            else
                equal = a == null && b == null;
            return equal;
        }

        /// <summary>
        /// Safely compares instances of HashSets. Returns false when only one of the HashSet's is null.
        /// 
        /// Set the treatNullAsEmpty to make it compare equal if one of them is null but the other is not null but empty.
        /// </summary>
        public static bool Equals<T>(HashSet<T> a, HashSet<T> b, bool treatNullAsEmpty = false) where T : IEquatable<T>
        {
            // With treatNullAsEmpty, null and empty sets are both empty and compare equal; without
            // it only null counts, so null differs from an empty set. SetEquals ignores order.
            bool aIsEmpty = treatNullAsEmpty ? (a?.Count ?? 0) == 0 : a == null;
            bool bIsEmpty = treatNullAsEmpty ? (b?.Count ?? 0) == 0 : b == null;
            bool eitherNull = aIsEmpty || bIsEmpty;
            return !eitherNull ? a.SetEquals(b) : aIsEmpty == bIsEmpty;
        }

        public static bool Equals(float a, float b, double tolerance = 0.0001)
        {
            // Below magnitude 1 the tolerance is absolute; from 1 upward it is relative to the
            // larger magnitude. 0.5 and 0.50009 differ by 0.00009 and match; 1000 and 1000.05
            // differ by 0.05, which is 0.00005 of 1000, and match. A NaN on either side makes both
            // tests false, so NaN never equals NaN.
            var effectiveTolerance = Math.Max(Math.Abs(a), Math.Abs(b));
            return effectiveTolerance < 1f ? Math.Abs(a - b) <= tolerance : Math.Abs(a - b) / effectiveTolerance <= tolerance;
        }

        public static bool Equals(float? a, float? b, double tolerance = 0.0001)
        {
            return a.HasValue && b.HasValue ? Equals(a.Value, b.Value, tolerance) : !a.HasValue && !b.HasValue;
        }

        public static bool Equals(double a, double b, double tolerance = 0.0001)
        {
            // Same rule as the float overload, computed in double.
            var effectiveTolerance = Math.Max(Math.Abs(a), Math.Abs(b));
            return effectiveTolerance < 1d ? Math.Abs(a - b) <= tolerance : Math.Abs(a - b) / effectiveTolerance <= tolerance;
        }

        public static bool Equals(double? a, double? b, double tolerance = 0.0001)
        {
            return a.HasValue && b.HasValue ? Equals(a.Value, b.Value, tolerance) : !a.HasValue && !b.HasValue;
        }
        #endregion

        #region "Clone & Assign & Clean"

        /// <summary>
        /// Clones a simple array of bytes
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public static void Clone(byte[] source, out byte[] destination)
        {
            // An empty source gives null, not an empty array, so a round trip turns empty into
            // null.
            if (source != null && source.Length > 0)
            {
                destination = new byte[source.Length];
                Array.Copy(source, 0, destination, 0, source.Length);
            }
            else
            {
                destination = null;
            }
        }

        /// <summary>
        /// Clones all the items in an SerializableIList into a List
        /// </summary>
        public static void Clone<T>(this List<T> copyFrom, out List<T> copyTo) where T : class, ICloneable
        {
            int count = copyFrom?.Count ?? 0;
            if (0 < count)
            {
                copyTo = new List<T>(count);
                for (int i = 0; i < count; i++)
                {
                    // A null item stays null, and a Clone result that is not a T also becomes
                    // null.
                    copyTo.Add(copyFrom[i]?.Clone() as T);
                }
            }
            else
            {
                // An empty list gives a new empty list and null gives null, unlike the byte array
                // overload.
                copyTo = copyFrom != null ? new List<T>() : null;
            }
        }

        public static void Clone<TKey, TValue>(Dictionary<TKey, TValue> copyFrom, out Dictionary<TKey, TValue> copyTo) where TValue : class, ICloneable
        {
            int count = copyFrom?.Count ?? 0;
            if (0 < count)
            {
                copyTo = new Dictionary<TKey, TValue>(count);
                foreach (KeyValuePair<TKey, TValue> pair in copyFrom)
                {
                    // Keys are shared and only values are cloned. The copy uses the default key
                    // comparer whatever comparer copyFrom has.
                    copyTo.Add(pair.Key, pair.Value?.Clone() as TValue);
                }
            }
            else
            {
                copyTo = copyFrom != null ? new Dictionary<TKey, TValue>() : null;
            }
        }

        public static void ReduceDictionaryContents<TKey, TValue>(int maxSize, IDictionary<TKey, TValue> dictionary)
        {
            if (dictionary != null)
            {
                var count = dictionary.Count;
                if (count > maxSize)
                {
                    //sort the keys since this is normally a date and will be sequential
                    List<TKey> keysToRemove = new List<TKey>(count);
                    foreach (KeyValuePair<TKey, TValue> pair in dictionary)
                    {
                        keysToRemove.Add(pair.Key);
                    }

                    // Sort throws InvalidOperationException if the keys are not comparable. After
                    // RemoveRange, only keys beyond the first maxSize in sort order are removed,
                    // so maxSize entries remain: with 5 keys and maxSize 3, the 2 highest keys go.
                    // A negative maxSize makes RemoveRange throw.
                    keysToRemove.Sort();
                    keysToRemove.RemoveRange(0, maxSize);

                    foreach (TKey key in keysToRemove)
                    {
                        dictionary.Remove(key);
                    }
                }
            }
        }

        public static void SafeClearAndUnrootList<T>(ref List<T> collection)
        {
            try
            {
                if (collection != null)
                {
                    // Clear empties the list for every other holder of the same instance, not just
                    // this reference. The catch nulls the reference even if Clear throws.
                    collection.Clear();
                    collection = null;
                }
            }
            catch { collection = null; }
        }

        public static void SafeDisposeAndUnrootList<T>(ref List<T> collection) where T : IDisposable
        {
            if (collection == null)
                return;

            // A Dispose that throws, or a null item, ends ForEach at that point; later items are
            // not disposed. The exception is swallowed, and the list is still cleared and nulled.
            try { collection.ForEach(o_ => o_.Dispose()); }
            catch { }

            collection.Clear();
            collection = null;
        }

        public static void SafeDisposeAndUnrootArray<T>(ref T[] arr) where T : IDisposable
        {
            if (arr == null)
                return;

            // Nothing is caught here: an exception from Dispose or a null item propagates and
            // leaves arr set.
            foreach (var item in arr) item.Dispose();
            arr = null;
        }

        /// <summary>
        /// Disposes of and uproots an IDisposable object.
        /// </summary>
        public static void SafeDispose<T>(ref T disposableObj) where T : IDisposable
        {
            // The reference is reset to default whether or not Dispose throws, and the exception
            // is swallowed.
            try
            {
                // For a struct T this test is always true, so the value is disposed and reset to
                // default.
                if (disposableObj != null)
                {
                    disposableObj.Dispose();
                    disposableObj = default(T);
                }
            }
            catch { disposableObj = default(T); }
        }

        public static void Swap<T>(ref T object1, ref T object2)
        {
            T tmp = object1;
            object1 = object2;
            object2 = tmp;
        }
        #endregion

        #region "Misc"

        public static bool AnyNull(params object[] obj)
        {
            // Passing a null array itself throws NullReferenceException; calling with no arguments
            // returns false.
            for (var i = 0; i < obj.Length; i++)
            {
                if (obj[i] == null)
                    return true;
            }
            return false;
        }

        public static bool AllNull(params object[] obj)
        {
            // Calling with no arguments returns true.
            for (var i = 0; i < obj.Length; i++)
            {
                if (obj[i] != null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Compares the first object against all the others using object.Equals()
        /// </summary>
        /// <param name="first"></param>
        /// <param name="others"></param>
        /// <returns></returns>
        public static bool EqualsAny(object first, params object[] others)
        {
            // Contains uses object.Equals, so a null first matches a null entry in others.
            bool equals = others.Contains(first);

            return equals;
        }

        /// <summary>
        /// Safely gets the <see cref="ICollection{T}.Count"/> value from an <see cref="ICollection{T}"/>, without risk of NullReferenceException.
        /// </summary>
        /// <typeparam name="T">the type of the elements of list</typeparam>
        /// <param name="list">List of items we want to find the count of.</param>
        public static int SafeCount<T>(this ICollection<T> list)
        {
            return list != null ? list.Count : 0;
        }

        public static bool SafeSequenceEqual<T>(this ICollection<T> list1, ICollection<T> list2)
        {
            // Null and empty count as the same; otherwise order matters and items use the default
            // equality comparer.
            if (SafeCount(list1) == 0 && SafeCount(list2) == 0) return true;

            if (list1 == null || list2 == null)
                return false;

            return list1.SequenceEqual(list2);
        }

        public static IEnumerable<T> SafeUnion<T>(this IEnumerable<T> list1, IEnumerable<T> list2)
        {
            // Union drops duplicates, but when one side is null the other is returned as it is,
            // duplicates kept.
            if (list1 != null && list2 != null)
                return list1.Union(list2);

            if (list1 == null && list2 == null)
                return Enumerable.Empty<T>();

            if (list2 == null)
                return list1;

            return list2;
        }
        #endregion

        #region "Reflection"

        public static string GetCSharpTypeName(this Type type, bool includeDeclaringType = true)
        {
            string declaringTypeName = String.Empty;
            if (includeDeclaringType)
            {
                // Resolved recursively, so a doubly nested type gets both enclosing names as its
                // prefix.
                Type declaringType = type.DeclaringType;
                if (declaringType != null)
                    declaringTypeName = GetCSharpTypeName(declaringType) + ".";
            }

            string typeName = type.Name;

            // Nullable is checked before IsGenericType because Nullable<int> is itself generic;
            // checking it first yields "int?" rather than "Nullable<int>".
            Type nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null)
                typeName = GetCSharpTypeName(nullable) + "?";
            else if (type.IsGenericType)
                typeName = typeName.Split(new[] { '`' })[0] + "<" + string.Join(",", type.GetGenericArguments().Select(t => GetCSharpTypeName(t, includeDeclaringType && type != t.DeclaringType))) + ">";
            else if (typeName == "String")
                typeName = "string";
            else if (type.IsEnum)
                typeName = type.Name;
            else typeName = GetNumberTypeName(type);

            return declaringTypeName + typeName;
        }

        /// <summary>
        /// Does an "Automatic" comparison between the AutoMember-marked properties on source vs target. Supports underlying types of primitives (incl. numbers and strings), 
        /// bytes, lists, dictionaries of IEquatable, as well as object graphs serialized as IAutoMemberSerializable. 
        /// If encounters an unknown type, does an Equals.
        /// </summary>
        public static bool AutoMemberEquals<T>(this T source, T target) where T : class
        {
            // Null equals only null.
            if (source == null || target == null)
                return source == null && target == null;

            ReflectionMemberInfo[] members = ReflectionUtility.GetMembers(source);
            foreach (ReflectionMemberInfo member in members)
            {
                if (member.HasCustomAttribute<AutoMemberAttribute>(out AutoMemberAttribute attribute))
                {
                    if (attribute.DoEquals)
                    {
                        // Only one check runs per member: with DoEqualsApproximate set, the
                        // approximate comparison decides and the exact one is skipped by
                        // short-circuit; otherwise only the exact comparison runs.
                        if (!(attribute.DoEqualsApproximate || EqualsViaReflection(source, target, member.GetValue)) ||
                            (attribute.DoEqualsApproximate && !EqualsApproximateViaReflection(source, target, member.GetValue)))
                        {//if Equals() check is on, but this property doesn't Equals then the two objects can't be Equal... early out
                            return false;
                        }
                    }
                }
            }

            return true;//nothing failed.. return true then
        }

        /// <summary>
        /// Does an "Automatic" clone of "Deep" type, by looking for AutoMemberAttribute attributes on member variables and cloning the underlying type, uses reflection 
        /// to support arrays, lists, dictionaries, and anything that implements <see cref="ICloneable"/>, but can't clone unknown types.
        /// </summary>
        /// <param name="copyFrom"></param>
        public static object AutoMemberClone(object copyFrom, bool deepCopy = false)
        {
            if (copyFrom == null)
                return null;

            Type type = copyFrom.GetType();
            // Needs a public parameterless constructor on copyFrom's runtime type, or Activator
            // throws MissingMethodException.
            object copyTo = Activator.CreateInstance(type);
            return AutoMemberClone(copyFrom, copyTo, deepCopy);
        }

        /// <summary>
        /// Does an "Automatic" clone of copyFrom across into copyTo, by looking for AutoMemberAttribute attributes on member variables and cloning the underlying type, uses reflection 
        /// to support arrays, lists, dictionaries, and anything that implements <see cref="ICloneable"/>, but can't clone unknown types.
        /// </summary>
        /// <param name="copyFrom">the object to copy the member variables values from</param>
        /// <param name="copyTo">the object that the cloned member variable values will be copied INTO</param>
        public static object AutoMemberClone(object copyFrom, object copyTo, bool deepCopy = false)
        {
            if (copyFrom == null || copyTo == null)
                return null;

            ReflectionMemberInfo[] members = ReflectionUtility.GetMembers(copyFrom);
            foreach (ReflectionMemberInfo member in members)
            {
                // Members without DoClone keep whatever copyTo already holds.
                if (member.HasCustomAttribute<AutoMemberAttribute>(out AutoMemberAttribute attribute) && attribute.DoClone)
                    member.SetValue(copyTo, CloneViaReflection(member.GetValue(copyFrom), deepCopy));
            }

            return copyTo;
        }

        /// <summary>
        /// Does an "Automatic" clearing of the AutoMember-marked properties on the object. Uses reflection 
        /// to support arrays, lists, dictionaries, and anything that implements <see cref="ICloneable"/>, but can't clear unknown types.
        /// </summary>
        /// <param name="obj"></param>
        /// <remarks>Better to keep Set / Get blank if possible, but setting to null if not possible.</remarks>
        public static void AutoMemberClear(object obj)
        {
            ReflectionMemberInfo[] members = ReflectionUtility.GetMembers(obj);
            foreach (ReflectionMemberInfo member in members)
            {
                if (member.HasCustomAttribute<AutoMemberAttribute>(out AutoMemberAttribute attribute) && attribute.DoClear)
                {
                    PropertyInfo propertyInfo = member.PropertyInfo;
                    if (propertyInfo != null)
                    {
                        // Setting null through reflection puts a value-type member back to its
                        // default. A property without a setter throws ArgumentException.
                        propertyInfo.SetValue(obj, null, null);
                    }
                    else
                    {
                        FieldInfo fieldInfo = member.FieldInfo;
                        fieldInfo?.SetValue(obj, null);
                    }
                }
            }
        }
        #endregion

        #region "private"
        private static bool CollectionsAreSameLength<T>(ICollection<T> a, ICollection<T> b, out int aCount)
        {
            // Null counts as length zero, so null and empty pass as the same length.
            aCount = (a != null ? a.Count : 0);
            int bCount = (b != null ? b.Count : 0);
            return aCount == bCount;
        }

        private static bool EqualsViaReflection<T>(T source, T target, Func<T, object> getValue)
        {
            object sourceValue = getValue(source);
            object targetValue = getValue(target);

            if (sourceValue == null || targetValue == null)
                return sourceValue == null && targetValue == null;

            Type sourceType = sourceValue.GetType();

            //check if this is an IEquatable object
            Type ieqt = typeof(IEquatable<>).GetGenericTypeDefinition().MakeGenericType(sourceType);
            if (ieqt.IsAssignableFrom(sourceType))
            {
                // IEquatable<T> declares only this one Equals method. The target is passed boxed
                // and must fit the source type, or Invoke throws ArgumentException.
                MethodInfo equalsMethod = Array.Find(ReflectionUtility.GetMethods(ieqt), x => x.Name == nameof(Equals));
                return Convert.ToBoolean(equalsMethod.Invoke(sourceValue, new[] { targetValue }));
            }
            else
            {
                //NOW check the Equals on system types
                if (sourceType.IsArray)
                {
                    Array sourceArray = sourceValue as Array;
                    Array targetArray = targetValue as Array;
                    if (sourceArray != null && targetArray != null)
                        return CollectionEqualsViaReflection(sourceArray, targetArray);
                }
                else if (typeof(IDictionary).IsAssignableFrom(sourceType))
                {
                    IDictionary sourceDic = sourceValue as IDictionary;
                    IDictionary targetDic = targetValue as IDictionary;
                    if (sourceDic != null && targetDic != null)
                    {
                        if (sourceDic.Count != targetDic.Count)
                            return false;

                        //Compare each element
                        IDictionaryEnumerator ie = sourceDic.GetEnumerator();
                        while (ie.MoveNext())
                        {
                            object sourceItem = ie.Value;
                            object targetItem = targetDic[ie.Key];
                            if (sourceItem == null)
                            {
                                // The non-generic indexer returns null both for a missing key and
                                // for a key stored with a null value, so Contains tells the two
                                // apart. A null source value matches only a present key holding
                                // null.
                                if (targetItem != null || !targetDic.Contains(ie.Key))
                                {
                                    return false; //No match found
                                }
                            }
                            else
                            {
                                // Nested values are compared with an identity getter, so the same
                                // rules apply at every level.
                                if (!EqualsViaReflection(sourceItem, targetItem, x => x))
                                {
                                    return false; //No match found
                                }
                            }
                        }

                        return true;
                    }
                }
                else if (typeof(ICollection).IsAssignableFrom(sourceType))
                {
                    ICollection one = sourceValue as ICollection;
                    ICollection two = targetValue as ICollection;
                    if (one != null && two != null)
                        return CollectionEqualsViaReflection(one, two);
                }
                else
                {
                    //check if this is an IEquatable Set
                    Type type = sourceType.GenericTypeArguments.Length == 1
                        ? sourceType.GetGenericTypeDefinition()
                        : null;
                    // The generic definition is closed over object only to test which interfaces
                    // it has; for example, HashSet<int> is tested as HashSet<object>. Sets reach
                    // this branch because HashSet<T> does not implement the non-generic
                    // ICollection handled above.
                    if (type != null && typeof(ISet<object>).IsAssignableFrom(type.MakeGenericType(typeof(object))))
                    {
                        // Sets of different concrete types are not compared and end up as not
                        // equal.
                        if (sourceType == targetValue.GetType())//don't use sourceCollectionTypeDef (since it's a Definition)
                        {
                            MethodInfo mi = sourceValue.GetType().GetMethod(nameof(ISet<object>.SetEquals));
                            var result = mi.Invoke(sourceValue, new[] { targetValue });
                            return Convert.ToBoolean(result);
                        }
                    }
                    else if (type != null && typeof(ICollection<object>).IsAssignableFrom(type.MakeGenericType(typeof(object))))
                    {
                        //check if this is an IEquatable Collection
                        if (sourceValue.GetType() == targetValue.GetType())//don't use sourceCollectionTypeDef (since it's a Definition)
                        {
                            Type[] arguments = targetValue.GetType().GetGenericArguments();
                            MethodInfo mi =
                                typeof(Enumerable).GetMethods(BindingFlags.Public | BindingFlags.Static)
                                    .First(m => m.Name == nameof(Enumerable.SequenceEqual) && m.GetParameters().Length == 2)
                                    .MakeGenericMethod(arguments);
                            var result = mi.Invoke(null, new[] { sourceValue, targetValue });
                            return Convert.ToBoolean(result);
                        }
                    }
                    else
                    {
                        //try Equals only as last resort
                        return sourceValue.Equals(targetValue);
                    }
                }
            }

            // Reached when the target is not the same kind of collection as the source, or when
            // the concrete types differ; all of these count as not equal.
            return false;
        }

        private static bool EqualsApproximateViaReflection<T>(T source, T target, Func<T, object> getValue)
        {
            object sourceValue = getValue(source);
            object targetValue = getValue(target);

            if (sourceValue == null || targetValue == null)
                return sourceValue == null && targetValue == null;

            Type sourceType = sourceValue.GetType();
            // Uses a fixed absolute tolerance of 0.001, not the relative one of the public Equals
            // overloads: 1000.0 and 1000.0009 match, while 1.0 and 1.002 do not. The cast throws
            // InvalidCastException if the target holds another type.
            if (sourceType == typeof(double))
                return Math.Abs((double)sourceValue - (double)targetValue) < 0.001;
            if (sourceType == typeof(float))
                return Math.Abs((float)sourceValue - (float)targetValue) < 0.001;

            if (sourceType == typeof(double?))
                return Math.Abs(((double?)sourceValue).Value - ((double?)targetValue).Value) < 0.001;
            if (sourceType == typeof(float?))
                return Math.Abs(((float?)sourceValue).Value - ((float?)targetValue).Value) < 0.001;

            //for all other types, fall back on non-approximate equality
            return EqualsViaReflection(source, target, getValue);
        }

        private static bool CollectionEqualsViaReflection<S, T>(S collection1, T collection2) where S : class, ICollection where T : class, ICollection
        {
            if (collection1 == null && collection2 == null)
                return true;

            if ((collection1 == null || collection2 == null) || (collection1.Count != collection2.Count))
                return false;

            //Compare each element
            IEnumerator ie = ((IEnumerable)collection1).GetEnumerator();
            IEnumerator ie2 = ((IEnumerable)collection2).GetEnumerator();
            // The counts were checked equal above, so both enumerators run out together. Each pair
            // is compared recursively through the enumerators' Current.
            while (ie.MoveNext() && ie2.MoveNext())
            {
                if (!EqualsViaReflection(ie, ie2, e => e.Current))
                    return false;
            }

            return true;
        }

        private static object CloneViaReflection(object copyFrom, bool deepCopy)
        {
            //Cloning something without underlying type (or cloning a string) doesn't require deep-copying underlying type
            if (copyFrom == null || copyFrom is string)
                return copyFrom;

            Type type = copyFrom.GetType();

            //check if this is an automember graph object or bit array or other ICloneable object
            ICloneable automember = deepCopy && type.IsArray && type.GetArrayRank() == 1 ? null : copyFrom as ICloneable;
            if (automember != null)
            {
                return automember.Clone();
            }

            //If we're here then we're dealing with a collection from a 3rd party external assembly/namespace so have to use reflection to deep clone it
            Array sourceArray = copyFrom as Array;
            if (sourceArray != null)
            {
                int length = sourceArray.Length;
                Array targetArray = (Array)Activator.CreateInstance(type, new object[] { length });
                for (int i = 0; i < length; i++)
                {
                    object value = sourceArray.GetValue(i);
                    targetArray.SetValue(deepCopy ? CloneViaReflection(value, deepCopy) : value, i);
                }

                return targetArray;
            }

            //Implements IList
            IList sourceList = copyFrom as IList;
            if (sourceList != null)
            {
                // The new list is built from the source's runtime type and needs a public
                // parameterless constructor. With deepCopy each item is cloned recursively;
                // otherwise items are shared.
                IList targetList = (IList)Activator.CreateInstance(type);
                foreach (object item in sourceList)
                    targetList.Add(deepCopy ? CloneViaReflection(item, deepCopy) : item);

                return targetList;
            }

            //Implements IDictionary
            IDictionary sourceDictionary = copyFrom as IDictionary;
            if (sourceDictionary != null)
            {
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
                IDictionaryEnumerator enumerator = sourceDictionary.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // With deepCopy both keys and values are cloned. The indexer overwrites rather
                    // than throws, so keys that clone to equal values collapse into one entry.
                    dictionary[deepCopy ? CloneViaReflection(enumerator.Key, deepCopy) : enumerator.Key] = deepCopy
                        ? CloneViaReflection(enumerator.Value, deepCopy)
                        : enumerator.Value;
                }

                return dictionary;
            }

            //can't deep copy without an indexer, must just copy across the object
            return copyFrom;
        }

        private static string GetNumberTypeName(Type type)
        {
            TypeCode code = Type.GetTypeCode(type);
            switch (code)
            {
                case TypeCode.Byte:
                    return "byte";
                case TypeCode.SByte:
                    return "sbyte";
                case TypeCode.Char:
                    return "char";
                case TypeCode.Double:
                    return "double";
                case TypeCode.Int16:
                    return "short";
                case TypeCode.Int32:
                    return "int";
                case TypeCode.Int64:
                    return "long";
                case TypeCode.Single:
                    return "float";
                case TypeCode.UInt16:
                    return "ushort";
                case TypeCode.UInt32:
                    return "uint";
                case TypeCode.UInt64:
                    return "ulong";
                default:
                    return type.Name;
            }
        }
        #endregion

        #endregion
    }
}
