/*
 * Carries error details and an exception for a web driver error event. Either one may be null,
 * since the constructor does not check them.
 */
using System;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.WebDriver
{
    public class NonBrowserWebDriverRemoteErrorEventArgs : EventArgs
    {
        public string ErrorDetails { get; }
        public Exception ExceptionObject { get; }

        public NonBrowserWebDriverRemoteErrorEventArgs(string errorDetails, Exception e)
        {
            ErrorDetails = errorDetails;
            ExceptionObject = e;
        }
    }
}
