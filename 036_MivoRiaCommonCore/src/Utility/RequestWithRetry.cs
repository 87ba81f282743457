using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Common.Core.Utility
{
  /// <summary>
  /// Allows the ability to send a request that will retry on failure at different security connectivity modes.
  /// </summary>
  public class RequestWithRetry
  {
    /// <summary>
    /// Secure connectivity mode default value during the initialization.
    /// </summary>
    private const SecureConnectivityMode ConnectivityModeDefault = SecureConnectivityMode.Secure;
    /// <summary>
    /// Parameter integer limit structure for contains the default, minimum and maximum value of an integer parameter.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterSecureConnectionModeLimits = new ConfigParameterIntegerLimits((long)SecureConnectivityMode.Secure, (long)SecureConnectivityMode.NonSecure, (long)SecureConnectivityMode.SecureWithFallback);
    /// <summary>
    /// Default timeout for sending request in milliseconds.
    /// </summary>
    private const int TimeoutMsecsDefault = 60000;
    /// <summary>
    /// Parameter integer limit structure for contains the default, minimum and maximum value of a timeout parameter.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterTimeout = new ConfigParameterIntegerLimits(TimeoutMsecsDefault, 1000, 120000);

    /// <summary>
    /// Overrides the instance of a <see cref="HttpClient" /> used in unit testing.
    /// </summary>
    public HttpClient HttpClientForTesting { get; set; }
    /// <summary>
    /// The secure connectiviity mode to use when sending the request.
    /// </summary>
    public SecureConnectivityMode ConnectivityMode { get; set; }
    /// <summary>
    /// The timeout in milliseconds to waiting for a response to be returned back from the send request operation.
    /// </summary>
    public int TimeoutMsecs { get; set; }
    /// <summary>
    /// Adds a "CPID" request header containing an encoded machine identifier to the request.
    /// </summary>
    public bool UseMachineNameHeader { get; set; }
    /// <summary>
    /// Gets or sets the value to indicate if a server certificate whose name doesn't match the host is still accepted.
    /// </summary>
    public bool IgnoreInvalidHostname { get; set; }
    /// <summary>
    /// Gets the instance of an HttpClient to send with.
    /// </summary>
    private static HttpClient _httpClient;
    /// <summary>
    /// Gets the instance of an HttpClient to send with.
    /// </summary>
    private static HttpClient _httpClientIgnoreHostValidation;

    /// <summary>
    /// Static constructor for http client.
    /// </summary>
    static RequestWithRetry()
    {
      // Both clients are static and shared by every instance. The infinite client timeout leaves
      // the limit to the per-attempt cancellation token.
      _httpClient = new HttpClient()
      {
        // The timeout is controlled per request by a cancellation token.
        Timeout = Timeout.InfiniteTimeSpan,
      };

      // This accepts a certificate when there are no errors or only a name mismatch. Any other
      // policy error, or a combination, still fails the handshake.
      var httpClientIgnoreWrongHostnameHandler = new HttpClientHandler()
      {
        ServerCertificateCustomValidationCallback = (HttpRequestMessage _, System.Security.Cryptography.X509Certificates.X509Certificate2 __, System.Security.Cryptography.X509Certificates.X509Chain ___, System.Net.Security.SslPolicyErrors errors) => (errors == System.Net.Security.SslPolicyErrors.None || errors == System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch),
      };
      // The handler is fixed when the client is constructed, so the relaxed validation needs its
      // own client.
      _httpClientIgnoreHostValidation = new HttpClient(httpClientIgnoreWrongHostnameHandler)
      {
        Timeout = Timeout.InfiniteTimeSpan,
      };
    }
    /// <summary>
    /// Constructor that specifies default values to the property <see cref="ConnectivityMode"/> and <see cref="TimeoutMsecs"/> for the specified type.
    /// </summary>
    /// <param name="connectivityMode">Default value to the property <see cref="ConnectivityMode"/>.  If not specified, then the library will assume this value should be <see cref="ConnectivityModeDefault"/>.</param>
    /// <param name="timeoutMsecs">Default value to the property <see cref="TimeoutMsecs"/>.  If not specified, then the library will assume this value should be <see cref="TimeoutMsecsDefault"/>.</param>
    public RequestWithRetry(SecureConnectivityMode connectivityMode = ConnectivityModeDefault, int timeoutMsecs = TimeoutMsecsDefault)
    {
      // The values are not range-checked here. The limits apply only to values set through
      // AddParameters.
      ConnectivityMode = connectivityMode;
      TimeoutMsecs = timeoutMsecs;
    }

    /// <summary>
    /// Method to allow adding configuration parameters which can be configured by user for a RequestWithRetry object.
    /// </summary>
    /// <param name="parameters">Output value of the collection of parameters.</param>
    /// <param name="prefix">A custom prefix to allow identifying parameters with a certain prefix string.</param>
    /// <param name="description">Description for the object.</param>
    public void AddParameters(ConfigParameterContainer parameters, string prefix, string description)
    {
      // The limits give Secure as the default and NonSecure to SecureWithFallback as the range.
      // The setter casts the configured integer straight to the enum.
      parameters.Add(new IntConfigParameter(prefix + "SecureConnectionMode", $"Specifies how to connections are made when sending {description} requests.\r\nThe modes are the following:\r\n\t0 = Non-Secure\r\n\t1 = Secure\r\n\t2 = Secure and fallback to non-secure on failure", ParameterSecureConnectionModeLimits, x => ConnectivityMode = (SecureConnectivityMode)x));
      parameters.Add(new IntConfigParameter(prefix + "TimeoutMsecs", $"Specifies the timeout for sending {description} requests.", ParameterTimeout, x => TimeoutMsecs = x));
    }
    /// <summary>
    ///  Asynchronously sends an HTTP request to the specified Uri as an asynchronous operation at the specified level of connectivity.
    /// </summary>
    /// <param name="httpMethod">The method to send.</param>
    /// <param name="url">The Uniform Resource Identifier the request is sent to.</param>
    /// <param name="modifyRequest">
    /// The request one wishes to modify before sending.
    /// </param>
    /// <param name="onSuccess">Gets run on an HTTP successful response.</param>
    /// <param name="onFailure">Gets run on an HTTP failed response.</param>
    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    /// <returns>The task object representing the asynchronous operation.</returns>
    public async Task<bool> SendAsync(HttpMethod httpMethod, string url, Action<HttpRequestMessage> modifyRequest = null, Func<HttpResponseMessage, CancellationToken, Task> onSuccess = null, Func<HttpRequestMessage, HttpResponseMessage, Exception, CancellationToken, Task> onFailure = null, CancellationToken cancellationToken = default)
    {
      // Get the instance of the HTTP client to use.
      var httpClientToUse = HttpClientForTesting ?? (IgnoreInvalidHostname ? _httpClientIgnoreHostValidation : _httpClient);

      // Set attempts to 1 so we can at least execute the caller's request.
      var attempts = 1;

      // Set the connectivity mode.
      var connectivityMode = ConnectivityMode;

      // Handle when the fall back connectivity mode is specified.
      if (connectivityMode == SecureConnectivityMode.SecureWithFallback)
      {
        // The first attempt is Secure. The decrement at the end of the loop makes the second
        // attempt NonSecure, which relies on NonSecure being one below Secure.
        attempts = 2;

        // Set so we try secure first, then fallover to non-secure.
        connectivityMode = SecureConnectivityMode.Secure;
      }

      // Loop attempting to send with different security connectivity modes.
      for (var i = 0; i < attempts; i++)
      {
        // Fix up the URL so that we will either secure or not secure.
        if (connectivityMode == SecureConnectivityMode.Secure && url.StartsWith("http:"))
        {
          url = "https" + url.Substring("http".Length);
        }
        else if (connectivityMode == SecureConnectivityMode.NonSecure && url.StartsWith("https:"))
        {
          url = "http" + url.Substring("https".Length);
        }

        // The timeout applies per attempt. With fallback and the 60000 ms default, a call can wait
        // about 120 s. A new request is built per attempt because a request message cannot be sent
        // twice.
        using (var timeoutSource = new CancellationTokenSource(TimeSpan.FromMilliseconds(TimeoutMsecs)))
        using (var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutSource.Token, cancellationToken))
        {
          // Create the request.
          var request = new HttpRequestMessage(httpMethod, url);

          // Determine if we will add the machine identifier in the special header.
          if (UseMachineNameHeader)
          {
            // The header is added before modifyRequest, so the callback can still change or remove
            // it.
            request.Headers.Add("CPID", HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineIdentifier());
          }

          // Invoke the request obbject.
          modifyRequest?.Invoke(request);

          // Create a scope for when the request fails and we must retry.
          HttpResponseMessage message = null;
          // This separates an exception thrown by onSuccess from a failed send. After a successful
          // send, the request is never sent again.
          var succeeded = false;

          // Get some timeout to use.
          var token = cancellationTokenSource.Token;

          // Every exception, including cancellation by the timeout or by the caller, goes to
          // onFailure. The next attempt, if any, then runs.
          try
          {
            // Send request.
            message = await httpClientToUse.SendAsync(request, token);

            // Any status below 300 counts as success. Other statuses call onFailure with a null
            // exception and move on to the next attempt.
            if ((int)message.StatusCode < 300)
            {
              // Perform custom.
              succeeded = true;
              if (onSuccess != null) await onSuccess(message, token);

              // The send was a success, kick out of loop.
              return true;
            }

            // Perform custom.
            else if (onFailure != null) await onFailure(request, message, null, token);
          }
          catch (Exception ex)
          {
            // Perform custom.
            if (onFailure != null) await onFailure(request, message, ex, token);

            // The request went through and only the success callback failed, so it is not sent again.
            if (succeeded) return false;
          }
        }

        // Decrement the security connectivity mode.
        connectivityMode--;
      }

      // Could not send.
      return false;
    }
    /// <summary>
    /// Synchronously sends an HTTP request to the specified Uri in a blocking manner at the specified level of connectivity.
    /// </summary>
    /// <param name="httpMethod">The method to send.</param>
    /// <param name="url">The Uniform Resource Identifier the request is sent to.</param>
    /// <param name="modifyRequest">
    /// The request one wishes to modify before sending.
    /// </param>
    /// <param name="onSuccess">Gets run on an HTTP successful response.</param>
    /// <param name="onFailure">Gets run on an HTTP failed response.</param>
    /// <returns>True if the request was sent successfully, false otherwise.</returns>
    public bool Send(HttpMethod httpMethod, string url, Action<HttpRequestMessage> modifyRequest = null, Action<HttpResponseMessage> onSuccess = null, Action<HttpRequestMessage, HttpResponseMessage, Exception> onFailure = null)
    {
      // The wrappers adapt the synchronous callbacks and ignore the token they are given.
      Func<HttpResponseMessage, CancellationToken, Task> onSuccessWrapper = null;
      Func<HttpRequestMessage, HttpResponseMessage, Exception, CancellationToken, Task> onFailureWrapper = null;

      if (onSuccess != null)
      {
        onSuccessWrapper = (HttpResponseMessage message, CancellationToken _) =>
        {
          // Do the caller's success gesture.
          onSuccess(message);

          return Task.CompletedTask;
        };
      }

      if (onFailure != null)
      {
        onFailureWrapper = (HttpRequestMessage request, HttpResponseMessage message, Exception ex, CancellationToken _) =>
        {
          // Do the caller's failed gesture.
          onFailure(request, message, ex);

          return Task.CompletedTask;
        };
      }

      // Task.Run runs the async path without the caller's synchronization context, so the blocking
      // Result does not wait on that context. Exceptions arrive wrapped in an AggregateException.
      // Only the timeout can cancel the call.
      return Task.Run(() => SendAsync(httpMethod, url, modifyRequest, onSuccessWrapper, onFailureWrapper)).Result;
    }
  }
}
