/*
 * Converts certificates between PEM strings and X509 certificate objects. The byte-array overload
 * also takes a password for the certificate data, and Initialize receives a unique log id.
 */
using System.Security.Cryptography.X509Certificates;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal interface ICertificateConverter
    {
        X509Certificate2 ConvertPemToPfx(string certPem);

        string ConvertPfxToPem(X509Certificate certificate);

        string ConvertPfxToPem(X509Certificate2 certificate);

        string ConvertPfxToPemFile(X509Certificate certificate);

        string ConvertPfxToPemFile(X509Certificate2 certificate);

        string ConvertPfxToPemFile(byte[] certificates, string password);

        void Initialize(string uniqueLogId);
    }
}
