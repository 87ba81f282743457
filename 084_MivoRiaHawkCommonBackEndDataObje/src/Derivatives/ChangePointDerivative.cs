using System;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    /// <summary>
    /// This is used for calculating the change points of a moving window of data elements.
    /// The Calculate() value is based on an aggregrate change over the added data.
    /// Be sure to invoke the IsReady property before using with the Calculate() method.
    /// </summary>
    public class ChangePointDerivative : AverageMovingWindowDerivative
    {
        #region Fields

        /// <summary>
        /// _counter and _total cover every value ever added, not just the window. Clear does not
        /// reset them.
        /// </summary>
        int _counter;

        double _total;

        #endregion Fields

        #region Accessor

        public int Counter
        {
            get
            {
                return _counter;
            }
        }

        public double MovingWindowAverage
        {
            get
            {
                return base.Calculate();
            }
        }

        public double TotalAverage
        {
            get
            {
                return 0 < _counter ? _total / _counter : 0;
            }
        }

        /// <summary>
        /// Returns the average of the data window set, without the moving window data.
        /// </summary>
        public double TotalAverageMinusMovingWindow
        {
            get
            {
                return GetTotalAverageMinusMovingWindow(base.Calculate());
            }
        }

        /// <summary>
        /// Return true if the window is larger enough and more data has been added than the window size, which so derivative calculations may be valid; otherwise false.
        /// If false, then the Calculate() method may not return valid value(s).
        /// </summary>
        public override bool IsReady
        {
            get
            {
                // Requires at least one value outside the window, otherwise the "rest of data"
                // average has a zero divisor.
                return _isReady && _windowSize < _counter;
            }
        }
        #endregion Accessor

        #region Constructors

        /// <summary>
        /// Instantiates an object to calculate the average of a moving window.
        /// </summary>
        /// <param name="windowSize">The size of the window of the data elements to use the calculations (e.g., a good value is 3).</param>
        /// <exception cref="ArgumentException">Thrown when the window size is less than 1. See MovingWindowLimits.</exception>
        public ChangePointDerivative(int windowSize = 3) : base(windowSize)
        {
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Calculates the relative trend shift based on its relative ratio.
        /// </summary>
        /// <param name="totalAverage">Represents the total average to use as the denomenator for calculations.</param>
        /// <param name="movingWindowAverage">Represents the moving window value to calculate each trend deviation.</param>
        private static double CalculateTrendShift(double totalAverage, double movingWindowAverage)
        {
            // Compute the relative ratio between totalAverageDeviation and movingWindowAverage to calculate the trend shift:
            return 0 < totalAverage ? Math.Abs((totalAverage - movingWindowAverage) / totalAverage) : 0;
        }

        /// <summary>
        /// This is used for getting the derivative based on percentage (0 to 1.0) threshold.
        /// </summary>
        /// <param name="trigger">The percentage (0 to 1.0) threshold to use for calculations.</param>
        /// <returns>Returns the count of items within the moving window that are triggered.</returns>
        public int GetTriggerCount(double trigger = 0.6)
        {
            int count = 0;
            double totalAverage = GetTotalAverageMinusMovingWindow(base.Calculate());
            // Each window value is compared individually against the baseline built from
            // everything older than the window.
            foreach (double movingWindowAverage in _movingWindowData)
            {
                if (CalculateTrendShift(totalAverage, movingWindowAverage) >= trigger) count++;
            }
            return count;
        }

        /// <summary>
        /// This is used for calculating the derivative after adding data via the AddToWindow() method.
        /// </summary>
        /// <param name="movingWindowAverage">Represents the moving window average to use for calculations.</param>
        /// <returns>Returns the derivative based on the current data in the moving window of the derivative.</returns>
        public double Calculate(double movingWindowAverage)
        {
            double totalAverage = GetTotalAverageMinusMovingWindow(movingWindowAverage);
            double changePoint = CalculateTrendShift(totalAverage, movingWindowAverage);
            return changePoint;
        }

        /// <summary>
        /// Returns the average of the data window set, without the moving window data.
        /// </summary>
        public double GetTotalAverageMinusMovingWindow(double movingWindowAverage)
        {
            double totalAverage = 0;
            // Subtracts the window's contribution from the running total. For example, 10 values
            // totalling 100 with window 3 averaging 20 give (100 - 60) / 7 ≈ 5.71.
            double divisor = _counter - _windowSize;
            if (0 < divisor)
            {
                // Calculate the overall mean, which is built on the 'total' data set, but needs to exclude the moving window data i.e.,
                // 'x_overallMean' = ('x_total' - 'movingWindowAverage' * 'windowSize') / ('totalCount' - 'windowSize')
                totalAverage = (_total - movingWindowAverage * _windowSize) / divisor;
            }
            return totalAverage;
        }

        /// <summary>
        /// This is used for adding data to clculate based on the moving window.
        /// </summary>
        /// <param name="data">The data (y_axis) value to add to the calculations.</param>
        public override void AddToWindow(double data)
        {
            base.AddToWindow(data);
            ++_counter;
            _total += data;
        }

        /// <summary>
        /// This is used for calculating the derivative after adding data via the AddToWindow() method.
        /// </summary>
        /// <returns>Returns the derivative based on the current data in the moving window of the derivative.</returns>
        public override double Calculate()
        {
            return Calculate(base.Calculate());
        }
        #endregion Methods
    }
}
