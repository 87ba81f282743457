using System;
using MivoRia.Common.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    /// <summary>
    /// Class that holds the moving-window average and new-entry average values 
    /// Used to determine if there is a data trend change at that specific data point.
    /// </summary>
    /// <remarks>
    /// Most common use case, for a repeating network test on a reliable network, the values may rest at 0 for most of the data set.
    /// However, at certain times may register a packetloss of 1 or 2 for some of the data.  Depending on the window size determines how many data elements are parsed over.
    /// Small window sizes will be more volatile of sudden changes.  Large window sizes will be more stable but less reactive to sudden changes.<br /><br/>
    /// When the moving window data that is at 0 for the majority of time, once the first packetloss entries come in, they will show as a 
    /// major change depending on trigger values to cause a triggered event.<br /><br/>
    /// See Math Explanation on class README.md
    /// </remarks>
    public class ChangePointDerivative : AverageMovingWindowDerivative
    {
        /// <summary>
        /// The total number of entries since last clear
        /// </summary>
        private int    _counter;

        /// <summary>
        /// The total value over the entries since last clear
        /// </summary>
        private double _total;
        
        /// <summary>
        /// The total number of entries since last clear
        /// </summary>
        public int Counter { get { return _counter; } }
        
        /// <summary>
        /// The value of the moving-window average
        /// </summary>
        public double MovingWindowAverage { get { return base.Calculate(); } }

        /// <summary>
        /// The value of the total average since last clear
        /// </summary>
        public double TotalAverage
        {
            get
            {
                // Guards against division by zero before any entry is added.
                if (0 >= _counter) { return 0.0; }

                return _total / _counter;
            }
        }

        /// <summary>
        /// Gets the total average minus the moving window.  The value can be non-0 even
        /// before the moving window is full.  This value may be inaccurate if the moving window is not full.
        /// </summary>
        public double TotalAverageMinusMovingWindow { get { return GetTotalAverageMinusMovingWindow(base.Calculate()); } }
        
        /// <summary>
        /// Gets whether ready.  Ready only if the moving window is full and more entries than windows, meaning
        /// the total average has different entries than the moving window.
        /// </summary>
        public override bool IsReady { get { return _isReady && _counter > _windowSize; } }
        
        /// <summary>
        /// Constructs a trend shift calculation class
        /// </summary>
        /// <param name="windowSize">The number of window entries to calculate.  
        /// Must be a smaller number than typical data-set used, to get better movement representation.  Default is 3</param>
        public ChangePointDerivative(int windowSize = 3) : base(windowSize)
        {
        }
        
        /// <summary>
        /// Calculates if the data trend is shifting
        /// </summary>
        /// <param name="totalAverage">The total average</param>
        /// <param name="movingWindowAverage">The moving window average</param>
        /// <returns>Gets 0 if the total average is not above 0, otherwise it is the |(average - moving window) / average|</returns>
        /// <remarks>
        /// See Math Explanation on class README.md
        /// </remarks>
        private static double CalculateTrendShift(double totalAverage, double movingWindowAverage) 
        {
            // A non-positive baseline gives 0. This avoids division by zero and sign flips when
            // the baseline is negative.
            if (!(0.0 < totalAverage)) { return 0.0; }
            
            // Relative distance from the baseline. With a baseline of 2 and a window value of 3,
            // the shift is |(2 - 3) / 2| = 0.5.
            return Math.Abs((totalAverage - movingWindowAverage) / totalAverage);
        }
        
        /// <summary>
        /// Gets the trigger count over the moving window
        /// </summary>
        /// <param name="trigger">Will trigger if the calculated trend shift is equal or higher</param>
        /// <returns>The trigger count</returns>
        /// <remarks>
        /// <para>This function is very similar to the Calculate() except it checks every value in the moving window</para>
        /// <para>See Math Explanation on class README.md</para>
        /// </remarks>
        public int GetTriggerCount(double trigger = 0.6)
        {
            int    triggerCount         = 0;
            // The baseline is the average of the entries outside the window. Each window value is
            // then compared to it individually.
            double totalAverageMinusMW  = GetTotalAverageMinusMovingWindow(base.Calculate());
            
            foreach (var data in _movingWindowData)
            {
                if (CalculateTrendShift(totalAverageMinusMW, data) >= trigger) { ++triggerCount; }
            }

            return triggerCount;
        }
        
        /// <summary>
        /// Calculates the difference of total without moving window and without OR with moving window
        /// </summary>
        /// <param name="movingWindowAverage">The moving window average</param>
        /// <returns>The relative difference to the total average without the moving window</returns>
        /// <remarks>
        /// This function is different from the Calculate() without parameters where that function, 
        /// it calculates the moving window.  In this case, this function calculates the total average
        /// without moving window and average WITH moving window.
        /// See Math Explanation on class README.md
        /// </remarks>
        public double Calculate(double movingWindowAverage)
        {
            double totalAverageMinusMW = GetTotalAverageMinusMovingWindow(movingWindowAverage);
            return CalculateTrendShift(totalAverageMinusMW, movingWindowAverage);
        }
        
        /// <summary>
        /// Gets the total average minus the moving window
        /// </summary>
        /// <param name="movingWindowAverage">The moving window average</param>
        /// <returns>The average of the entries outside the moving window, or 0 if there are none</returns>
        /// <remarks>
        /// See Math Explanation on class README.md
        /// </remarks>
        public double GetTotalAverageMinusMovingWindow(double movingWindowAverage)
        {
            double totalAverageMinusMW = 0.0;
            // The number of entries outside the window. When it is zero or negative, the result
            // stays 0 and CalculateTrendShift returns 0.
            double remainder = _counter - _windowSize;
            if (0.0 < remainder) 
            {
                // The window total (average times size) is removed from the running total. With 5
                // entries totalling 20 and a window of 3 averaging 4, the result is (20 - 12) / 2
                // = 4.
                totalAverageMinusMW = ((_total) - (movingWindowAverage * _windowSize)) / remainder;
            }
            return totalAverageMinusMW;
        }

        public override void AddToWindow(double data)
        {
            // The base call goes first so the ring buffer and the running totals advance together
            // for every value.
            base.AddToWindow(data);
            ++_counter;
            // The running total is never windowed. It grows until Clear is called, and over very
            // long runs it can lose precision.
            _total += data;
        }

        public override double Calculate()
        {
            double movingWindowAverage = base.Calculate();
            return Calculate(movingWindowAverage);
        }

        public override void Clear()
        {
            base.Clear();

            _counter = 0;
            _total   = 0.0;
        }
    }
}
