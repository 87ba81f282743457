using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    public interface IKerberosSessionProvider
    {
        /// <summary>
        /// Creates a kerberos session based on the kerberos session policy.
        /// </summary>
        IKerberosSession Create(IKerberosSessionPolicy kerberosSessionPolicy, CancellationToken cancellationToken);
    }
}
