/*
 * Creates a command executor session tied to the given cancellation token.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor.FactoryInterfaces;

internal interface ISmtpCommandExecutorSessionFactory
{
    ICommandExecutorSession Create(CancellationToken cancellationToken);
}
