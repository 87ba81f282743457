using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    /// <summary>
    /// Smooths the data with an exponential weighting of the most recent data point
    /// against the previously smoothed value.
    /// </summary>
    public class ExponentialSmoothingDerivative : BaseDerivative
    {
        /// <summary>
        /// Smoothing factor limits: default 1.0, range 0.000001 to 1.0. A factor of 1.0 makes the
        /// output equal the latest value.
        /// </summary>
        public static readonly ConfigParameterFloatLimits SmoothingFactorLimits = new ConfigParameterFloatLimits(1.0, 0.000001, 1.0);

        private bool   _hasCalculated;
        private float  _smoothingFactor;
        private double _mostRecentData;
        private double _previousSmoothedData;

        /// <summary>
        /// Constructs an exponential smoothing class
        /// </summary>
        /// <param name="smoothingFactor">The weight of the most recent data point, validated against the smoothing factor limits</param>
        public ExponentialSmoothingDerivative(float smoothingFactor)
        {
            _smoothingFactor = SmoothingFactorLimits.Validate(smoothingFactor);
        }

        public override void AddToWindow(double data)
        {
            // Only the latest value is kept. Several adds between Calculate calls discard all but
            // the last one.
            _mostRecentData = data;
            _isReady        = true;
        }

        public override double Calculate()
        {
            if (_hasCalculated)
            {
                // Calculate changes state: each call blends again, even with no new data. With a
                // factor of 0.5, a previous value of 10 and new data of 20, the result is 15;
                // calling again gives 17.5.
                _previousSmoothedData = _smoothingFactor * _mostRecentData + (1.0 - _smoothingFactor) * _previousSmoothedData;
            }
            else
            {
                // The first value seeds the smoothed series
                _hasCalculated        = true;
                _previousSmoothedData = _mostRecentData;
            }

            return _previousSmoothedData;
        }

        public override void Clear()
        {
            base.Clear();

            _hasCalculated        = false;
            // Together with _hasCalculated, this makes the next Calculate seed from fresh data
            // instead of blending with the old series.
            _previousSmoothedData = 0.0;
        }
    }
}
