/*
 * Names the stages of HTTP request processing, such as name resolution, SNI override, redirection
 * and proxy authentication.
 */
namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http
{
    public enum ProcessState
    {
        Begin,
        ConnectionReady,
        NameResolved,
        SniOverrideDone,
        ResponseReceived,
        Redirection,
        ProxyAuthentication,
        Finish,
        Abort
    }
}
