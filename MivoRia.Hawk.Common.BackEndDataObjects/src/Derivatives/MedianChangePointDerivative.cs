using System;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    /// <summary>
    /// Basic detection of median increase.  It uses two windows sizes to calculate
    /// which is a historical window size and a recent window size.  Historical will always
    /// start at the first _indexStart, while recent starts at _indexStart + _windowSizeHistorical.
    /// </summary>
    /// <remarks>
    /// A trigger (point in data set) is hit if the difference between a historical median and a recent median
    /// reaches a certain threshold.  Usually, something that changes less than 10% is not that interesting, but
    /// changes more than 35% can be.
    /// <para>Window (of elements) indexes and its underlying start indexes:<br/>
    ///     History:  [ _indexStart,             _indexStart + _windowSizeHistorical);<br/>
    ///     Recent:   [_indexStart + _windowSizeHistorical,  _indexStart + _windowSizeHistorical + _windowSizeRecent)<br/>
    /// </para>
    /// </remarks>
    public class MedianChangePointDerivative : MedianMovingWindowDerivative
    {
        private bool   _hasEvenNumberOfDataElementsHistorical;
        private bool   _hasEvenNumberOfDataElementsRecent;
        private int    _midPointHistorical;
        private int    _midPointRecent;
        private int    _windowSizeHistorical;
        private int    _windowSizeRecent;
        private double _medianHistorical;
        private double _medianRecent;

        public double MedianHistorical { get { return _medianHistorical; } }

        public double MedianRecent { get { return _medianRecent; } }
        
        /// <summary>
        /// The ring buffer holds both windows back to back, so its size is historical plus recent
        /// (30 by default).
        /// </summary>
        public MedianChangePointDerivative(int windowSizeHistorical = 24, int windowSizeRecent = 6) 
            : base(windowSizeHistorical + windowSizeRecent)
        {
            _windowSizeHistorical                 = windowSizeHistorical;
            _windowSizeRecent                     = windowSizeRecent;
            _hasEvenNumberOfDataElementsHistorical = (0 == _windowSizeHistorical % 2);
            _hasEvenNumberOfDataElementsRecent     = (0 == _windowSizeRecent % 2);

            // For even sizes the median averages the elements at midPoint - 1 and midPoint. For a
            // size of 24, those are indices 11 and 12.
            _midPointHistorical = (int) Math.Floor(_windowSizeHistorical / 2.0);
            _midPointRecent = (int) Math.Floor(_windowSizeRecent / 2.0);
        }

        /// <summary>
        /// Determines if the trigger is hit
        /// </summary>
        /// <param name="trigger">Default is 0.4 for a 40.0% change in the two medians</param>
        /// <returns>True if the trigger is hit, otherwise false</returns>
        /// <remarks>
        /// It calls Calculate(), which is an expensive function.  In order ot get both the trigger
        /// status and values, simply call Calculate() then call this method.
        /// </remarks>
        public bool IsTriggered(double trigger = 0.4)
        {
            return Calculate() >= trigger;
        }

        public override double Calculate()
        {
            // Once the buffer has wrapped, the slot at _indexCurrent is the oldest, so the
            // historical window starts there. The historical window spans the oldest
            // _windowSizeHistorical values.
            int indexStart = _indexCurrent - _windowSize;
            if (indexStart < 0) { indexStart += _windowSize; }
            
            _medianHistorical = MedianMovingWindowDerivative.CalculateMedian(_listSorted, _movingWindowData, 
                _hasEvenNumberOfDataElementsHistorical, _midPointHistorical, _windowSizeHistorical, indexStart);

            // The recent window is the newest _windowSizeRecent values, ending just before
            // _indexCurrent and wrapped into the buffer when needed.
            indexStart = _indexCurrent - _windowSizeRecent;
            if (indexStart < 0) { indexStart += _windowSize; }
            
            _medianRecent     = MedianMovingWindowDerivative.CalculateMedian(_listSorted, _movingWindowData,
                _hasEvenNumberOfDataElementsRecent, _midPointRecent, _windowSizeRecent, indexStart);

            // A zero historical median gives 0, to avoid dividing by zero. With a historical
            // median of 10 and a recent median of 14, the change is |1 - 1.4| = 0.4.
            double percentChange = (_medianHistorical != 0) ?
                Math.Abs(1.0 - (_medianRecent / _medianHistorical)) : 0.0;

            return percentChange;
        }
    }
}
