using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    /// <summary>
    /// This is used for calculating the change points of a moving window of data elements based on two (2) moving medians, and its comparative variance.
    /// </summary>
    public class MedianChangePointDerivative : MedianMovingWindowDerivative
    {
        #region Fields

        bool _hasEvenNumberOfDataElementsHistorical;

        bool _hasEvenNumberOfDataElementsRecent;

        int _midPointHistorical;

        int _midPointRecent;

        int _windowSizeHistorical;

        int _windowSizeRecent;

        double _medianHistorical;

        double _medianRecent;
        #endregion Fields

        #region Accessors
        public double MedianHistorical
        {
            get
            {
                return _medianHistorical;
            }
        }

        public double MedianRecent
        {
            get
            {
                return _medianRecent;
            }
        }
        #endregion Accessors

        #region Constructors

        /// <summary>
        /// Instantiates an object to calculate the change points of a moving window.
        /// </summary>
        /// <param name="windowSizeHistorical">The size of the historical window of the data elements to use the calculations.</param>
        /// <param name="windowSizeRecent">The size of the current window of the data elements to use the calculations.</param>
        /// <exception cref="ArgumentException">Thrown when the window size is less than 1. See MovingWindowLimits.</exception>
        public MedianChangePointDerivative(int windowSizeHistorical = 24, int windowSizeRecent = 6) : base(windowSizeHistorical + windowSizeRecent)
        {
            _windowSizeHistorical = windowSizeHistorical;
            _windowSizeRecent = windowSizeRecent;
            _hasEvenNumberOfDataElementsHistorical = _windowSizeHistorical % 2 == 0;
            _hasEvenNumberOfDataElementsRecent = _windowSizeRecent % 2 == 0;
            _midPointHistorical = (int)Math.Floor(_windowSizeHistorical / 2.0);
            _midPointRecent = (int)Math.Floor(_windowSizeRecent / 2.0);
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// This is used for getting the derivative based on the most recent data and a threshold.
        /// </summary>
        /// <param name="trigger">The percentage (0 to 1.0) threshold to use for calculations.</param>
        /// <returns>Returns the derivative based on the current data in the moving window of the derivative.</returns>
        public bool IsTriggered(double trigger = 0.4)
        {
            return Calculate() >= trigger;
        }

        /// <summary>
        /// This is used for calculating the derivative after adding data via the AddToWindow() method.
        /// </summary>
        /// <returns>Returns the derivative based on the current data in the moving window of the derivative.</returns>
        public override double Calculate()
        {
            // For the historical part, the start is the oldest slot, which equals _indexCurrent
            // after wrapping. It reads windowSizeHistorical values from there, so the newest
            // windowSizeRecent values are not included.
            int startIndexForMoving = _indexCurrent - _windowSize;
            if (startIndexForMoving < 0) startIndexForMoving += _windowSize;

            // Calculates the historical median:
            _medianHistorical = CalculateMedian(_listSorted, _movingWindowData, _hasEvenNumberOfDataElementsHistorical, _midPointHistorical, _windowSizeHistorical, startIndexForMoving);

            // The recent window starts windowSizeRecent slots behind the write position and wraps
            // to the end of the buffer.
            startIndexForMoving = _indexCurrent - _windowSizeRecent;
            if (startIndexForMoving < 0) startIndexForMoving += _windowSize;

            // Calculates the recent median:
            _medianRecent = CalculateMedian(_listSorted, _movingWindowData, _hasEvenNumberOfDataElementsRecent, _midPointRecent, _windowSizeRecent, startIndexForMoving);

            // This is a relative shift of the recent median against the historical one. For
            // example, a historical median of 10 and a recent median of 14 give 0.4, which meets
            // the default trigger. A zero historical median gives 0.
            double relativeRatio = (0 != _medianHistorical) ? Math.Abs(1.0 - (_medianRecent / _medianHistorical)) : 0;

            return relativeRatio;
        }
        #endregion Methods
    }
}
