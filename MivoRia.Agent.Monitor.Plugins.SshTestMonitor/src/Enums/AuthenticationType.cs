namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Enums;

/// <summary>
/// How the SSH test logs in; only password authentication is built (AuthenticationTypeProviderFactory).
/// </summary>
internal enum AuthenticationType
{
    PasswordAuthentication
}
