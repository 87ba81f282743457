/*
 * Common base for the calculators: subclasses take values through AddToWindow, set _isReady once
 * enough have arrived, and produce their result through Calculate.
 */
using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    public abstract class BaseDerivative
    {
        // Protected fields
        protected bool     _isReady     = false;
        protected int      _windowSize;

        public abstract void AddToWindow(double data);
        
        public abstract double Calculate();

        // Properties
        public virtual bool IsReady { get { return _isReady; } }

        protected BaseDerivative(int windowSize)
        {
            // Rejects 0 and negative sizes; the parameterless constructor instead leaves
            // _windowSize at 0 for calculators that keep no window.
            if (windowSize < 1)
            {
                throw new ArgumentException("The 'windowSize' must be greater than 0.");
            }
            
            _windowSize = windowSize;
        }

        protected BaseDerivative()
        {
        }

        /// <summary>
        /// Only resets readiness; overrides call this first, then reset their own state.
        /// </summary>
        public virtual void Clear()
        {
            _isReady      = false;
        }
    }
}
