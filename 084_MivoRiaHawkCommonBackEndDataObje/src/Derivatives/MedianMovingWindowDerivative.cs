using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    /// <summary>
    /// This is used for calculating the median of a moving window of data elements.
    /// </summary>
    public class MedianMovingWindowDerivative : AverageMovingWindowDerivative
    {
        #region Fields

        bool _hasEvenNumberOfDataElements;

        int _midPoint;

        protected List<double> _listSorted;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Instantiates an object to calculate the average of a moving window.
        /// </summary>
        /// <param name="windowSize">The size of the window of the data elements to use the calculations.</param>
        /// <exception cref="ArgumentException">Thrown when the window size is less than 1. See MovingWindowLimits.</exception>
        public MedianMovingWindowDerivative(int windowSize) : base(windowSize)
        {
            _hasEvenNumberOfDataElements = _windowSize % 2 == 0;
            // For example, size 6 gives midpoint 3, so the median averages sorted elements 2 and
            // 3. Size 5 gives element 2.
            _midPoint = (int)Math.Floor(_windowSize / 2.0);
            _listSorted = new List<double>(_windowSize);
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// This is used for calculating the median based on data in a moving window.
        /// </summary>
        /// <returns>Returns the median based on the current data in the moving window of the derivative.</returns>
        public static double CalculateMedian(List<double> listSorted, double[] movingWindowData, bool hasEvenNumberOfDataElements, int midPoint, int maxCount, int startIndex = 0)
        {
            double median = 0;

            // The shared list is reused to avoid allocation, so this is not safe for concurrent
            // calls on the same instance.
            listSorted.Clear();
            int index = startIndex;
            int count = movingWindowData.Length;
            // Copies maxCount values circularly from startIndex, wrapping at the end of the array.
            // maxCount must be at least 1 and no more than the array length for the median to use
            // distinct slots.
            do
            {
                listSorted.Add(movingWindowData[index++]);
                if (index >= count) index = 0;
            } while (listSorted.Count < maxCount);

            listSorted.Sort();

            if (hasEvenNumberOfDataElements) median = (listSorted[midPoint - 1] + listSorted[midPoint]) / 2.0;
            else median = listSorted[midPoint];

            return median;
        }

        /// <summary>
        /// This is used for calculating the median based on data in a moving window and the AddToWindow() method has been called.
        /// </summary>
        /// <returns>Returns the median based on the current data in the moving window of the derivative.</returns>
        public override double Calculate()
        {
            return CalculateMedian(_listSorted, _movingWindowData, _hasEvenNumberOfDataElements, _midPoint, _windowSize);
        }
        #endregion Methods
    }
}
