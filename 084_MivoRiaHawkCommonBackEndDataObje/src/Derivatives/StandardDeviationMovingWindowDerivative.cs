using System;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    /// <summary>
    /// This is used for calculating the standard deviation of a moving window of data elements.
    /// </summary>
    public class StandardDeviationMovingWindowDerivative : BaseDerivative
    {
        /// <summary>
        /// These are the moving window configuration parameter limits.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits MovingWindowLimits = new ConfigParameterIntegerLimits(2, 2, 1000);

        #region Fields

        protected int _indexCurrent;

        protected double[] _movingWindowData;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Instantiates an object to calculate the standard deviation of a moving window.
        /// </summary>
        /// <param name="windowSize">The size of the window of the data elements to use the calculations.</param>
        /// <exception cref="ArgumentException">Thrown when the window size is less than 1. See MovingWindowLimits.</exception>
        public StandardDeviationMovingWindowDerivative(int windowSize) : base(windowSize)
        {
            _movingWindowData = new double[windowSize];
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// This is used for adding data to clculate based on the moving window.
        /// </summary>
        /// <param name="data">The data (y_axis) value to add to the calculations.</param>
        public override void AddToWindow(double data)
        {
            _movingWindowData[_indexCurrent++] = data;
            if (_windowSize <= _indexCurrent)
            {
                _isReady = true;
                _indexCurrent = 0;
            }
        }

        /// <summary>
        /// This is used for calculating the derivative after adding data via the AddToWindow() method.
        /// </summary>
        /// <returns>Returns the derivative based on the current data in the moving window of the derivative.</returns>
        public override double Calculate()
        {
            double sum = 0;
            double sum_sq = 0;
            int count = _movingWindowData.Length;
            for (int i_index = 0; i_index < count; ++i_index)
            {
                double value = _movingWindowData[i_index];
                sum += value;
                sum_sq += value * value;
            }
            // Sample standard deviation using the sum-of-squares form. For example, the values 2,
            // 4 and 6 give sqrt((56 - 48) / 2) = 2. Never-written slots count as 0, and a window
            // of 1 yields NaN.
            return Math.Sqrt((sum_sq - sum * sum / count) / (count - 1));
        }

        /// <summary>
        /// This is used for clearing the current data in the moving window.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _indexCurrent = 0;
            for (int i_index = 0; i_index < _windowSize; ++i_index) _movingWindowData[i_index] = 0;
        }

        #endregion Methods
    }
}
