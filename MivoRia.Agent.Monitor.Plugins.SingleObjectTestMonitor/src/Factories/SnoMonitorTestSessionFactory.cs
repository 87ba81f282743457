using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Factories;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;

/// <summary>
/// Creates the single-object test sessions; they share one URL processor.
/// </summary>
internal class SnoMonitorTestSessionFactory : IMonitorTestSessionFactory<SnoMonitorContext>
{
    /// <summary>
    /// Regex time limit of the scrubber that masks secrets in results and logs.
    /// </summary>
    private static readonly Milliseconds ScrubberRegexTimeout = new Milliseconds(1000);

    private readonly ISnoProcessor _processor;
    private readonly ILoggerServices _loggerServices;

    public SnoMonitorTestSessionFactory(ISnoProcessor processor, ILoggerServices loggerServices)
    {
        _processor = processor ?? throw new ArgumentNullException(nameof(processor));
        _loggerServices = loggerServices ?? throw new ArgumentNullException(nameof(loggerServices));
    }

    /// <summary>
    /// Each session gets its own handshake utility, certificate converter and scrubber. Only the
    /// processor is shared, so it must bear concurrent use if sessions run in parallel.
    /// </summary>
    public IWebDriverSession Create(SnoMonitorContext context, CancellationToken cancellationToken)
    {
        return new SnoMonitorTestSession(context, _processor, new SslHandshakeDataUtility(),
            CertificateConverterFactory.Create(_loggerServices), ScrubberFactory.Create(ScrubberRegexTimeout, _loggerServices), cancellationToken);
    }
}
