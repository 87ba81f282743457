using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    /// <summary>
    /// This is used for calculating the rate of change of a data elements based on two (2) samples.
    /// </summary>
    public class RateOfChangeDerivative : BaseDerivative
    {
        #region Fields

        double _mostRecentData;

        double _previousData;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Instantiates an object to calculate the rate of change of a data elements.
        /// </summary>
        public RateOfChangeDerivative()
        {
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// This is used for adding data to clculate based on the moving window.
        /// </summary>
        /// <param name="data">The data (y_axis) value to add to the calculations.</param>
        public override void AddToWindow(double data)
        {
            _previousData = _mostRecentData;
            _mostRecentData = data;
            // A previous value of 0 marks "not ready", so a genuine zero sample also suppresses
            // the rate.
            _isReady = !(0 == _previousData);
        }

        /// <summary>
        /// This is used for calculating the derivative after adding data via the AddToWindow() method.
        /// </summary>
        /// <returns>Returns the derivative based on the current data in the moving window of the derivative.</returns>
        public override double Calculate()
        {
            double rateOfChange = 0;
            // Relative change. For example, going from 50 to 60 gives 0.2. The result is 0 when
            // the previous value is zero.
            if (0 != _previousData) rateOfChange = (_mostRecentData - _previousData) / _previousData;
            return rateOfChange;
        }

        /// <summary>
        /// This is used for clearing the current data in the moving window.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // _mostRecentData is kept, so the first value added after Clear still becomes the
            // previous value. It is not ready only if that retained value is zero.
            _previousData = 0;
        }
        #endregion Methods
    }
}
