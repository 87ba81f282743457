/*
 * Answers a single yes-or-no query on whether IPv6 is enabled.
 */
namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface INetworkUtility
    {
        bool IsIPv6Enabled();
    }
}
