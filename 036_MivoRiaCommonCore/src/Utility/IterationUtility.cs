using System.Collections.Generic;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// Explores a collection (or collections) permutations and samples.
    /// </summary>
    /// <remarks>
    /// C# port of https://stackoverflow.com/questions/5566062/generating-all-permutations-of-elements-of-a-given-collection
    /// </remarks>
    public static class IterationUtility
    {
        /// <summary>
        /// If collections.Count is 1, the method proceeds to give you every possible sample of a given size from collection[i].
        /// </summary>
        /// <remarks>
        /// If <paramref name="collections"/> contains duplicates, it will result in duplicates permutation instances.
        /// </remarks>
        /// <remarks>
        /// Modified from float to generic "T"
        /// </remarks>
        /// <param name="collections"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static int Permutations<T>(ICollection<ICollection<T>> collections, PermutationsCallback<T> callback)
        {
            // Cartesian product across the collections. The callback receives the same array each
            // time, overwritten between calls.
            bool done        = false;
            int combinations = 0;
            int i;
            IEnumerator<T> iter;
            var iters     = new List<IEnumerator<T>>();
            foreach (ICollection<T> list in collections)
                iters.Add( list.GetEnumerator() );
            int nFrames   = iters.Count;
            var current   = new T[nFrames];

            // Any empty collection means no tuples: 0 is returned with no callback.
            for (i = 0; i < nFrames; i++)
                if (!iters[i].MoveNext())
                    return 0;

            while (true) 
            {
                for (i = 0; i < nFrames; i++)
                    current[i] = iters[i].Current;
                callback.Invoke( combinations, current );
                done = true;
                // Odometer step: the last collection varies fastest. Exhausted enumerators are
                // Reset, which they must support.
                for (i = nFrames - 1; i >= 0; i--) {
                    iter = iters[i];
                    if (iter.MoveNext()) { 
                        done = false;
                        break;
                    }
                    iter.Reset();
                    iter.MoveNext();
                }
                if (done)
                    break;
                // Not incremented after the final tuple, so the return value is the number of
                // callbacks minus one.
                combinations++;
            }
            return combinations;
        }

        /// <summary>
        /// produce all possible samples of size <paramref name="size"/> in a list.  Returns the number of combinations if successful (or zero otherwise).
        /// <param name="list"></param>
        /// <param name="size"></param>
        /// <param name="callback"></param>
        /// </summary>     
        /// <returns></returns>
        public static int AllSamplesOfSizeN<T>(IList<T> list, int size, PermutationsCallback<T> callback)
        {
            bool done = false;
            int combinations = 0;
            int numCount = list.Count;
            int i, j;
            var listR = new int[size];
            var current = new T[size];

            // An oversized sample returns 0 with no callback.
            if (size > numCount)
                return 0;

            // Starts with the first size elements, indexes 0..size-1, as the first sample.
            for (i = 0; i < size; ++i) {
                listR[i] = i;
                current[i] = list[i];
            }              

            while (!done) {
                callback.Invoke( combinations, current);

                listR[size - 1]++;
                j = -1;
                for (i = size - 1; i >= 0; --i) {
                    // Position i may hold at most numCount - size + i; past that it carries into
                    // position i - 1.
                    if (listR[i] > numCount - size + i) {
                        if( 0 == i ) { 
                            done = true;
                            break;
                        }

                        listR[i - 1]++;
                        j        = i;
                    }
                    else {
                        current[i] = list[listR[i]];
                        break;
                    }
                }
                // After a carry the tail is refilled ascending from the new value. Example: with n
                // = 4 and size = 2 the samples are (0,1), (0,2), (0,3), (1,2), (1,3), (2,3).
                if (!done && j > 0) {
                    for (i = j; i < size; ++i) {
                        listR[i]    = listR[i - 1] + 1;
                        current[i] = list[listR[i]];
                    }
                }
                // Counts every callback, so the result is C(n, size).
                ++combinations;
            }
            return combinations;
        }

    }
}
