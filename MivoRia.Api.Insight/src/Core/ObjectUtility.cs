/*
 * Stateless helpers for comparing and copying values where either side may be null, bounding a
 * dictionary's size, and disposing arrays of disposable objects.
 */
namespace MivoRia.Api.Insight.Core {
    using System;
    using System.Collections.Generic;
    using MivoRia.Common.Interfaces.Core;

    public static class ObjectUtility {
        /// <summary>
        /// Two nulls are equal and one null is not; otherwise the type's IEquatable Equals decides.
        /// </summary>
        public static bool Equals<T>(T a, T b)
            where T : IEquatable<T> {
            bool areEqual = false;
            if (a != null && b != null) {
                areEqual = a.Equals(b);
            }
            else {
                areEqual = (a == null && b == null);
            }
            return areEqual;
        }

        /// <summary>
        /// Byte arrays are equal only when their lengths match and their hex string forms from
        /// StringUtility match; two nulls are equal.
        /// </summary>
        public static bool Equals(byte[] a, byte[] b) {
            bool areEqual = false;
            if ((a != null) && (b != null)) {
                if (a.Length == b.Length) {
                    areEqual = (StringUtility.ConvertByteArrayToHexString(a).Equals(StringUtility.ConvertByteArrayToHexString(b)));
                }
            }
            else {
                areEqual = (a == null && b == null);
            }
            return areEqual;
        }

        public static void Clone(byte[] source, out byte[] destination) {
            // A null or empty source gives a null destination rather than an empty array.
            if ((null != source) && (source.Length > 0)) {
                destination = new byte[source.Length];
                Array.Copy(source, 0, destination, 0, source.Length);
            }
            else {
                destination = null;
            }
        }

        public static void ReduceDictionaryContents<TKey, TValue>(int maxSize, IDictionary<TKey, TValue> dictionary) {
            if (null != dictionary) {
                int count = dictionary.Count;
                // Keeps the maxSize smallest keys by their default ordering and removes the rest:
                // keys 1 to 5 with maxSize 3 leave 1, 2 and 3. Keys are collected first because
                // the dictionary can't be changed while it is enumerated.
                if (count > maxSize) {
                    List<TKey> lstKeys = new List<TKey>(count);
                    foreach (KeyValuePair<TKey, TValue> kvpPair in dictionary) {
                        lstKeys.Add(kvpPair.Key);
                    }
                    lstKeys.Sort();
                    lstKeys.RemoveRange(0, maxSize);
                    foreach (TKey xKey in lstKeys) {
                        dictionary.Remove(xKey);
                    }
                }
            }
        }

        public static void SafeDisposeAndUnrootArray<T>(ref T[] arr) where T : IDisposable {
            if (arr == null)
                return;

            foreach (var item in arr)
                item.Dispose();

            arr = null;
        }
    }
}
