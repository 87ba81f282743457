/*
 * Event arguments carrying only the Cancel flag inherited from CancelEventArgs, and only this
 * assembly can create them.
 */
using System.ComponentModel;

namespace MivoRia.Common.Core.Web
{
    public class WinHttpQueryResponseHeadersEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Default Constuctor
        /// </summary>
        internal WinHttpQueryResponseHeadersEventArgs() : base() { }
    }
}
