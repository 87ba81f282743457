/*
 * Carries the results of a finished web driver run. The constructor rejects null, so TestResults
 * is never null.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using System;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.WebDriver
{
    public class NonBrowserWebDriverRemoteCompletionEventArgs : EventArgs
    {
        public ITestResults TestResults { get; }

        public NonBrowserWebDriverRemoteCompletionEventArgs(ITestResults results)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            TestResults = results;
        }
    }
}
