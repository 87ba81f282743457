namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    /// <summary>
    /// Computes the rate of change of between two consecutive data points
    /// This is an extremely simple way to detect data trend changes.
    /// </summary>
    public class RateOfChangeDerivative : BaseDerivative
    {
        private double _mostRecentData;
        private double _previousData;

        /// <summary>
        /// Rate of change constructor
        /// </summary>
        public RateOfChangeDerivative() 
        {
        }

        public override void AddToWindow(double data)
        {
            // The previous value shifts before the new one is stored. With a single prior value of
            // 0, readiness is not reached.
            _previousData = _mostRecentData;
            _mostRecentData = data;
            
            // Need to have atleast 2 entries before we can start calculating, 
            // but don't set if it is the first set
            _isReady = (0 != _previousData);
        }

        public override double Calculate()
        {
            double rateOfChangePercentage = 0.0;
            
            if (0 != _previousData)
            {
                // Fractional change relative to the previous value. For example, 10 followed by 12
                // gives 0.2.
                rateOfChangePercentage = (_mostRecentData - _previousData) / _previousData;
            }
            
            return rateOfChangePercentage;
        }

        public override void Clear()
        {
            base.Clear();
            
            _previousData = 0;
            _mostRecentData = 0;
        }
    }
}
