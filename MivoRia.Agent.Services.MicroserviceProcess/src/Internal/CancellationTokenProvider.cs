/*
 * Wraps one CancellationTokenSource created in the constructor. Token, IsCancellationRequested and
 * Cancel all use that same source, so a Cancel call is visible through the token and the flag.
 */
using System.Threading;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
    internal class CancellationTokenProvider
        : ICancellationToken
    {
        public CancellationTokenSource  CancellationTokenSource { get; private set; }

        public bool IsCancellationRequested => CancellationTokenSource.IsCancellationRequested;

        public CancellationToken Token => CancellationTokenSource.Token;

        public CancellationTokenProvider () => CancellationTokenSource = new CancellationTokenSource ();

        public void Cancel () => CancellationTokenSource.Cancel ();
    }
}
