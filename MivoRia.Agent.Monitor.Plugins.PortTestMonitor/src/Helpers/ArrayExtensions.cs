using System;
using System.Linq;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Helpers
{
    internal static class ArrayExtensions
	{
		/// <summary>
		/// Returns the first index at or after startIdx where sequence fully occurs inside the
		/// window of length items, along with the items from startIdx up to that match.
		/// </summary>
		public static Tuple<int, T[]> FindIndexOfSequence<T>(this T[] searchArray, T[] sequence, int startIdx = 0, int length = -1)
		{
			if (searchArray == null || sequence == null)
				return Tuple.Create(-1, (T[])null);

			// A length of -1 means the whole array; the boundary below still clips at the array
			// end.
			if (length == -1) length = searchArray.Length;

			// An empty sequence throws IndexOutOfRangeException at sequence[0].
			int sequenceLength = sequence.Length;

			//Initialize search index to begin at given offset within the search space
			int searchIdx = startIdx;

			//Calculate the maximum range for the search boundary 
			int maximumSearchBoundary = Math.Min(startIdx + length, searchArray.Length) - sequenceLength;

			do
			{
				// IndexOf scans to the array end, not the window end, so a hit past the boundary
				// also ends the loop.
				searchIdx = Array.IndexOf<T>(searchArray, sequence[0], searchIdx);

				//Check for the search value (searchIdx != -1) and ensure that it is within the search boundary
				if (searchIdx != -1 && searchIdx <= maximumSearchBoundary)
				{
					// check if the range of the sequence is the same as sequence.
					if (new ArraySegment<T>(searchArray, searchIdx, sequenceLength).SequenceEqual(sequence))
						break;
					//Increment search index by 1 and continue
					searchIdx++;
				}

			} while (searchIdx != -1 && searchIdx <= maximumSearchBoundary);

			//Check that the end search value was found (searchIdx != -1) and that it is within the maximum search boundary
			if (searchIdx != -1 && searchIdx <= maximumSearchBoundary)
			{
                // Example: searching "ab\r\n" for "\r\n" from 0 gives index 2 and the prefix "ab".
                ArraySegment<T> segment = new ArraySegment<T>(searchArray, startIdx, searchIdx - startIdx);
                return Tuple.Create(searchIdx, segment.ToArray());
			}
			else
				return Tuple.Create(-1, (T[])null);
		}
	}
}
