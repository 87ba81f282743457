using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    /// <summary>
    /// This is the base class for derivatives.
    /// </summary>
    public abstract class BaseDerivative
    {
        #region Fields

        protected bool _isReady;

        protected int _windowSize;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Instantiates an object to calculate the average of a moving window.
        /// </summary>
        /// <param name="windowSize">The size of the window of the data elements to use the calculations.</param>
        /// <exception cref="ArgumentException">Thrown when the window size is less than 1. See MovingWindowLimits.</exception>
        protected BaseDerivative(int windowSize)
        {
            // Window sizes below 1 are rejected here. The parameterless constructor skips this
            // check and leaves the window size at 0.
            if (windowSize < 1) throw new ArgumentException("The 'windowSize' must be greater than 0.");
            _windowSize = windowSize;
        }

        /// <summary>
        /// For derivatives that keep no window, such as smoothing or rate of change.
        /// </summary>
        protected BaseDerivative() { }

        #endregion Constructors


        #region Methods

        /// <summary>
        /// This is used for adding data to clculate based on the moving window.
        /// </summary>
        /// <param name="data">The data (y_axis) value to add to the calculations.</param>
        public abstract void AddToWindow(double data);

        /// <summary>
        /// This is used for clearing the current data in the moving window.
        /// </summary>
        public virtual void Clear()
        {
            _isReady = false;
        }

        /// <summary>
        /// This is used for calculating the derivative after adding data via the AddToWindow() method.
        /// </summary>
        /// <returns>Returns the derivative based on the current data in the moving window of the derivative.</returns>
        public abstract double Calculate();

        /// <summary>
        /// Returns true if the window is larger enough, which so derivative calculations may be valid; otherwise false.
        /// If false, then the Calculate() method may not return valid value(s).
        /// </summary>
        public virtual bool IsReady
        {
            get
            {
                // Subclasses may tighten this. ChangePointDerivative also requires more samples
                // than the window size.
                return _isReady;
            }
        }

        #endregion Methods
    }
}
