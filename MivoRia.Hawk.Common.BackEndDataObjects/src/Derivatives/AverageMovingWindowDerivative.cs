/*
 * Keeps the last windowSize values in a circular array and averages them; derived classes reuse
 * the array and the write index. Readiness is set once the array has been filled for the first
 * time and stays set until Clear.
 */
using System;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    /// <summary>
    /// Calculates the average over a moving window
    /// </summary>
    /// <remarks>
    /// See Math Explanation on class README.md
    /// </remarks>
    public class AverageMovingWindowDerivative : BaseDerivative
    {
        public static readonly ConfigParameterIntegerLimits MovingWindowLimits = new ConfigParameterIntegerLimits(1, 1, 1000);
        
        /// <summary>
        /// Next slot to overwrite; once the array has wrapped, it also points at the oldest value.
        /// </summary>
        protected int      _indexCurrent;
        protected double[] _movingWindowData;
        
        /// <summary>
        /// Constructs an average moving window class
        /// </summary>
        /// <param name="windowSize">The size of the window to average over</param>
        public AverageMovingWindowDerivative(int windowSize) : base(windowSize)
        {
            // Slots start at 0.0 and count toward the average until they are overwritten.
            _movingWindowData = new double[windowSize];
        }

        public override void AddToWindow(double data)
        {
            _movingWindowData[_indexCurrent++] = data;
            
            if (_indexCurrent >= _windowSize)
            {
                _isReady    = true;
                _indexCurrent = 0;
            }
        }

        /// <summary>
        /// Divides by the full array length even before IsReady; for example, window 4 after adding
        /// 2 and 6 gives 8 / 4 = 2.
        /// </summary>
        public override double Calculate()
        {
            double average = 0.0;
            double sum = 0.0;
            int count = _movingWindowData.Length;
            
            for (int i = 0; i < count; ++i)
            {
                sum += _movingWindowData[i];
            }

            average = sum / count;
            
            return average;
        }

        public override void Clear()
        {
            base.Clear();
            
            _indexCurrent = 0;
            
            // Zeroing the slots keeps old values out of later averages.
            for (int i = 0; i < _windowSize; ++i)
            {
                _movingWindowData[i] = 0.0;
            }
        }
    }
}
