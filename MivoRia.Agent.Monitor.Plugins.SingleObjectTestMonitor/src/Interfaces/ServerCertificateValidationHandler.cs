/*
 * Callback that receives a certificate, its chain depth and the OpenSSL verification result, and
 * returns a bool verdict.
 */
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Ssl;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal delegate bool ServerCertificateValidationHandler(string cert, int depth, OpenSslError result);
}
