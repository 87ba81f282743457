/*
 * Three exception types attach the result recorded so far to a failure in a client connect,
 * receive or send step. Each passes that result and the caught exception to a shared generic base,
 * typed by its own result class.
 */
using System;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Exceptions
{
  internal class ClientConnectException : PortExceptionBase<ClientConnectResult>
  {
    /// <summary>
    /// Arguments arrive as exception first and result second, but the base takes them in reverse
    /// order. The two sibling types below follow the same pattern.
    /// </summary>
    public ClientConnectException(Exception originalException, ClientConnectResult incrementalResult) : base(incrementalResult, originalException)
    {
    }
  }

  internal class ClientReceiveException : PortExceptionBase<ClientReceiveResult>
  {
    public ClientReceiveException(Exception originalException, ClientReceiveResult incrementalResult) : base(incrementalResult, originalException)
    {
    }
  }

  internal class ClientSendException : PortExceptionBase<ClientSendResult>
  {
    public ClientSendException(Exception originalException, ClientSendResult incrementalResult) : base(incrementalResult, originalException)
    {
    }
  }
}
