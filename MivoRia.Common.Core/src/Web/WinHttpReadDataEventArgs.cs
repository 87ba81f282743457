using System;
using System.Linq;

namespace MivoRia.Common.Core.Web
{
    /// <summary>
    /// Event data for one receive iteration; both values are fixed at construction because the
    /// setters are private.
    /// </summary>
    public class WinHttpReadDataEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the number of bytes that were read from the received.
        /// </summary>
        /// <value>
        /// Number of bytes that were read from the receieved data.
        /// </value>
        public Int32 BytesRead { get; private set; }

        /// <summary>
        /// Gets the current receive iteration.
        /// </summary>
        /// <value>
        /// The iteration of the receive process.
        /// </value>
        public Int32 ReadIteration { get; private set; }

        /// <summary>
        /// readIteration is passed first and bytesRead second, which is easy to swap since both are
        /// Int32.
        /// </summary>
        internal WinHttpReadDataEventArgs(Int32 readIteration, Int32 bytesRead)
        {
            ReadIteration = readIteration;
            BytesRead = bytesRead;
        }
    }
}
