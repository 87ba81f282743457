/*
 * Combines the two other host context interfaces and adds access to an IHostControl.
 */
namespace MivoRia.Agent.Monitor.Sdk.Interfaces
{
    public interface ITestMonitorHostContext3 : ITestMonitorHostContext2, ITestMonitorHostContext
    {
        IHostControl HostControl { get; }
    }
}
