using System;

namespace MivoRia.Common.Core.Web
{
    /// <summary>
    /// Event data for a connection step; only ConnectionIndex is exposed and it is never negative.
    /// </summary>
    public class WinHttpConnectionEventArgs : EventArgs
    {
        private short _connectionIndex;

        /// <summary>
        /// Gets the WinHTTP connection index.
        /// </summary>
        public short ConnectionIndex
        {
            // Reads back zero when the value given was zero or negative, so zero means no usable
            // index.
            get { return _connectionIndex; }

            // We can never actually have a negative CI value, but just in case our implementation hasn't been carefully considered,
            // we wouldn't want to skew our analysis accidentally by assigning a negative number to a nagative CI. A reasonable minimum
            // is 1. If a managed value is not within reasonable bounds, we'll just store zero.
            set { _connectionIndex = (0 < value && short.MaxValue >= value) ? value : (short) 0; }
        }

        /// <summary>
        /// Default Constuctor
        /// </summary>
        internal WinHttpConnectionEventArgs() : base() { }
    }
}
