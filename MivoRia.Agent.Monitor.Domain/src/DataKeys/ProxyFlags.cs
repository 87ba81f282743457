/*
 * Holds only the internal flag prefix "test.proxy.flags.", which begins with ProxyOptions.Prefix.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class ProxyFlags
    {
        internal const string Prefix = "test.proxy.flags.";
    }
}
