/*
 * Forwards each ISshClient call to one library SshClient built from the given connection info.
 * This lets the connection stages (open, key exchange, log in, command creation and disconnect) be
 * called one at a time and replaced behind the interface.
 */
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces;
using Renci.SshNet;
using ISshClient = MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces.ISshClient;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Wrapper
{
    /// <summary>
    /// Thin pass-through over the library client so that it can be swapped out behind ISshClient.
    /// </summary>
    internal class SshClientWrapper: ISshClient
    {
        /// <summary>
        /// Set once in the constructor; every method calls this same client.
        /// </summary>
        private SshClient _sshClient;

        public SshClientWrapper(ConnectionInfo connectionInfo)
        {
            _sshClient = new SshClient(connectionInfo);
        }

        public void Authenticate()
        {
            _sshClient.Authenticate();
        }

        public SshCommand CreateCommand(string commandText)
        {
            return _sshClient.CreateCommand(commandText);
        }
        public void Disconnect()
        {
            _sshClient.Disconnect();
        }

        /// <summary>
        /// The library's key exchange result is returned unchanged.
        /// </summary>
        public byte[] ExchangeKeys()
        {
           return _sshClient.ExchangeKeys();
        }

        public void OpenConnection()
        {
            _sshClient.OpenConnection();
        }
    }
}
