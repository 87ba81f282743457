using System.IO.Abstractions;
using MivoRia.Agent.Foundation.Object.Processes;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;

/// <summary>
/// Creates one Kerberos session (kinit/klist runs) per authenticated request, with the policy's krb5 config and
/// credential cache files.
/// </summary>
internal class KerberosSessionProvider : IKerberosSessionProvider
{
    private readonly ILoggerServices _loggerServices;
    private readonly IProcessFactory _processFactory;
    private readonly IFileSystem _fileSystem;

    public KerberosSessionProvider(ILoggerServices loggerServices, IProcessFactory processFactory, IFileSystem fileSystem)
    {
        // A missing dependency fails here, at construction, instead of on the first authenticated
        // request.
        _loggerServices = loggerServices ?? throw new ArgumentNullException(nameof(loggerServices));
        _processFactory = processFactory ?? throw new ArgumentNullException(nameof(processFactory));
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    public IKerberosSession Create(IKerberosSessionPolicy kerberosSessionPolicy, CancellationToken cancellationToken)
    {
        // Only the two file paths are read from the policy; the cancellation token is bound to the
        // session for its whole life.
        return new KerberosSession(_loggerServices, _processFactory, _fileSystem, cancellationToken,
            kerberosSessionPolicy.ConfigFilePath, kerberosSessionPolicy.CacheFilePath);
    }
}
