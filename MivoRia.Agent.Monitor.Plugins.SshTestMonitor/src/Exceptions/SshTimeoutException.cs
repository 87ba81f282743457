/*
 * A timeout exception that carries only a message.
 */
namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Exceptions;

[Serializable]
internal class SshTimeoutException : ApplicationException
{
    public SshTimeoutException(string message) : base(message)
    { }
}
