/*
 * Kind of earlier HTTP failure: none, or proxy authentication required.
 */
namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http
{
    public enum PreviousHttpError
    {
        None,
        ProxyAuthenticationRequired
    }
}
