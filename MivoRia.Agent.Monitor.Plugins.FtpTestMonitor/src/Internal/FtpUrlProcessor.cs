/*
 * Runs one FTP or SFTP monitor test against a URL and turns its timings, partial results and any
 * failure into an FtpMetrics record with an error code key. Process builds a proxy provider from
 * the session policy and resolves DNS itself only when no proxy applies. It then calls
 * ProcessFtpRequest, which connects and runs the optional upload, file-size, download and delete
 * stages in that order. Stage failures come back wrapped with their partial result, and Process
 * maps the innermost exception's type, plus the failed stage held in the shared _errorType field,
 * to a code through the static tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Enums;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Factories;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using FluentFTP;
using Renci.SshNet.Common;
using FtpException = MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions.FtpException;
using FtpResult = MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities.FtpResult;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal;

internal class FtpUrlProcessor : IFtpUrlProcessor
{
    /// <summary>
    /// Fallback code for each stage when a failure has no more specific mapping. Every ErrorType
    /// stage used here has an entry.
    /// </summary>
    private static readonly IReadOnlyDictionary<ErrorType, string> GenericErrorTypes = new Dictionary<ErrorType, string>()
    {
        { ErrorType.Connect, "common.results.error.unknown-connect-failure" },
        { ErrorType.Delete, "cp-ftp.results.error.delete-failure" },
        { ErrorType.Download, "cp-ftp.results.error.download-failure" },
        { ErrorType.FileSize, "cp-ftp.results.error.file-size-failure" },
        { ErrorType.Upload, "cp-ftp.results.error.upload-failure" }
    };

    /// <summary>
    /// Maps an FTP reply completion code, compared as a string such as "550", to a result key.
    /// Codes not listed fall back to the stage's generic error.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> FtpCommandExceptionType = new Dictionary<string, string>()
    {
        { "501", "cp-ftp.results.error.command-failure-incorrect-arguments" },
        { "530", "cp-ftp.results.error.command-failure-authentication" },
        { "550", "cp-ftp.results.error.access-denied-or-file-unavailable" },
        { "552", "cp-ftp.results.error.storage-allocation-exceeded" },
        { "553", "cp-ftp.results.error.could-not-create-file" }
    };

    /// <summary>
    /// Used for SSH authentication failures and for any other SshException not caught by a more
    /// specific handler. A Connect-stage failure maps to the authentication-failure key.
    /// </summary>
    private static readonly IReadOnlyDictionary<ErrorType, string> SshExceptionType = new Dictionary<ErrorType, string>()
    {
        { ErrorType.Connect, "cp-ftp.results.error.command-failure-authentication" },
        { ErrorType.Delete, "cp-ftp.results.error.delete-failure" },
        { ErrorType.Download, "cp-ftp.results.error.download-failure" },
        { ErrorType.FileSize, "cp-ftp.results.error.file-size-failure" },
        { ErrorType.Upload, "cp-ftp.results.error.upload-failure" }
    };

    /// <summary>
    /// Used when the SSH connection drops or fails during the given stage.
    /// </summary>
    private static readonly IReadOnlyDictionary<ErrorType, string> SshConnectionExceptionType = new Dictionary<ErrorType, string>()
    {
        { ErrorType.Connect, "cp-ftp.results.error.connection-failure" },
        { ErrorType.Delete, "cp-ftp.results.error.delete-connection-failure" },
        { ErrorType.Download, "cp-ftp.results.error.download-connection-failure" },
        { ErrorType.FileSize, "cp-ftp.results.error.file-size-connection-failure" },
        { ErrorType.Upload, "cp-ftp.results.error.upload-connection-failure" }
    };

    /// <summary>
    /// Has no Connect entry, so a path-not-found raised while connecting resolves to the
    /// unknown-internal-failure fallback.
    /// </summary>
    private static readonly IReadOnlyDictionary<ErrorType, string> SftpPathNotFoundExceptionType = new Dictionary<ErrorType, string>()
    {
        { ErrorType.Delete, "cp-ftp.results.error.delete-file-unavailable" },
        { ErrorType.Download, "cp-ftp.results.error.download-file-path-not-found" },
        { ErrorType.FileSize, "cp-ftp.results.error.file-size-file-path-not-found" },
        { ErrorType.Upload, "cp-ftp.results.error.upload-file-path-not-found" }
    };

    /// <summary>
    /// Like the path-not-found table, this has no Connect entry, so a Connect-stage lookup falls
    /// back to unknown-internal-failure.
    /// </summary>
    private static readonly IReadOnlyDictionary<ErrorType, string> SftpPermissionDeniedExceptionType = new Dictionary<ErrorType, string>()
    {
        { ErrorType.Delete, "cp-ftp.results.error.delete-file-not-allowed" },
        { ErrorType.Download, "cp-ftp.results.error.download-failure" },
        { ErrorType.FileSize, "cp-ftp.results.error.file-size-failure" },
        { ErrorType.Upload, "cp-ftp.results.error.upload-filename-not-allowed" }
    };

    /// <summary>
    /// Chosen for cancellations, SSH operation timeouts, TimeoutException and socket timeouts once
    /// a stage is known.
    /// </summary>
    private static readonly IReadOnlyDictionary<ErrorType, string> TimeoutErrorTypes = new Dictionary<ErrorType, string>()
    {
        { ErrorType.Connect, "common.results.error.connect-timeout" },
        { ErrorType.Delete, "cp-ftp.results.error.delete-time-out" },
        { ErrorType.Download, "cp-ftp.results.error.download-time-out" },
        { ErrorType.FileSize, "cp-ftp.results.error.files-size-time-out" },
        { ErrorType.Upload, "cp-ftp.results.error.upload-time-out" }
    };

    /// <summary>
    /// Keyed by the exception's exact message text, so any other wording misses and falls back to
    /// the generic stage error.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> FtpSecurityNotAvailableExceptionType = new Dictionary<string, string>()
    {
        { "AUTH TLS command failed.", "cp-ftp.results.error.command-failure-authentication-tls" }
    };

    /// <summary>
    /// Stage of the most recent stage exception caught in ProcessFtpRequest. The catch blocks in
    /// Process read it after the rethrow to pick a stage-specific code, so it is meaningful only
    /// after ProcessFtpRequest has caught one of the stage exceptions on this instance.
    /// </summary>
    private ErrorType _errorType;

    /// <summary>
    /// Supplies the timing provider, logger services, PAC processor and DNS resolver used across
    /// the class.
    /// </summary>
    private FtpMonitorContext _ftpMonitorContext;

    /// <summary>
    /// Replaced on each Process call with a provider built from that call's session policy.
    /// </summary>
    private IFtpProxyProvider _ftpProxyProvider;

    private readonly IFtpClientTypeFactory _ftpClientFactory;

    private readonly IFtpProxyProviderFactory _ftpProxyProviderFactory;

    protected readonly ILog _logger;
    
    protected readonly ITimingProvider _timingProvider;

    /// <summary>
    /// Takes timing and logging from the monitor context, so the context must already carry both
    /// when this is constructed.
    /// </summary>
    public FtpUrlProcessor(
        FtpMonitorContext ftpMonitorContext,
        IFtpClientTypeFactory ftpClientFactory,
        IFtpProxyProviderFactory ftpProxyProviderFactory)
    {
        _ftpMonitorContext = ftpMonitorContext;
        _timingProvider = ftpMonitorContext.TimingProvider;
        // GetType() rather than a fixed type means a derived class logs under its own name.
        _logger = ftpMonitorContext.LoggerServices.GetLogger(GetType());
        _ftpClientFactory = ftpClientFactory;
        _ftpProxyProviderFactory = ftpProxyProviderFactory;
    }
    /// <summary>
    /// Returns metrics in every handled case instead of throwing. Failures appear only as ErrorCode
    /// values on the returned FtpMetrics.
    /// </summary>
    public FtpMetrics Process(Uri url, FtpMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken)
    {
        var ftpMetrics = FtpMetrics.Create();

        // Built before the try block, so an exception from the factory or from CreatePacProcessor
        // leaves Process to the caller without becoming an error code.
        _ftpProxyProvider = _ftpProxyProviderFactory.Create(
            sessionPolicy.PacUrl,
            sessionPolicy.FixedProxyFtp,
            sessionPolicy.BypassList,
            _ftpMonitorContext.PacServicesProvider.CreatePacProcessor(),
            sessionPolicy.RegexTimeout,
            _logger,
            cancellationToken);

        try
        {
            // check if its crossed the limit
            cancellationToken.ThrowIfCancellationRequested();

            FtpResult ftpResult = null;
            // Without a proxy, the host is resolved here so DNS time is measured separately and a
            // resolution failure stops the test before any connection is tried.
            if (!_ftpProxyProvider.IsProxyConfigured(url))
            {
                _logger.Debug($"[{sessionPolicy.TestId}] Resolving DNS for {url.DnsSafeHost}");
                SafeTimedResolveHost(url, ftpMetrics, sessionPolicy);
                // SafeTimedResolveHost reports failure only through ErrorCode. A non-empty code
                // means there is no usable address, so the test ends here with the DNS error.
                if (!string.IsNullOrEmpty(ftpMetrics.ErrorCode))
                {
                    _logger.Debug($"[{sessionPolicy.TestId}] Error {ftpMetrics.ErrorCode} while resolving DNS for {url.DnsSafeHost}");
                    return ftpMetrics;
                }

                _logger.Debug($"[{sessionPolicy.TestId}] Resolved DNS for {url.DnsSafeHost} to {ftpMetrics.Address}");
                ftpResult = ProcessFtpRequest(url, ftpMetrics.Address, sessionPolicy, _ftpProxyProvider, cancellationToken);
            }
            else
            {
                // With a proxy, no DNS lookup is done for the target, so only host name and URL
                // are recorded. The address is filled in only when the proxy's host is a literal
                // IP.
                ftpMetrics.HostName = url.DnsSafeHost;
                ftpMetrics.Url = url;
                var proxyUrl = _ftpProxyProvider.GetProxy(url);
                if (proxyUrl != null && IPAddress.TryParse(proxyUrl.DnsSafeHost, out var ipAddress))
                {
                    ftpMetrics.Address = ipAddress;
                }
                ftpResult = ProcessFtpRequest(url, null, sessionPolicy, _ftpProxyProvider, cancellationToken);
            }

            // Merges the combined stage results, including any non-exception error code from a
            // stage, into the metrics.
            ftpMetrics.Accept(ftpResult);

            if (!string.IsNullOrEmpty(ftpResult.ErrorCode))
            {
                return ftpMetrics;
            }
        }
        catch (FtpException e)
        {
            // The wrapped exception carries the partial result gathered before the failure, so
            // completed-stage data is kept even when a stage throws.
            ftpMetrics.Accept(e.IncrementalResult);

            try
            {
                // GetBaseException walks the InnerException chain to the innermost exception.
                // Rethrowing it lets the typed catches below match on the underlying library or
                // socket exception instead of the wrapper.
                throw e.GetBaseException();
            }
            catch (AuthenticationException ex)
            {
                ftpMetrics.With(errorCode: "common.results.error.secure-authentication-failure");
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (FileTooLargeToDownloadException ex)
            {
                ftpMetrics.With(errorCode: "cp-ftp.results.error.download-file-size-too-large");
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (FtpCommandException ex)
            {
                // FtpCommandException and FtpSecurityNotAvailableException derive from
                // FluentFTP.FtpException, so these catches must stay above the general FluentFTP
                // catch or they would never be reached.
                ftpMetrics.With(errorCode: GetExactFtpCommandException(ex, sessionPolicy));
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (FtpSecurityNotAvailableException ex)
            {
                ftpMetrics.With(errorCode: GetExactFtpSecurityNotAvailableException(ex, sessionPolicy));
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (FluentFTP.FtpException ex)
            {
                ftpMetrics.With(errorCode: "common.results.error.unknown-internal-failure");
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine} {ex}");
            }
            catch (NotSupportedException ex)
            {
                ftpMetrics.With(errorCode: "common.results.error.other.invalid-url");
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (ObjectDisposedException ex)
            {
                ftpMetrics.With(errorCode: "common.results.error.unknown-internal-failure");
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (OperationCanceledException ex)
            {
                // A cancellation that surfaces inside a stage is reported as that stage's timeout,
                // for example a Download-stage cancellation becomes the download time-out key.
                ftpMetrics.With(errorCode: GetTimeoutError(_errorType));
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (SshAuthenticationException ex)
            {
                // The SSH and SFTP exception types caught here all derive from SshException, which
                // is why the general SshException catch comes after them.
                ftpMetrics.With(errorCode: GetGenricSshError(_errorType));
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (SshConnectionException ex)
            {
                ftpMetrics.With(errorCode: SshConnectionError(_errorType));
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (SshOperationTimeoutException ex)
            {
                ftpMetrics.With(errorCode: GetTimeoutError(_errorType));
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (SftpPathNotFoundException ex)
            {
                ftpMetrics.With(errorCode: SftpPathNotFoundError(_errorType));
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (SftpPermissionDeniedException ex)
            {
                ftpMetrics.With(errorCode: SftpPermissionDeniedError(_errorType));
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (SocketException ex)
            {
                // A socket timeout maps to the stage's timeout key, and any other socket error
                // maps to its generic failure. For example, a refused connection during Upload
                // becomes upload-failure.
                ftpMetrics.With(errorCode: ex.SocketErrorCode == SocketError.TimedOut ? GetTimeoutError(_errorType) : GetGenericError(_errorType));
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (SshException ex)
            {
                ftpMetrics.With(errorCode: GetGenricSshError(_errorType));
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (TimeoutException ex)
            {
                ftpMetrics.With(errorCode: GetTimeoutError(_errorType));
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {ex.Message} {Environment.NewLine}{ex}");
            }
            catch (Exception ex)
            {
                ftpMetrics.With(errorCode: "common.results.error.unknown-internal-failure");
                _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - internal error!{Environment.NewLine}{ex}");
            }
        }
        catch (OperationCanceledException e)
        {
            ftpMetrics.With(errorCode: "common.results.error.other.too-much-time");
            _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - {e.Message} {Environment.NewLine}{e}");
        }
        catch (Exception e)
        {
            // Errors escaping the outer try unwrapped, such as a socket error from DNS resolution
            // that SafeTimedResolveHost does not catch, land here. A timed-out socket is treated
            // as the overall time limit being exceeded.
            if (e is SocketException se && se.SocketErrorCode == SocketError.TimedOut)
            {
                ftpMetrics.With(errorCode: "common.results.error.other.too-much-time");
            }
            else
            {
                ftpMetrics.With(errorCode: "common.results.error.unknown-internal-failure");
            }

            _logger.Info($"[{sessionPolicy.TestId}] {nameof(Process)} - internal error!{Environment.NewLine}{e}");                
        }

        return ftpMetrics;
    }

    /// <summary>
    /// Runs the connection and each enabled stage on one client and returns at the first stage that
    /// reports an error code. Stage exceptions are converted into a wrapped FtpException carrying
    /// the result gathered so far.
    /// </summary>
    private FtpResult ProcessFtpRequest(Uri url, IPAddress address, FtpMonitorTestSessionPolicy sessionPolicy, IFtpProxyProvider proxyProvider, CancellationToken cancellationToken)
    {
        var ftpResult = FtpResult.Create();

        IFtpClientType ftpClientType = null;

        try
        {
            // check if its crossed the limit
            cancellationToken.ThrowIfCancellationRequested();

            // The using block disposes the client on every exit path, including the early returns
            // after a stage error.
            using (ftpClientType = _ftpClientFactory.Create(url, address, sessionPolicy, proxyProvider))
            {
                var ftpConnectResult = FtpConnectResult.Create();

                _logger.Debug($"[{sessionPolicy.TestId}] Connecting to {address}");
                ftpClientType.Connect(ftpConnectResult, cancellationToken);
                ftpResult.Accept(ftpConnectResult);

                // Stages report ordinary failures through ErrorCode rather than by throwing.
                // Checking it after each stage keeps later stages, which depend on the earlier
                // ones, from running.
                if (!string.IsNullOrEmpty(ftpConnectResult.ErrorCode))
                {
                    _logger.Debug($"[{sessionPolicy.TestId}] Error connected to {address}");
                    return ftpResult;
                }
                _logger.Debug($"[{sessionPolicy.TestId}] Connected to {address}");
                // Stage order is fixed: upload, then file size, then download, then delete. This
                // order lets a single test upload a file, inspect it, fetch it back and remove it,
                // with each step gated by its own policy flag.
                if (sessionPolicy.IsUpload)
                {
                    var uploadResult = FtpUploadResult.Create();

                    _logger.Debug($"[{sessionPolicy.TestId}] Uploading to {url}");
                    ftpClientType.Upload(sessionPolicy, url.AbsolutePath, uploadResult, cancellationToken);
                    ftpResult.Accept(uploadResult);

                    if (!string.IsNullOrEmpty(uploadResult.ErrorCode))
                    {
                        _logger.Debug($"[{sessionPolicy.TestId}] Error {uploadResult.ErrorCode} uploading to {url}");
                        return ftpResult;
                    }
                    _logger.Debug($"[{sessionPolicy.TestId}] Uploaded {uploadResult.Size} bytes to {url}");
                }

                if (sessionPolicy.IsFileSize)
                {
                    var fileSizeResult = FtpFileSizeResult.Create();

                    _logger.Debug($"[{sessionPolicy.TestId}] Getting File Size from {url}");
                    ftpClientType.GetFileSize(sessionPolicy, url.AbsolutePath, fileSizeResult, cancellationToken);
                    ftpResult.Accept(fileSizeResult);

                    if (!string.IsNullOrEmpty(fileSizeResult.ErrorCode))
                    {
                        _logger.Debug($"[{sessionPolicy.TestId}] Error {fileSizeResult.ErrorCode} getting file size from {url}");
                        return ftpResult;
                    }
                    _logger.Debug($"[{sessionPolicy.TestId}] Got File Size of {fileSizeResult.Size} bytes from {url}");
                }

                if (sessionPolicy.IsDownload)
                {
                    var downloadResult = FtpDownloadResult.Create();

                    _logger.Debug($"[{sessionPolicy.TestId}] Downloading {url}");
                    ftpClientType.Download(sessionPolicy, url.AbsolutePath, downloadResult, cancellationToken);
                    ftpResult.Accept(downloadResult);

                    if (!string.IsNullOrEmpty(downloadResult.ErrorCode))
                    {
                        _logger.Debug($"[{sessionPolicy.TestId}] Error {downloadResult.ErrorCode} downloading {url}");
                        return ftpResult;
                    }
                    _logger.Debug($"[{sessionPolicy.TestId}] Downloaded {downloadResult.Size} bytes from {url}");
                }

                if (sessionPolicy.IsDelete)
                {
                    // Call delete
                    var deleteResult = FtpDeleteResult.Create();

                    _logger.Debug($"[{sessionPolicy.TestId}] Deleting {url}");
                    ftpClientType.Delete(sessionPolicy, url.AbsolutePath, deleteResult, cancellationToken);
                    ftpResult.Accept(deleteResult);

                    if (!string.IsNullOrEmpty(deleteResult.ErrorCode))
                    {
                        _logger.Debug($"[{sessionPolicy.TestId}] Error {deleteResult.ErrorCode} deleting {url}");
                        return ftpResult;
                    }

                    _logger.Debug($"[{sessionPolicy.TestId}] Deleted {url}");
                }
            }
        }
        catch (FtpConnectException e)
        {
            // Each stage catch records which stage failed in _errorType before rethrowing, because
            // Process uses that field to choose the stage-specific code.
            ftpResult.Accept(e.IncrementalResult);
            _errorType = ErrorType.Connect;
            // A stage exception without an inner exception is absorbed here. The method then
            // returns the result with whatever the incremental result set, instead of rethrowing.
            if (e.InnerException != null)
            {
                throw new FtpException(e.InnerException, ftpResult);
            }
        }
        catch (FtpDeleteException e)
        {
            ftpResult.Accept(e.IncrementalResult);
            _errorType = ErrorType.Delete;
            if (e.InnerException != null)
            {
                throw new FtpException(e.InnerException, ftpResult);
            }
        }
        catch (FtpDownloadException e)
        {
            ftpResult.Accept(e.IncrementalResult);
            _errorType = ErrorType.Download;
            if (e.InnerException != null)
            {
                throw new FtpException(e.InnerException, ftpResult);
            }
        }
        catch (FtpFileSizeException e)
        {
            ftpResult.Accept(e.IncrementalResult);
            _errorType = ErrorType.FileSize;
            if (e.InnerException != null)
            {
                throw new FtpException(e.InnerException, ftpResult);
            }
        }
        catch (FtpUploadException e)
        {
            ftpResult.Accept(e.IncrementalResult);
            _errorType = ErrorType.Upload;
            if (e.InnerException != null)
            {
                throw new FtpException(e.InnerException, ftpResult);
            }
        }
        catch (Exception e)
        {
            throw new FtpException(e, ftpResult);
        }
        finally
        {
            // The server transcript is logged whether the method returns, returns early or throws,
            // so failed runs still leave a trace.
            if (ftpResult.FtpLogData?.Length > 0)
            {
                // Caps the dump at MaxLogDumpLength characters. For example, a 5000-character
                // transcript with a limit of 2000 logs only the first 2000, and a 300-character
                // one is logged whole.
                var rawData = ftpResult.FtpLogData.ToString().Substring(0, Math.Min(sessionPolicy.MaxLogDumpLength, ftpResult.FtpLogData.Length));
                // The transcript is passed through the secrets scrubber with the policy's secrets
                // list before it reaches the debug log.
                var scrubber = ScrubberFactory.Create(sessionPolicy.RegexTimeout, _ftpMonitorContext.LoggerServices);
                _logger.Debug($"[{sessionPolicy.TestId}] - Entire Transaction with Server ({url}):{Environment.NewLine}{scrubber.ScrubData(rawData, sessionPolicy.SecretsList)}");
            }
        }

        return ftpResult;
    }

    /// <summary>
    /// The six lookup helpers below share one pattern: look up the stage in their table and fall
    /// back to unknown-internal-failure when the stage has no entry.
    /// </summary>
    private string GetGenericError(ErrorType errorType)
    {
        if (GenericErrorTypes.TryGetValue(errorType, out var error))
        {
            return error;
        }

        return "common.results.error.unknown-internal-failure";
    }

    private string GetGenricSshError(ErrorType errorType)
    {
        if (SshExceptionType.TryGetValue(errorType, out var error))
        {
            return error;
        }

        return "common.results.error.unknown-internal-failure";
    }

    private string GetTimeoutError(ErrorType errorType)
    {
        if (TimeoutErrorTypes.TryGetValue(errorType, out var error))
        {
            return error;
        }

        return "common.results.error.unknown-internal-failure";
    }

    private string SshConnectionError(ErrorType errorType)
    {
        if (SshConnectionExceptionType.TryGetValue(errorType, out var error))
        {
            return error;
        }

        return "common.results.error.unknown-internal-failure";
    }

    private string SftpPathNotFoundError(ErrorType errorType)
    {
        if (SftpPathNotFoundExceptionType.TryGetValue(errorType, out var error))
        {
            return error;
        }

        return "common.results.error.unknown-internal-failure";
    }

    private string SftpPermissionDeniedError(ErrorType errorType)
    {
        if (SftpPermissionDeniedExceptionType.TryGetValue(errorType, out var error))
        {
            return error;
        }

        return "common.results.error.unknown-internal-failure";
    }

    /// <summary>
    /// Looks up the FTP reply code first, then refines the generic 550 key by stage. A 550 during
    /// FileSize becomes file-size-file-unavailable, and during Upload becomes
    /// upload-access-denied-or-file-unavailable. A code absent from the table, such as 421 during
    /// Download, becomes download-failure through GetGenericError.
    /// </summary>
    private string GetExactFtpCommandException(FtpCommandException exception, FtpMonitorTestSessionPolicy sessionPolicy)
    {
        _logger.Info($"[{sessionPolicy.TestId}] {nameof(GetExactFtpCommandException)} - Exception message from ftp: {Environment.NewLine}{exception.Message}");

        if (FtpCommandExceptionType.TryGetValue(exception.CompletionCode, out var error))
        {
            // The refinement of code 550 follows the stage that failed.
            if (error.Equals("cp-ftp.results.error.access-denied-or-file-unavailable") && _errorType == ErrorType.FileSize) return "cp-ftp.results.error.file-size-file-unavailable";
            if (error.Equals("cp-ftp.results.error.access-denied-or-file-unavailable") && _errorType == ErrorType.Upload) return "cp-ftp.results.error.upload-access-denied-or-file-unavailable";
            return error;
        }

        return GetGenericError(_errorType);
    }

    private string GetExactFtpSecurityNotAvailableException(FtpSecurityNotAvailableException exception, FtpMonitorTestSessionPolicy sessionPolicy)
    {
        _logger.Info($"[{sessionPolicy.TestId}] {nameof(GetExactFtpSecurityNotAvailableException)} - Exception message from ftp: {Environment.NewLine}{exception.Message}");

        // Matches on the full message string, so only an exact "AUTH TLS command failed." yields
        // the TLS-specific key.
        if (FtpSecurityNotAvailableExceptionType.TryGetValue(exception.Message, out var error))
        {
            return error;
        }

        return GetGenericError(_errorType);
    }

    /// <summary>
    /// Resolves the URL's host into the metrics and records DNS timing. Expected failures are
    /// reported through ErrorCode instead of an exception, and Process checks ErrorCode right after
    /// this call.
    /// </summary>
    private void SafeTimedResolveHost(Uri url, FtpMetrics currentMetric, FtpMonitorTestSessionPolicy policy)
    {
        IPAddress ipAddress = null;
        string hostName = url.DnsSafeHost;

        // Stays Invalid when the host is already a literal IP. In that case the recorded DNS time
        // frame starts at Invalid because no lookup was timed.
        var startTime = Timestamp.Invalid;
        try
        {
            currentMetric.HostName = hostName;
            currentMetric.Url = url;

            // A host that parses as an IPv4 or IPv6 literal needs no lookup and returns at once.
            // The finally block still records the time frame.
            if (IPAddress.TryParse(hostName, out ipAddress))
            {
                // name is already an IP address, no DNS resolution needed
                currentMetric.Address = ipAddress;

                return;
            }

            startTime = _timingProvider.GetTimestamp();

            // TimedResolveHost returns a tuple whose second item is the chosen address. The
            // policy's selection strategy decides which address is picked when the name resolves
            // to several.
            ipAddress = _ftpMonitorContext.DnsResolverProvider
                .TimedResolveHost(hostName, policy.DnsAddressSelectionStrategy).Item2;

            currentMetric.Address = ipAddress;
        }
        catch (ArgumentNullException ex)
        {
            currentMetric.ErrorCode = "common.results.error.missing-host-name-or-address";
            _logger.Info($"[{policy.TestId}] {nameof(FtpUrlProcessor)}.{nameof(SafeTimedResolveHost)}", ex);
        }
        catch (ArgumentOutOfRangeException ex)
        {
            currentMetric.ErrorCode = "common.results.error.host-name-too-long";
            _logger.Info($"[{policy.TestId}] {nameof(FtpUrlProcessor)}.{nameof(SafeTimedResolveHost)}", ex);
        }
        catch (ArgumentException ex)
        {
            currentMetric.ErrorCode = "common.results.error.invalid-host-name";
            _logger.Info($"[{policy.TestId}] {nameof(FtpUrlProcessor)}.{nameof(SafeTimedResolveHost)}", ex);
        }
        catch (SocketException ex)
        {
            currentMetric.ErrorCode = "common.results.error.dns-resolution-failure";
            _logger.Info($"[{policy.TestId}] {nameof(FtpUrlProcessor)}.{nameof(SafeTimedResolveHost)}", ex);
        }
        finally
        {
            // Runs on every exit path, so DnsTiming is always set, even when resolution failed or
            // was skipped.
            currentMetric.DnsTiming = new TimeFrame(startTime, _timingProvider.GetTimestamp());
        }
    }
}
