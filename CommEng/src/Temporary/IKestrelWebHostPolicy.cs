/*
 * Lists the settings a web host reads: keep-alive and header timeouts in minutes, HTTP and HTTPS
 * ports, loopback-only binding, and PFX certificate details.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.CommEng.Internal.Temporary
{
    internal interface IKestrelWebHostPolicy
    {
        /// <summary>
        /// These are doubles, so fractional minutes can be given.
        /// </summary>
        double          KeepAliveTimeoutMin       { get; }
        double          RequestHeadersTimeoutMin  { get; }
        int             HttpListenPort            { get; }
        int             HttpsListenPort           { get; }
        bool            ListenLocalHostOnly       { get; }
        /// <summary>
        /// There are separate Windows and POSIX file names but only one password, which serves
        /// whichever file is used.
        /// </summary>
        string          ServerPfxCertificateFilenameWindows { get; }
        string          ServerPfxCertificateFilenamePosix   { get; }
        string          ServerPfxCertificatePassword        { get; }
    }
}
