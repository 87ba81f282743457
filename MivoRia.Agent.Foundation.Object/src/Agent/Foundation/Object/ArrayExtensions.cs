using System;
using System.Linq;

namespace MivoRia.Agent.Foundation.Object
{
    /// <summary>
    /// Provides additional extension methods for arrays
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// Finds the index and sub array starting from the specified index of search sequence
        /// The index is -1 if the sequence is empty
        /// </summary>
        /// <param name="searchArray">Haystack</param>
        /// <param name="sequence">Needle</param>
        /// <param name="length">-1 means remaining portion of the array</param>
        public static Tuple<int, T[]> FindIndexOfSequence<T>(this T[] searchArray, T[] sequence, int startIdx = 0, int length = -1)
        {
            // A null array or an empty needle is treated as not found rather than matching at
            // startIdx.
            if ((searchArray == null) || (sequence == null) || (sequence.Length == 0)) { return Tuple.Create(-1, (T[])null); }
            if (length == -1) length = searchArray.Length;
            int sequenceLength = sequence.Length;
            // maximum startIdx where a match can begin
            // NOTE: actual array length should be taken into account
            var sequenceStartIdx = startIdx;
            // Last index where a full match still fits inside the window; e.g. window end 10,
            // needle 3 gives 7.
            int lastStartIdx = Math.Min(startIdx + length, searchArray.Length) - sequenceLength;

            // IndexOf jumps to the next occurrence of the first element, and only those candidates
            // get a full compare.
            while ((sequenceStartIdx = Array.IndexOf(searchArray, sequence[0], sequenceStartIdx)) != -1 && sequenceStartIdx <= lastStartIdx)
            {
                var subArray = new ArraySegment<T>(searchArray, sequenceStartIdx, sequenceLength);
                if (subArray.SequenceEqual(sequence))
                    break;
                // Step past a failed candidate so the next IndexOf does not return the same
                // position.
                sequenceStartIdx++;
            }
            if (sequenceStartIdx != -1 && sequenceStartIdx <= lastStartIdx)
            {
                // The returned sub array is the data between startIdx and the match, excluding the
                // needle itself.
                var subArray = new ArraySegment<T>(searchArray, startIdx, sequenceStartIdx - startIdx);
                return Tuple.Create(sequenceStartIdx, subArray.ToArray());
            }
            else
                return Tuple.Create(-1, (T[])null);
        }

        /// <summary>
        /// Whether the array starts with a byte sequence
        /// </summary>
        public static bool StartsWith<T>(this T[] searchArray, T[] sequence)
        {
            // The window is exactly the needle length, so the only possible match position is 0.
            var tuple = searchArray.FindIndexOfSequence(sequence, 0, sequence.Length);
            return tuple.Item1 != -1;
        }

        /// <summary>
        /// Whether the array ends with a byte sequence
        /// </summary>
        /// <remarks>Assuming fairly short matching sequences</remarks>
        public static bool EndsWith<T>(this T[] searchArray, T[] sequence)
        {
            // Guards the start index below from going negative.
            if (searchArray.Length < sequence.Length) return false;
            var tuple = searchArray.FindIndexOfSequence(sequence, searchArray.Length - sequence.Length);
            return tuple.Item1 != -1;
        }
    }
}
