using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    /// <summary>
    /// This is used for calculating the exponential smoothing of a moving window of data elements.
    /// </summary>
    public class ExponentialSmoothingDerivative : BaseDerivative
    {
        /// <summary>
        /// Configuration parameter limits for the smoothing factor.
        /// </summary>
        public static readonly ConfigParameterFloatLimits SmoothingFactorLimits = new ConfigParameterFloatLimits(1, 0.000001, 1);

        #region Fields

        /// <summary>
        /// The first Calculate seeds the smoothed value with the raw data, so there is no bias
        /// toward 0.
        /// </summary>
        bool _hasCalculated;

        float _smoothingFactor;

        double _mostRecentData;

        double _previousSmoothedData;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Instantiates an object to calculate the exponential smoothing of a moving window.
        /// </summary>
        /// <param name="smoothingFactor">The smoothing factor used to determine how important to include the most recent data for calculations.</param>
        public ExponentialSmoothingDerivative(float smoothingFactor)
        {
            // The factor is validated into the range 0.000001 to 1. A value of 1 means no
            // smoothing.
            _smoothingFactor = SmoothingFactorLimits.Validate(smoothingFactor);
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// This is used for adding data to clculate based on the moving window.
        /// </summary>
        /// <param name="data">The data (y_axis) value to add to the calculations.</param>
        public override void AddToWindow(double data)
        {
            _mostRecentData = data;
            _isReady = true;
        }

        /// <summary>
        /// This is used for calculating the derivative after adding data via the AddToWindow() method.
        /// </summary>
        /// <returns>Returns the derivative based on the current data in the moving window of the derivative.</returns>
        public override double Calculate()
        {
            if (_hasCalculated)
            {
                // Each Calculate call advances the series one step, even if no new data was added.
                // For example, factor 0.5, previous 10 and data 20 give 15.
                _previousSmoothedData = _smoothingFactor * _mostRecentData + (1.0 - _smoothingFactor) * _previousSmoothedData;
            }
            else
            {
                _hasCalculated = true;
                _previousSmoothedData = _mostRecentData;
            }
            return _previousSmoothedData;
        }

        /// <summary>
        /// This is used for clearing the current data in the moving window.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _hasCalculated = false;
            _previousSmoothedData = 0;
        }
        #endregion Methods
    }
}
