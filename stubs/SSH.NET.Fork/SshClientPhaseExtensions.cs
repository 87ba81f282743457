// Replaces the in-house fork of SSH.NET, whose SshClient had the connect phases as separate calls
// (OpenConnection, ExchangeKeys returning the server host key, Authenticate). Stock SSH.NET 2025.1.0
// runs all three inside Connect(): OpenConnection calls it, the host key is taken from the
// HostKeyReceived event, and a login failure is held back and thrown by Authenticate, so each
// failure still surfaces in the phase the plug-in maps it to.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Renci.SshNet.Common;

namespace Renci.SshNet
{
    public static class SshClientPhaseExtensions
    {
        private sealed class PhaseState
        {
            public byte[] HostKey;
            public ExceptionDispatchInfo LoginFailure;
        }

        private static readonly ConditionalWeakTable<SshClient, PhaseState> States = new ConditionalWeakTable<SshClient, PhaseState>();

        /// <summary>TCP connect, key exchange and login (stock Connect); login failures wait for Authenticate.</summary>
        public static void OpenConnection(this SshClient client)
        {
            var state = new PhaseState();
            States.AddOrUpdate(client, state);
            EventHandler<HostKeyEventArgs> onHostKey = (sender, e) => state.HostKey = e.HostKey;
            client.HostKeyReceived += onHostKey;
            try
            {
                client.Connect();
            }
            catch (SshAuthenticationException ex)
            {
                state.LoginFailure = ExceptionDispatchInfo.Capture(ex);
            }
            catch (SshException ex) when (state.HostKey != null && !(ex is SshConnectionException) && !(ex is SshOperationTimeoutException))
            {
                // e.g. an exception thrown by a PasswordExpired handler during the login
                state.LoginFailure = ExceptionDispatchInfo.Capture(ex);
            }
            finally
            {
                client.HostKeyReceived -= onHostKey;
            }
        }

        /// <summary>The server host key received during the key exchange (null before OpenConnection).</summary>
        public static byte[] ExchangeKeys(this SshClient client)
        {
            if (!States.TryGetValue(client, out var state))
                throw new SshConnectionException("Client not connected.");
            return state.HostKey;
        }

        /// <summary>Throws the login failure of OpenConnection, if there was one.</summary>
        public static void Authenticate(this SshClient client)
        {
            if (!States.TryGetValue(client, out var state))
                throw new SshConnectionException("Client not connected.");
            state.LoginFailure?.Throw();
            if (!client.IsConnected)
                throw new SshConnectionException("Client not connected.");
        }
    }
}
