/*
 * Builds the request objects the monitor sends. Initialize stores services that later requests
 * share, then each CreateWebRequest call pairs a fresh curl handle from CurlEasyFactory with those
 * services in a new HttpRequest. The two overloads differ only in taking the URL as a Uri or as a
 * string.
 */
using System;
using MivoRia.Agent.Foundation.Object.Processes;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.IO.Abstractions;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http;

/// <summary>
/// Initialize must run before CreateWebRequest; otherwise requests are built with null services.
/// </summary>
internal class HttpProvider : IHttpServicesProvider
{
    #region Data Members

    private ICertificateConverter _certificateConverter;
    private IDataCacheProvider _dataCacheProvider;
    private IHttpStatusLineUtility _httpUtility;
    private IKerberosSessionProvider _kerberosSessionProvider;
    private IKerberosSessionPolicyFactory _kerberosSessionPolicyFactory;
    private IProcessFactory _processFactory;
    private IFileSystem _fileSystem;

    #endregion

    #region Public Members

    public void Initialize(IDataCacheProvider dataCacheProvider, ILoggerServices loggerServices, IKerberosSessionProvider kerberosSessionProvider)
    {
        // A null cache throws before any field is set, while a null Kerberos provider throws after
        // the cache, converter and utility are already stored.
        _dataCacheProvider = dataCacheProvider ?? throw new ArgumentNullException(nameof(dataCacheProvider));
        // Unlike the other dependencies, loggerServices is passed on without a null check.
        _certificateConverter = CertificateConverterFactory.Create(loggerServices);
        _httpUtility = HttpUtilityFactory.Create(loggerServices);
        _kerberosSessionProvider = kerberosSessionProvider ?? throw new ArgumentNullException(nameof(kerberosSessionProvider));
        // Calling Initialize again replaces every shared service, but only for requests created
        // after that call.
        _kerberosSessionPolicyFactory = new KerberosSessionPolicyFactory();
    }

    public IWebRequest CreateWebRequest(Uri requestUrl)
    {
        // Each request gets its own curl easy handle, while the services passed to Initialize are
        // shared across requests.
        var curl = CurlEasyFactory.Create();
        var request = new HttpRequest(requestUrl, curl, _dataCacheProvider, _certificateConverter, _httpUtility, _kerberosSessionProvider, _kerberosSessionPolicyFactory);
        return request;
    }

    public IWebRequest CreateWebRequest(string requestUrlString)
    {
        var curl = CurlEasyFactory.Create();
        // The string goes to HttpRequest as it is, without being parsed into a Uri here.
        var request = new HttpRequest(requestUrlString, curl, _dataCacheProvider, _certificateConverter, _httpUtility, _kerberosSessionProvider, _kerberosSessionPolicyFactory);
        return request;
    }
    #endregion
}
