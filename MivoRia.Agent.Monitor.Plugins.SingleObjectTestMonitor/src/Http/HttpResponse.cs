using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using System;
using System.Collections.Generic;
using System.Net;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http;

internal class HttpResponse : IHttpResponse, IWebResponse
{
    #region IWebResponse Members

    /// <summary>
    /// DNS duration (in milliseconds)
    /// </summary>
    public Milliseconds DnsTime { get; set; }

    /// <summary>
    /// Connect duration in milliseconds - just the connect time without including the dns OR ssl time
    /// </summary>
    public Milliseconds ConnectTime { get; set; }

    /// <summary>
    /// SSL duration (in milliseconds)
    /// </summary>
    public Milliseconds SslTime { get; set; }

    /// <summary>
    /// Start transfer duration (in milliseconds)
    /// </summary>
    public Milliseconds StartTransferTime { get; set; }

    /// <summary>
    /// Total request time
    /// </summary>
    public Milliseconds TotalTime { get; set; }

    /// <summary>
    /// Send time (start of send to end of send in milliseconds)
    /// </summary>
    public TimeFrame SendTime { get; set; }

    /// <summary>
    /// Receive time (start of receive to end of receive in milliseconds)
    /// </summary>
    public TimeFrame ReceiveTime { get; set; }

    public int ServerRequestedHttpAuthenticationMethod { get; set; }
    public int HeaderSize { get; set; }
    public int ServerRequestedProxyAuthenticationMethod { get; set; }
    public int ResponseCode { get; set; }
    public int LocalPort { get; set; }
    public int ProxyPort { get; set; }

    public string RedirectUrl { get; set; }
    public string PrimaryIpAddress { get; set; }
    public string ContentType { get; set; }

    public IReadOnlyList<byte> ResponseData { get; set; }
    public long ResponseDataActualSize { get; set; }
    public IReadOnlyList<byte> ResponseHeaders { get; set; }
    public string ErrorCode { get; set; }
    public long ContentLength { get; set; }

    public WebHeaderCollection Headers { get; private set; }

    public bool IsFromCache { get; }

    public bool IsMutuallyAuthenticated { get; }

    public Uri ResponseUri { get; private set; }
    public bool SupportsHeaders { get; }
    /// <summary>
    /// HTTP Request headers in the format "Name: Value" separated by CRLF.
    /// This does not contain headers that are tuned at the Curl level.
    /// </summary>
    public IReadOnlyList<byte> RequestHeaders { get; set; }

    /// <summary>
    /// HTTP Request body.
    /// </summary>
    public IReadOnlyList<byte> RequestBody { get; set; }
    public HttpResponseStatus ResponseStatus { get; set; }
    public IReadOnlyList<string> SslCertificateChain { get; set; }
    public string SslHandshakeData { get; set; }
    /// <summary>
    /// Total time "Seconds" spent on curl request.
    /// We are storing the value as Millisecond here, to keep the unit of time consistant in this class
    /// </summary>
    public TimeFrame TotalCurlTime { get; set; }

    /// <summary>
    /// Close and Dispose do the same cleanup; only Dispose also suppresses finalization.
    /// </summary>
    public void Close()
    {
        Dispose(true);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }


    /// <summary>
    /// The body can be read through ResponseData instead, since no stream is offered.
    /// </summary>
    public IStream GetResponseStream()
    {
        throw new NotSupportedException();
    }
    #endregion


    #region Dispose Methods

    /// <summary>
    /// Implements the standard .NET Dispose pattern. Cleans up all unmanaged and
    /// managed resources used by this instance.
    /// </summary>        
    /// <param name="isDisposing">Indicates if the method call is coming from a Dispose method.</param>
    protected virtual void Dispose(bool isDisposing)
    {
        // A second Dispose or Close does nothing.
        if (_disposed)
        {
            return;
        }

        if (isDisposing)
        {
            // ResponseStatus is the only member released here. The other references are nulled so
            // that response and request buffers can be collected, while timing and numeric fields
            // stay readable.
            ResponseStatus?.Dispose();
            ResponseStatus = null;
            RedirectUrl = null;
            ResponseData = null;
            ResponseHeaders = null;
            Headers = null;
            ResponseUri = null;
            RequestHeaders = null;
            RequestBody = null;
        }

        _disposed = true;
    }
    #endregion

    #region Data Members

    /// <summary>
    /// Whether the object has been disposed or not.
    /// </summary>
    private bool _disposed = false;

    #endregion
}
