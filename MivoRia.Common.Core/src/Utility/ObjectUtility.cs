/*
 * Static helpers that compare, copy, clear and dispose objects and collections with consistent
 * null handling, plus a formatter that spells a Type the way C# source writes it. The typed Equals
 * overloads handle nullables, lists, dictionaries, arrays, sets and floating-point values. The
 * dictionary overloads reuse CollectionsAreSameLength and call back into the other Equals
 * overloads for each value. The AutoMember methods walk the members reported by
 * ReflectionUtility.GetMembers and act only on those whose AutoMemberAttribute has the matching
 * flag. They pass each value to EqualsViaReflection, EqualsApproximateViaReflection or
 * CloneViaReflection, which choose a strategy from the value's runtime type and recurse into
 * array, collection and dictionary elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Core.Utility
{
    public static class ObjectUtility
    {
        /// <summary>
        /// Both null counts as equal and exactly one null as unequal; otherwise the type's own
        /// IEquatable&lt;T&gt;.Equals decides.
        /// </summary>
        public static bool Equals<T>(T a, T b) where T : IEquatable<T>
        {
            return a != null && b != null ? a.Equals(b) : a == null && b == null;
        }

        public static bool Equals<T>(T? a, T? b) where T : struct, IEquatable<T>
        {
            // Starts false so that the cases where only one side has a value fall through to an
            // unequal result without a branch of their own.
            var aEqualsB = false;
            if (a != null)
            {
                if (b != null)
                {
                    aEqualsB = a.Value.Equals(b.Value);
                }
            }
            else
            {
                if (b == null)
                {
                    aEqualsB = true;
                }
            }

            return aEqualsB;
        }

        /// <summary>
        /// Compares two lists element by element in order. When considerNullEquivalentToEmptyList
        /// is false, a null list only equals another null list. When it is true, null and an empty
        /// list both count as zero elements, so null versus an empty list returns true.
        /// </summary>
        public static bool Equals<T>(IList<T> a, IList<T> b, bool considerNullEquivalentToEmptyList = false) where T : IEquatable<T>
        {
            if (!considerNullEquivalentToEmptyList)
            {
                if ((a == null && b != null) || (b == null && a != null))
                {
                    return false;
                }
            }

            // A null list is treated as having zero elements, so the size check below also covers
            // the null-equals-empty case when the flag is set.
            int sizeA = a != null ? a.Count : 0;
            if (!sizeA.Equals(b != null ? b.Count : 0))
            {
                return false;
            }

            // Reaching here with sizeA at zero means both lists are null or empty; the positive
            // size also guarantees that neither list is null before indexing.
            if (0 < sizeA)
            {
                for (int index = 0; index < sizeA; index++)
                {
                    // Binds to the Equals<T>(T, T) overload, so two null elements compare equal.
                    if (!Equals(a[index], b[index]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Dictionaries are equal when they hold the same number of entries and every key of a is
        /// in b with an equal value. Because null counts as zero entries, null and an empty
        /// dictionary compare equal, and so do two nulls.
        /// </summary>
        public static bool Equals<TKey, TValue>(IDictionary<TKey, TValue> a, IDictionary<TKey, TValue> b) where TValue : IEquatable<TValue>
        {
            // Matching counts plus every key of a found in b is a full match, since dictionary
            // keys are unique; b needs no separate pass.
            if (!CollectionsAreSameLength(a, b, out var aCount))
            {
                return false;
            }

            // A zero count can mean a is null, so the loop is skipped before anything dereferences
            // a or b.
            if (aCount > 0)
            {
                foreach (var item in a)
                {
                    // A null value in a matches only a null value in b.
                    if (!(b.TryGetValue(item.Key, out var bvalue) && Equals(item.Value, bvalue)))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the same key-by-key scheme as the overload above. Here each value is a list,
        /// compared in order through the IList overload with its default flag, so a null list value
        /// only matches another null list value.
        /// </summary>
        public static bool Equals<TKey, TValue>(IDictionary<TKey, List<TValue>> a, IDictionary<TKey, List<TValue>> b) where TValue : IEquatable<TValue>
        {
            if (!CollectionsAreSameLength(a, b, out var aCount))
            {
                return false;
            }

            if (aCount > 0)
            {
                foreach (var item in a)
                {
                    // For example, the lists [1, 2] and [2, 1] under the same key make the
                    // dictionaries unequal.
                    if (!(b.TryGetValue(item.Key, out var bvalue) && Equals(item.Value, bvalue)))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Byte arrays are equal when both are null, or when both are non-null with the same length
        /// and identical bytes; the loop stops at the first mismatch.
        /// </summary>
        public static bool Equals(byte[] a, byte[] b)
        {
            var equal = false;
            if (a != null && b != null)
            {
                if (a.Length == b.Length)
                {
                    equal = true;
                    for (var i = 0; i < a.Length; i++)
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
                equal = (a == null && b == null);
            }

            return equal;
        }

        /// <summary>
        /// Applies the byte-array rule to any equatable struct element type, comparing each pair
        /// with T.Equals.
        /// </summary>
        public static bool Equals<T>(T[] a, T[] b) where T : struct, IEquatable<T>
        {
            var equal = false;
            if (a != null && b != null)
            {
                if (a.Length == b.Length)
                {
                    equal = true;
                    for (var i = 0; i < a.Length; i++)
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
                equal = (a == null && b == null);
            }

            return equal;
        }

        public static bool Equals<T>(T?[] a, T?[] b) where T : struct, IEquatable<T>
        {
            var equal = false;
            if (a != null && b != null)
            {
                if (a.Length == b.Length)
                {
                    equal = true;
                    for (var i = 0; i < a.Length; i++)
                    {
                        // Goes through Nullable<T>.Equals, so two slots without a value compare
                        // equal and a slot with a value never equals an empty one.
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
                equal = (a == null && b == null);
            }

            return equal;
        }

        public static bool Equals(ushort[] a, ushort[] b)
        {
            var equal = false;
            if (a != null && b != null)
            {
                var length = a.Length;
                if (length == b.Length)
                {
                    equal = true;
                    for (var i = 0; i < length; i++)
                    {
                        // The flag is overwritten with each element's result, and the break keeps
                        // the first false as the final answer.
                        equal = a[i].Equals(b[i]);
                        if (!equal)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                equal = (a == null && b == null);
            }

            return equal;
        }

        /// <summary>
        /// With treatNullAsEmpty, a null set and an empty set are both treated as absent, so any
        /// mix of null and empty compares equal. Without the flag, only null counts as absent.
        /// </summary>
        public static bool Equals<T>(HashSet<T> a, HashSet<T> b, bool treatNullAsEmpty) where T : IEquatable<T>
        {
            var anull = treatNullAsEmpty ? (a?.Count ?? 0) == 0 : (a == null);
            var bnull = treatNullAsEmpty ? (b?.Count ?? 0) == 0 : (b == null);

            // Two present sets go through SetEquals, which ignores order; otherwise the result is
            // true only when both sides are absent.
            return !anull && !bnull ? a.SetEquals(b) : anull == bnull;

        }

        /// <summary>
        /// Below a magnitude of 1 the tolerance is absolute; from 1 upward it is relative to the
        /// larger magnitude. For example, 1000 and 1000.05 differ by 0.05, and 0.05 / 1000.05 is
        /// about 0.00005, within the default 0.0001, so they match. By contrast, 0.5 and 0.5002
        /// differ by 0.0002 and do not.
        /// </summary>
        public static bool Equals(float a, float b, double tolerance = 0.0001)
        {
            //Acoommodate a little bit of floating point error here
            var largest = Math.Max(Math.Abs(a), Math.Abs(b));
            return largest < 1.0f
                ? Math.Abs(a - b) <= tolerance
                : ((Math.Abs(a - b) / largest) <= tolerance);
        }

        /// <summary>
        /// Two values go through the float overload with the same tolerance; two nulls are equal
        /// and one null is not.
        /// </summary>
        public static bool Equals(float? a, float? b, double tolerance = 0.0001)
        {
            //Acoommodate a little bit of floating point error here
            return a.HasValue && b.HasValue ? Equals(a.Value, b.Value, tolerance) : !a.HasValue && !b.HasValue;
        }


        /// <summary>
        /// Uses the same absolute-below-one, relative-from-one rule as the float overload, in
        /// double precision. For example, 2.0 and 2.0001 differ by 0.0001, which is about 0.00005
        /// relative to 2.0001, so they compare equal.
        /// </summary>
        public static bool Equals(double a, double b, double tolerance = 0.0001)
        {
            //Acoommodate a little bit of floating point error here
            var largest = Math.Max(Math.Abs(a), Math.Abs(b));
            return largest < 1.0d
                ? Math.Abs(a - b) <= tolerance
                : ((Math.Abs(a - b) / largest) <= tolerance);
        }

        public static bool Equals(double? a, double? b, double tolerance = 0.0001)
        {
            //Acoommodate a little bit of floating point error here
            return a.HasValue && b.HasValue ? Equals(a.Value, b.Value, tolerance) : !a.HasValue && !b.HasValue;
        }

        /// <summary>
        /// Copies a byte array into a new array of the same length. A null source and an empty
        /// source both yield a null destination, so the two cannot be told apart afterwards.
        /// </summary>
        public static void Clone(byte[] source, out byte[] destination)
        {
            if (source != null)
            {
                var length = source.Length;
                if (length > 0)
                {
                    destination = new byte[length];
                    Array.Copy(source, 0, destination, 0, length);
                }
                else
                {
                    destination = null;
                }
            }
            else
            {
                destination = null;
            }
        }

        /// <summary>
        /// Builds a new list whose items are each produced by the source item's Clone. A null
        /// source yields null, while an empty source yields a new empty list.
        /// </summary>
        public static void Clone<T>(List<T> copyFrom, out List<T> copyTo) where T : class, ICloneable
        {
            int count = copyFrom?.Count ?? 0;
            if (0 < count)
            {
                copyTo = new List<T>(count);
                for (var i = 0; i < count; i++)
                {
                    // Null items stay null, and a Clone result that is not a T also becomes null
                    // because of the as cast.
                    copyTo.Add(copyFrom[i]?.Clone() as T);
                }
            }
            else
            {
                copyTo = copyFrom != null ? new List<T>() : null;
            }
        }

        /// <summary>
        /// Keys are copied by reference and only values are cloned. Null and empty sources map to
        /// null and to a new empty dictionary, as in the list overload.
        /// </summary>
        public static void Clone<TKey, TValue>(Dictionary<TKey, TValue> copyFrom, out Dictionary<TKey, TValue> copyTo)
            where TValue : class, ICloneable
        {
            int count = copyFrom?.Count ?? 0;
            if (0 < count)
            {
                copyTo = new Dictionary<TKey, TValue>(count);
                foreach (var item in copyFrom)
                {
                    copyTo.Add(item.Key, item.Value?.Clone() as TValue);
                }
            }
            else
            {
                copyTo = copyFrom != null ? new Dictionary<TKey, TValue>() : null;
            }
        }

        /// <summary>
        /// Shrinks a dictionary to maxSize entries, keeping the entries whose keys come first in
        /// the default sort order and removing the rest. For example, keys 5, 1, 3, 4 with maxSize
        /// 2 sort to 1, 3, 4, 5; 1 and 3 are kept and 4 and 5 are removed.
        /// </summary>
        public static void ReduceDictionaryContents<TKey, TValue>(int maxSize, IDictionary<TKey, TValue> dictionary)
        {
            if (dictionary != null)
            {
                int dictCount = dictionary.Count;
                if (dictCount > maxSize)
                {
                    // Keys are copied out first because removing entries while enumerating the
                    // dictionary would invalidate its enumerator.
                    var keys = new List<TKey>(dictCount);

                    foreach (KeyValuePair<TKey, TValue> pair in dictionary)
                    {
                        keys.Add(pair.Key);
                    }

                    // Sorting uses the default comparer for TKey, so the keys must be comparable.
                    keys.Sort();

                    // After this call, keys holds only the entries to delete: those beyond the
                    // first maxSize in sorted order.
                    keys.RemoveRange(0, maxSize);

                    foreach (TKey key in keys)
                    {
                        dictionary.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Empties the list and sets the caller's reference to null; if Clear throws, the exception
        /// is swallowed and the reference is still nulled.
        /// </summary>
        public static void SafeClearAndUnrootList<T>(ref List<T> collection)
        {
            try
            {
                if (collection != null)
                {
                    collection.Clear();
                    collection = null;
                }
            }
            catch
            {
                collection = null;
            }
        }

        public static void SafeDisposeAndUnrootList<T>(ref List<T> collection) where T : IDisposable
        {
            if (collection == null)
            {
                return;
            }

            try
            {
                // An exception from one Dispose stops ForEach at that item and is swallowed, so
                // later items are not disposed; the list is still cleared and nulled below.
                collection.ForEach(o_ => o_.Dispose());
            }
            catch { }

            collection.Clear();
            collection = null;
        }

        /// <summary>
        /// Disposes each element and then nulls the caller's reference; an exception from Dispose
        /// propagates out of the loop before arr is reset.
        /// </summary>
        public static void SafeDisposeAndUnrootArray<T>(ref T[] arr) where T : IDisposable
        {
            if (arr == null)
            {
                return;
            }

            foreach (T item in arr)
            {
                item.Dispose();
            }
            arr = null;
        }

        /// <summary>
        /// Disposes the object and resets the variable to default. If Dispose throws, the exception
        /// is swallowed and the variable is still reset.
        /// </summary>
        public static void SafeDispose<T>(ref T disposableObj) where T : IDisposable
        {
            try
            {
                if (disposableObj != null)
                {
                    disposableObj.Dispose();
                    disposableObj = default;
                }
            }
            catch
            {
                disposableObj = default;
            }
        }

        public static void Swap<T>(ref T object1, ref T object2)
        {
            var temp = object1;
            object1 = object2;
            object2 = temp;
        }

        /// <summary>
        /// Returns true at the first null argument; with no arguments it returns false.
        /// </summary>
        public static bool AnyNull(params object[] obj)
        {
            for (int index = 0; index < obj.Length; index++)
            {
                if (obj[index] == null)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Returns false at the first non-null argument; with no arguments it returns true.
        /// </summary>
        public static bool AllNull(params object[] obj)
        {
            for (int index = 0; index < obj.Length; index++)
            {
                if (obj[index] != null)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool EqualsAny(object first, params object[] others)
        {
            // Uses default equality through Enumerable.Contains, so a null first matches a null
            // entry in others.
            return others.Contains(first);
        }

        public static int SafeCount<T>(this ICollection<T> list)
        {
            // Extension that treats a null collection as having zero items.
            return list == null ? 0 : list.Count;
        }

        /// <summary>
        /// A null or empty collection counts as empty, so null and an empty list compare equal.
        /// Otherwise both must be non-null and hold the same items in the same order.
        /// </summary>
        public static bool SafeSequenceEqual<T>(this ICollection<T> list1, ICollection<T> list2)
        {
            bool aIsNull = (list1.SafeCount() == 0);
            bool bIsNull = (list2.SafeCount() == 0);

            // With one side empty and the other not, the first test fails, and the second fails
            // either on the null side or in SequenceEqual; for example, null versus [1] gives
            // false.
            return aIsNull && bIsNull || (list1 != null && list2 != null && list1.SequenceEqual(list2));
        }

        /// <summary>
        /// Union yields the distinct items of both sequences. When only one side is non-null, that
        /// sequence is returned as is, duplicates included, and two nulls give an empty sequence.
        /// </summary>
        public static IEnumerable<T> SafeUnion<T>(this IEnumerable<T> list1, IEnumerable<T> list2)
        {
            if (list1 != null && list2 != null)
            {
                return list1.Union(list2);
            }

            if (list1 == null && list2 == null)
            {
                return Enumerable.Empty<T>();
            }

            return list2 ?? list1;
        }

        /// <summary>
        /// Spells a Type as C# source would: nested types get their declaring types as a prefix,
        /// Nullable&lt;T&gt; becomes T?, generic types list their arguments in angle brackets, and
        /// numeric types get keyword names. For example, Dictionary&lt;string, int?&gt; renders as
        /// Dictionary&lt;string,int?&gt;, with the string argument mapped by name and int? through
        /// the nullable branch.
        /// </summary>
        public static string GetCSharpTypeName(this Type type, bool includeDeclaringType = true)
        {
            var declaringTypeName = "";

            if (includeDeclaringType)
            {
                var dt = type.DeclaringType;
                if (dt != null)
                {
                    // The recursion builds the whole chain, so a type nested two levels deep gets
                    // both outer names joined by dots.
                    declaringTypeName = GetCSharpTypeName(dt) + ".";
                }
            }

            var typeName = type.Name;

            var underlyingType = Nullable.GetUnderlyingType(type);
            if (underlyingType != null)
            {
                // Checked before the generic branch because Nullable<T> is itself generic and
                // would otherwise render as Nullable<...>.
                typeName = GetCSharpTypeName(underlyingType) + "?";
            }
            else if (type.IsGenericType)
            {
                // Cuts off the backtick suffix that carries the arity. Each argument drops the
                // declaring-type prefix when it is nested inside the type being printed.
                typeName = typeName.Split('`')[0] +
                    $"<{string.Join(",", type.GetGenericArguments().Select(t => GetCSharpTypeName(t, includeDeclaringType && type != t.DeclaringType)))}>";
            }
            else if (typeName == nameof(String))
            {
                // Compares only the short name, so any type whose Name is String is printed as
                // string.
                typeName = "string";
            }
            else if (type.IsEnum)
            {
                // This branch is needed because Type.GetTypeCode returns the underlying integer
                // code for an enum, which would otherwise print the enum as int or a similar
                // keyword.
                typeName = type.Name;
            }
            else
            {
                // Types without a keyword mapping here, such as bool or decimal, come back with
                // their plain Name, for example Boolean.
                typeName = GetNumberTypeName(type);
            }

            return declaringTypeName + typeName;
        }

        /// <summary>
        /// implicitly calls the IEquatable<T>.Equals(T other) method on every member of the object calling it
        /// that is marked with the AutoMemberAttribute
        /// </summary>
        public static bool AutoMemberEquals<T>(T source, T target) where T : class
        {
            // Two nulls are equal and one null is not, decided before reflection touches either
            // object.
            if (source == null || target == null)
            {
                return source == null && target == null;
            }

            // Members come from source, and target is read through the same member objects.
            var members = ReflectionUtility.GetMembers(source);
            foreach (var memberInfo in members)
            {

                // Only members flagged with DoEquals take part. DoEqualsApproximate switches that
                // member to the tolerance comparison for floating-point values.
                if (memberInfo.HasCustomAttribute(out AutoMemberAttribute attr) && attr.DoEquals)
                {
                    var eq = attr.DoEqualsApproximate ? EqualsApproximateViaReflection<object>
                    (source, target, memberInfo.GetValue) : EqualsViaReflection<object>(source, target, memberInfo.GetValue);

                    if (!eq)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// attempts to duplicate all of the values contained in the source object.
        /// </summary>
        public static object AutoMemberClone(object copyFrom, bool deepCopy = false)
        {
            // A null source yields null without creating anything.
            if (copyFrom == null)
            {
                return null;
            }

            var fromType = copyFrom.GetType();
            // Activator.CreateInstance with no arguments needs a public parameterless constructor
            // on the runtime type.
            var copyTo = Activator.CreateInstance(fromType);
            // The two-argument overload fills the new instance; members without DoClone keep
            // whatever the constructor set.
            return AutoMemberClone(copyFrom, copyTo, deepCopy);
        }

        /// <summary>
        /// attempts to duplicate all of the values contained in the source object.
        /// </summary>
        public static object AutoMemberClone(object copyFrom, object copyTo, bool deepCopy = false)
        {
            // Returns null rather than copyTo when either side is null, so a null result does not
            // tell which argument was missing.
            if (copyFrom == null || copyTo == null)
            {
                return null;
            }

            var members = ReflectionUtility.GetMembers(copyFrom);
            foreach (var memberInfo in members)
            {
                if (memberInfo.HasCustomAttribute(out AutoMemberAttribute attr) && attr.DoClone)
                {
                    var srcValue = memberInfo.GetValue(copyFrom);
                    // With deepCopy false, arrays, lists and dictionaries still get fresh
                    // containers holding the same elements, and other non-cloneable objects are
                    // shared.
                    memberInfo.SetValue(copyTo, CloneViaReflection(srcValue, deepCopy));
                }
            }

            return copyTo;
        }

        /// <summary>
        /// Will clear all of the marked fields for an object
        /// </summary>
        public static void AutoMemberClear(object obj)
        {
            // Flagged members are set to null, properties through PropertyInfo and otherwise
            // fields through FieldInfo.
            var members = ReflectionUtility.GetMembers(obj);
            foreach (var memberInfo in members)
            {
                if (memberInfo.HasCustomAttribute(out AutoMemberAttribute attrib) && attrib.DoClear)
                {
                    var property = memberInfo.PropertyInfo;
                    if (property != null)
                    {
                        property.SetValue(obj, null);
                    }
                    else
                    {
                        var field = memberInfo.FieldInfo;
                        // A member that is neither a property nor a field is skipped by the
                        // null-conditional call.
                        field?.SetValue(obj, null);
                    }
                }
            }
        }


        /// <summary>
        /// Null counts as zero, so null and empty have the same length. aCount is returned so
        /// callers can skip iteration when it is zero.
        /// </summary>
        private static bool CollectionsAreSameLength<T>(ICollection<T> a, ICollection<T> b, out int aCount)
        {
            aCount = a != null ? a.Count : 0;
            int bCount = b != null ? b.Count : 0;
            return aCount == bCount;
        }

        /// <summary>
        /// Compares the values that getValue extracts from source and target, choosing a strategy
        /// from the runtime type of the source value. The order is: IEquatable of that type,
        /// arrays, non-generic dictionaries, non-generic collections, generic sets, generic
        /// collections, and finally the value's own Equals. Paths that produce no answer, such as a
        /// set whose target has a different runtime type, end in false.
        /// </summary>
        private static bool EqualsViaReflection<T>(T source, T target, Func<T, object> getValue)
        {
            var sourceValue = getValue(source);
            var targetValue = getValue(target);

            if (sourceValue != null && targetValue != null)
            {
                Type valueType = sourceValue.GetType();
                // Builds IEquatable<X> for the runtime type X, for example IEquatable<string> for
                // a string value, and tests whether X implements it.
                var equatableType = typeof(IEquatable<object>).GetGenericTypeDefinition().MakeGenericType(valueType);
                if (equatableType.IsAssignableFrom(valueType))
                {
                    // Takes Equals from the interface's methods, so the call reaches the type's
                    // IEquatable implementation.
                    var methodInfo = Array.Find(ReflectionUtility.GetMethods(equatableType), x => x.Name == nameof(Equals));
                    return Convert.ToBoolean(methodInfo.Invoke(sourceValue, new object[] { targetValue }));
                }
                else if (valueType.IsArray)
                {
                    // Arrays are compared element by element in enumeration order through
                    // CollectionEqualsViaReflection.
                    var srcArr = sourceValue as Array;
                    if (srcArr != null)
                    {
                        var targetArr = targetValue as Array;
                        if (targetArr != null)
                        {
                            return CollectionEqualsViaReflection(srcArr, targetArr);
                        }
                    }
                }
                else if (typeof(IDictionary).IsAssignableFrom(valueType))
                {
                    var srcDictionary = sourceValue as IDictionary;
                    if (srcDictionary != null)
                    {
                        var targetDictionary = targetValue as IDictionary;
                        if (targetDictionary != null)
                        {
                            // Since keys are unique, matching counts plus every source key found
                            // with an equal value is a full match.
                            if (srcDictionary.Count != targetDictionary.Count)
                            {
                                return false;
                            }
                            var enumerator = srcDictionary.GetEnumerator();
                            while (enumerator.MoveNext())
                            {
                                var srcVal = enumerator.Value;
                                // The non-generic indexer of Dictionary and Hashtable returns null
                                // for a missing key instead of throwing, which is why a null
                                // result is checked again with Contains.
                                var targetVal = targetDictionary[enumerator.Key];
                                if (srcVal == null)
                                {
                                    // A null source value matches only when the target also holds
                                    // that key with a null value.
                                    if (targetVal != null || !targetDictionary.Contains(enumerator.Key))
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    // Non-null values recurse with an identity getter, so nested
                                    // collections inside the dictionary use the same dispatch; a
                                    // null target value then yields false.
                                    var eq = EqualsViaReflection(srcVal, targetVal, t => t);
                                    if (!eq)
                                        return false;
                                }
                            }
                            return true;
                        }
                    }
                }
                else if (typeof(ICollection).IsAssignableFrom(valueType))
                {
                    // Reached by non-generic collections that are neither arrays nor dictionaries,
                    // List<T> among them.
                    var collection = sourceValue as ICollection;
                    if (collection != null)
                    {
                        var collection2 = targetValue as ICollection;
                        if (collection2 != null)
                        {
                            return CollectionEqualsViaReflection(collection, collection2);
                        }
                    }
                }
                else
                {
                    // GenericTypeArguments is an empty array when there are no generic type arguments
                    var genericDeclaringType = valueType.GenericTypeArguments.Length == 1 ? valueType.GetGenericTypeDefinition() : null;

                    // Closing the definition over object, for example HashSet<> into
                    // HashSet<object>, tests whether the generic type is a set regardless of its
                    // element type.
                    if (genericDeclaringType != null && typeof(ISet<object>).IsAssignableFrom(genericDeclaringType.MakeGenericType(typeof(object))))
                    {
                        // SetEquals ignores order and duplicates, and it is only tried when both
                        // values have the same runtime type.
                        if (valueType == targetValue.GetType())
                        {
                            var methodInfo = sourceValue.GetType().GetMethod("SetEquals");
                            var res = methodInfo.Invoke(sourceValue, new object[] { targetValue });
                            return Convert.ToBoolean(res);
                        }
                    }
                    else if (genericDeclaringType != null && typeof(ICollection<object>).IsAssignableFrom(genericDeclaringType.MakeGenericType(typeof(object))))
                    {
                        if (sourceValue.GetType() == targetValue.GetType())
                        {
                            // The SequenceEqual overload is closed over the value's own generic
                            // argument, so elements are compared in order with that type's default
                            // equality.
                            var argsTypes = targetValue.GetType().GetGenericArguments();
                            // Enumerable.SequenceEqual is public. The overload without a comparer
                            // takes two parameters.
                            var methodInfo = Array.Find(typeof(Enumerable).GetMethods(BindingFlags.Public | BindingFlags.Static), m => m.Name == "SequenceEqual" && m.GetParameters().Length == 2).MakeGenericMethod(argsTypes);
                            var res = methodInfo.Invoke(null, new[] { sourceValue, targetValue });
                            return Convert.ToBoolean(res);
                        }
                    }
                    else
                    {
                        // Every other type falls back to the value's own Equals override.
                        return sourceValue.Equals(targetValue);
                    }
                }
            }
            else
            {
                return sourceValue == null && targetValue == null;
            }

            return false;
        }

        /// <summary>
        /// For double and float values, two values match when they differ by less than 0.001 in
        /// absolute terms, regardless of magnitude; other types use the exact comparison. For
        /// example, 1.2345 and 1.2349 differ by 0.0004 and match, while 1000.0 and 1000.002 differ
        /// by 0.002 and do not.
        /// </summary>
        private static bool EqualsApproximateViaReflection<T>(T source, T target, Func<T, object> getValue)
        {
            var sourceValue = getValue(source);
            var targetValue = getValue(target);

            if (sourceValue != null && targetValue != null)
            {
                var valueType = sourceValue.GetType();
                if (valueType == typeof(double))
                {
                    return Math.Abs(((double)sourceValue - (double)targetValue)) < 1e-3;
                }
                else if (valueType == typeof(float))
                {
                    return Math.Abs(((float)sourceValue - (float)targetValue)) < 1e-3;
                }
                else if (valueType == typeof(double?))
                {
                    return Math.Abs(((double?)sourceValue).Value - ((double?)targetValue).Value) < 1e-3;
                }
                else if (valueType == typeof(float?))
                {
                    return Math.Abs(((float?)sourceValue).Value - ((float?)targetValue).Value) < 1e-3;
                }
                else
                {
                    // Delegating with the original getValue reads both values a second time.
                    return EqualsViaReflection<T>(source, target, getValue);
                }
            }
            else
            {
                return sourceValue == null && targetValue == null;
            }
        }

        /// <summary>
        /// Walks both collections in step after a count check, comparing each pair of current items
        /// through EqualsViaReflection.
        /// </summary>
        private static bool CollectionEqualsViaReflection<S, T>(S collection1, T collection2)
            where S : class, ICollection
            where T : class, ICollection
        {
            if (collection1 == null && collection2 == null)
                return true;

            if (collection1 == null || collection2 == null || collection1.Count != collection2.Count)
            {
                return false;
            }

            var enumerator1 = collection1.GetEnumerator();
            var enumerator2 = collection2.GetEnumerator();
            while (enumerator1.MoveNext() && enumerator2.MoveNext())
            {
                // Passes the enumerators themselves with a getter that reads Current, so
                // EqualsViaReflection takes each element with its own runtime type.
                var eq = EqualsViaReflection(enumerator1, enumerator2, e => e.Current);
                if (!eq)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Copies a value according to its runtime type. Strings and null are returned as is,
        /// ICloneable types use their own Clone, and arrays, lists and dictionaries are rebuilt
        /// into new instances of the same type. Any other object is returned by reference.
        /// </summary>
        private static object CloneViaReflection(object copyFrom, bool deepCopy)
        {
            if (copyFrom == null || copyFrom is string)
            {
                return copyFrom;
            }

            var fromType = copyFrom.GetType();
            // With deepCopy, a one-dimensional array skips Array.Clone, which copies only element
            // references, so its elements can be cloned one by one below; multidimensional arrays
            // still go through Array.Clone.
            var cloneable = deepCopy && fromType.IsArray && fromType.GetArrayRank() == 1 ? null : copyFrom as ICloneable;
            if (cloneable != null)
            {
                return cloneable.Clone();
            }
            else
            {
                var arr = copyFrom as Array;
                if (arr != null)
                {
                    var length = arr.Length;
                    // Passing the length makes a new array of the same element type, for example
                    // an int[] of length 3 for a source int[3].
                    var cloneArr = (Array)Activator.CreateInstance(fromType, length);
                    for (int i = 0; i < length; i++)
                    {
                        var val = arr.GetValue(i);
                        // Without deepCopy the same element references are copied, so nested
                        // objects are shared.
                        cloneArr.SetValue(deepCopy ? CloneViaReflection(val, deepCopy) : val, i);
                    }
                    return cloneArr;
                }
                else
                {
                    var list = copyFrom as IList;
                    if (list != null)
                    {
                        // The list type needs a parameterless constructor for
                        // Activator.CreateInstance.
                        var cloneList = (IList)Activator.CreateInstance(fromType);
                        foreach (var val in list)
                        {
                            cloneList.Add(deepCopy ? CloneViaReflection(val, deepCopy) : val);
                        }
                        return cloneList;
                    }
                    else
                    {
                        var dictionary = copyFrom as IDictionary;
                        if (dictionary != null)
                        {
                            var cloneDictionary = (IDictionary)Activator.CreateInstance(fromType);
                            var enumerator = dictionary.GetEnumerator();
                            while (enumerator.MoveNext())
                            {
                                // With deepCopy both keys and values are cloned recursively;
                                // without it, the new dictionary shares the original keys and
                                // values.
                                cloneDictionary[deepCopy ? CloneViaReflection(enumerator.Key, deepCopy) : enumerator.Key] = deepCopy ? CloneViaReflection(enumerator.Value, deepCopy) : enumerator.Value;
                            }
                            return cloneDictionary;
                        }
                        else
                        {
                            return copyFrom;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps numeric and char type codes to their C# keywords; Boolean, Decimal and every other
        /// code return the type's Name.
        /// </summary>
        private static string GetNumberTypeName(Type type)
        {
            switch (Type.GetTypeCode(type))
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
    }
}
