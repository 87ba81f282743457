using System;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    /// <summary>
    /// A sign-in session that must be disposed once the request that needs it is done.
    /// </summary>
    public interface IKerberosSession : IDisposable
    {
        /// <summary>
        /// Authenticates the user with KDC (Key distribution Center. Server that hold user’s tickets) using kerberos protocol.
        /// Also tries to do acquire service ticket.
        /// </summary>
        /// <param name="kerberosSessionPolicy">The kerberos session policy to authenticate with.</param>
        bool Authenticate(IKerberosSessionPolicy kerberosSessionPolicy);
    }
}
