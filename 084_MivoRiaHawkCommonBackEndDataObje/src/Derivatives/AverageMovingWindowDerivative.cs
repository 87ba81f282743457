using System;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    /// <summary>
    /// This is used for calculating the average of a moving window of data elements.
    /// </summary>
    public class AverageMovingWindowDerivative : BaseDerivative
    {
        /// <summary>
        /// These are the moving window configuration parameter limits.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits MovingWindowLimits = new ConfigParameterIntegerLimits(1, 1, 1000);

        #region Fields

        /// <summary>
        /// Circular write position in the window. It points at the oldest slot once the window has
        /// wrapped.
        /// </summary>
        protected int _indexCurrent;

        protected double[] _movingWindowData;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Instantiates an object to calculate the average of a moving window.
        /// </summary>
        /// <param name="windowSize">The size of the window of the data elements to use the calculations.</param>
        /// <exception cref="ArgumentException">Thrown when the window size is less than 1. See MovingWindowLimits.</exception>
        public AverageMovingWindowDerivative(int windowSize) : base(windowSize)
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
                // The ready flag is set only after the window has been filled once, and it stays
                // true as the index wraps.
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
            double average = 0;
            double sum = 0;
            // Divides by the full window length, not by the number of values added. Slots that
            // were never written count as 0, so an early average is pulled down. For example,
            // window 4 holding 8 and 4 gives 3, not 6.
            int count = _movingWindowData.Length;
            for (int i_index = 0; i_index < count; ++i_index)
            {
                sum += _movingWindowData[i_index];
            }
            average = sum / count;
            return average;
        }

        /// <summary>
        /// This is used for clearing the current data in the moving window.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _indexCurrent = 0;
            // Zeroing matters because Calculate always reads every slot.
            for (int i_index = 0; i_index < _windowSize; ++i_index) _movingWindowData[i_index] = 0;
        }

        #endregion Methods
    }
}
