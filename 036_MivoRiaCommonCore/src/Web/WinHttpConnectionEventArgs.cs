/*
 * Event data carrying a connection index that is never stored as negative.
 */
namespace MivoRia.Common.Core.Web
{
    using System;

    public class WinHttpConnectionEventArgs : EventArgs
    {
        private short _connectionIndex;

        public short ConnectionIndex
        {
            get { return this._connectionIndex; }
            set
            {
                // Positive values are kept unchanged; zero or a negative value such as -5 is
                // stored as 0.
                _connectionIndex = 0 < value && short.MaxValue >= value ? value : (short)0;
            }
        }

        internal WinHttpConnectionEventArgs()
        {
        }
    }
}
