using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    public class MedianMovingWindowDerivative : AverageMovingWindowDerivative
    {
        private bool               _hasEvenNumberOfDataElements;
        private int                _midPoint;
        protected List<double>     _listSorted;
        
        public MedianMovingWindowDerivative(int windowSize) : base(windowSize)
        {
            // For even sizes the median is the mean of the two middle elements. For odd sizes it
            // is the single middle element.
            _hasEvenNumberOfDataElements = (0 == _windowSize % 2);
            _midPoint = (int) System.Math.Floor(_windowSize / 2.0);
            _listSorted = new List<double>(_windowSize);
        }
        
        /// <summary>
        /// Calculates the medians given data over a sliding window
        /// </summary>
        /// <param name="listSorted">Must not be null.  This will be sorted and must have capacity be at least count param</param>
        /// <param name="movingWindowData">Must not be null.  This is the array of all data points over the lifetime of the calling code</param>
        /// <param name="hasEvenNumberOfDataElements">Whether the array has an even number of elements</param>
        /// <param name="midPoint">The middle of the array (for sorting)</param>
        /// <param name="maxCount">The total number of data points to look over the movingWindowData array</param>
        /// <param name="startIndex">Defaults at 0 to start at the array in movingWindowData</param>
        /// <returns>Gets the median of all of the moving window data</returns>
        /// <remarks>
        /// Highly inefficient but accurate.  The sorted list is cleared and refilled on every call.
        /// <para><see href="https://stackoverflow.com/questions/6908788/high-performance-median"/></para>
        /// </remarks>
        public static double CalculateMedian(List<double> listSorted, double[] movingWindowData, bool hasEvenNumberOfDataElements, int midPoint, int maxCount, int startIndex = 0)
        {
            double median = 0.0;
            // The shared list is reused to avoid allocations. Because of that, the method is not
            // reentrant for the same list.
            listSorted.Clear();
            
            int size = movingWindowData.Length;
            int idx = startIndex;
            // The do-while adds at least one value, and the index wraps to 0 at the end of the
            // array. maxCount must be 1 or more for this count check to stop the loop.
            do
            {
                listSorted.Add(movingWindowData[idx++]);
                if (idx >= size) { idx = 0; }
                
            } while (listSorted.Count < maxCount);
            
            listSorted.Sort();
            
            if (hasEvenNumberOfDataElements)
            {
                // For example, with sorted values [1, 2, 5, 9] and a midPoint of 2, the median is
                // (2 + 5) / 2 = 3.5.
                median = (listSorted[midPoint - 1] + listSorted[midPoint]) / 2.0;
            }
            else
            {
                median = listSorted[midPoint];
            }

            return median;
        }
        
        public override double Calculate()
        {
            // Unfilled slots are 0, so before the window is full the median is biased toward 0.
            return CalculateMedian(_listSorted, _movingWindowData, _hasEvenNumberOfDataElements, _midPoint, _windowSize);
        }
    }
}
