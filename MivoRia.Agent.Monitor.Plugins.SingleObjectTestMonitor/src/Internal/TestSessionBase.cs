/*
 * Base for single-object test sessions. It owns the results tree, the policy and the per-step
 * cancellation source. The constructor creates the results with one monitor result and an open
 * first step, and Initialize builds the policy that most other members read. Derived sessions
 * close and open steps through EndPreviousStepAndAddNewStepIfNotFirstStep. EndSession closes the
 * last step and takes the certificate expiry and issuer from the first step's first metric. It
 * then clears the transaction data, releases the token source and cookie file, and hands over the
 * results. The header and option setters log scrubbed values and swallow their failures.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Interfaces;
using MivoRia.Agent.Foundation.String;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;

internal abstract class TestSessionBase : WebDriverSessionBase
{
    private const string ClassName = nameof(TestSessionBase);

    /// <summary>
    /// Null until Initialize runs, so Policy-based members need Initialize first.
    /// </summary>
    private ISnoMonitorTestSessionPolicy _policy;
    /// <summary>
    /// Set in the constructor and nulled by EndSession, so the result accessors below work only in
    /// between.
    /// </summary>
    private TestResults _results;

    private readonly IScrubber _scrubber;
    /// <summary>
    /// A per-session file under DataDirectory/TempCookies named by the session's opaque id, given
    /// to the policy and deleted at EndSession.
    /// </summary>
    private readonly string _cookieFilePath;
    /// <summary>
    /// Unlike the cookie path this directory carries no session id.
    /// </summary>
    private readonly string _kerberosTempDir;
    private readonly SnoMonitorContext _context;
    private readonly ISnoProcessor _urlProcessor;
    private readonly CancellationToken _cancellationToken;
    private readonly ISslHandshakeDataUtility _sslHandshakeDataUtility;
    private readonly ICertificateConverter _certificateConverter;

    protected CancellationToken CancellationToken => _cancellationToken;
    protected SnoMonitorContext Context => _context;
    /// <summary>
    /// Walks results, then monitor result, then current step, then current metric, casting at each
    /// level to the SNO-specific types.
    /// </summary>
    protected WaterfallMetricItem CurrentMetric => (WaterfallMetricItem)CurrentStep.CurrentMetric;
    protected StepResults CurrentStep => (StepResults)CurrentMonitorResult.CurrentStep;
    protected MonitorTestResults CurrentMonitorResult => (MonitorTestResults)_results.CurrentMonitorResult;
    protected Uri CurrUrl { get; set; }
    protected ISnoMonitorTestSessionPolicy Policy => _policy;
    /// <summary>
    /// Replaced at each non-child step and released through DisposeStepCancellationTokenSource.
    /// </summary>
    protected CancellationTokenSource StepCancellationTokenSource { get; set; }
    protected ISnoProcessor UrlProcessor => _urlProcessor;

    public virtual void BeginSession() { }

    public override ITestResults EndSession()
    {
        // One timestamp closes the last step and ends the results, so both end at the same
        // instant.
        Timestamp endTime = _context.CurrentTimestamp;
		CurrentStep.StepTiming = new TimeFrame(CurrentStep.StepTiming.Begin, endTime);
        _results.SetEndTime(endTime);

        // Certificate data is read while the policy still holds its transaction data, since a
        // conversion failure builds its exception from Policy.TestId.
        AssignMonitorTestResult();
        Policy.ClearTransactionLevelData();
        DisposeStepCancellationTokenSource();
        SafeDeleteCookieFile();

        TestResults localResults = _results;
        // The field is cleared so the session no longer holds the handed-over results.
        _results = null;
        return localResults;
    }

    public override Uri CurrentUrl => CurrUrl;

    public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
    {
        if (desiredCapabilities == null)
            throw new ArgumentNullException(nameof(desiredCapabilities));
        // The cookie path and Kerberos directory are fixed at construction and passed in here.
        _policy = SnoMonitorTestSessionPolicy.Create(desiredCapabilities, Context, _cookieFilePath, _kerberosTempDir, SessionId);
    }

    public override void SetHeader(string headerName, string overrideValue, Regex childRegex = null)
    {
        try
        {
            LogInfo(nameof(SetHeader), headerName, overrideValue, childRegex);
            Policy.SetHeader(headerName, overrideValue, childRegex);
        }
        catch (Exception ex)
        {
            // Only the scrubbed name is logged and the exception is not rethrown, so one bad
            // header does not stop the session.
            Log.Info($"[{Policy.UniqueId}]{ClassName}.{nameof(SetHeader)}: " +
                     $"Error - Setting '{GetScrubbedData(headerName)}' failed." +
                     $"{Environment.NewLine}{ex}.");
        }
    }

    public override void SetHeaderAll(string headerName, string overrideValue, Regex childRegex = null)
    {
        try
        {
            LogInfo(nameof(SetHeaderAll), headerName, overrideValue, childRegex);
            Policy.SetHeaderAll(headerName, overrideValue, childRegex);
        }
        catch (Exception ex)
        {
            // Same handling as SetHeader; only the policy call differs.
            Log.Info($"[{Policy.UniqueId}]{ClassName}.{nameof(SetHeaderAll)}: " +
                     $"Error - Setting '{GetScrubbedData(headerName)}' failed." +
                     $"{Environment.NewLine}{ex}.");
        }
    }

    public override void SetOption(string optionName, string optionValue, Regex childRegex = null)
    {
        try
        {
            LogInfo(nameof(SetOption), optionName, optionValue, childRegex);
            Policy.SetOption(optionName, optionValue, childRegex);
        }
        catch (Exception ex)
        {
            // Option failures are logged with the scrubbed option name and swallowed like header
            // failures.
            Log.Info($"[{Policy.UniqueId}]{ClassName}.{nameof(SetOption)}: " +
                     $"Error - Setting '{GetScrubbedData(optionName)}' failed." +
                     $"{Environment.NewLine}{ex}.");
        }
    }

    public override void SetOptionAll(string optionName, string optionValue, Regex childRegex = null)
    {
        try
        {
            LogInfo(nameof(SetOptionAll), optionName, optionValue, childRegex);
            Policy.SetOptionAll(optionName, optionValue, childRegex);
        }
        catch (Exception ex)
        {
            Log.Info($"[{Policy.UniqueId}]{ClassName}.{nameof(SetOptionAll)}: " +
                     $"Error - Setting '{GetScrubbedData(optionName)}' failed." +
                     $"{Environment.NewLine}{ex}.");
        }
    }

    protected void AddNewStep(Timestamp beginTimestamp)
    {
        // The step takes the pending NextStepName; its end stays Timestamp.Invalid until the step
        // is closed.
        AddStep(NextStepName, false);
        CurrentStep.StepTiming = new TimeFrame(beginTimestamp, Timestamp.Invalid);
    }

    /// <summary>
    /// Sets the certificate expire date extracted from the certificate or, if not available, tries to extract it from the SSL handshake data.
    /// </summary>
    /// <param name="certificate">Certificate retrieved from the root URL, might be null.</param>
    protected void AssignMonitorResultCertificateExpireDate(X509Certificate2 certificate)
    {
        DateTime expireDate;
        if (certificate != null)
        {
            expireDate = certificate.NotAfter;
            // A NotAfter of DateTime.MinValue counts as missing and falls through to the handshake
            // data.
            if (expireDate != DateTime.MinValue)
            {
                CurrentMonitorResult.CertificateExpireDate = expireDate;
                return;
            }
        }

        // AssignMonitorTestResult has already checked that this first metric exists.
        WaterfallMetricItem waterfallMetricItem = GetFirstStepFirstMetric();

        if (TryParseCertificateExpireDateFromSslHandshakeData(waterfallMetricItem.SslHandshakeData, out expireDate) &&
            expireDate != DateTime.MinValue)
        {
            CurrentMonitorResult.CertificateExpireDate = expireDate;
        }
    }

    /// <summary>
    /// Sets the certificate issuer name corresponding to the retrieved certificate.
    /// </summary>
    /// <param name="certificate">Certificate retrieved from the root URL, might be null.</param>
    protected void AssignMonitorResultCertificateIssuer(X509Certificate2 certificate)
    {
        if (certificate == null)
        {
            return;
        }

        // The true argument asks for the issuer's simple name rather than the subject's.
        string issuer = certificate.GetNameInfo(X509NameType.SimpleName, true);
        if (!string.IsNullOrWhiteSpace(issuer))
        {
            CurrentMonitorResult.CertificateIssuer = issuer;
        }
    }

    protected void AssignMonitorTestResult()
    {
        IStepResults firstStep = CurrentMonitorResult.StepResults.FirstOrDefault();
        // With no first step or no metric there is nothing to inspect, and this guard makes the
        // First() calls further down find an element.
        if (firstStep == null || !firstStep.Metrics.Any())
        {
            return;
        }

        // One certificate lookup serves both the expiry and the issuer.
        X509Certificate2 retrievedCertificate = GetSslServerCertificate();
        AssignMonitorResultCertificateExpireDate(retrievedCertificate);
        AssignMonitorResultCertificateIssuer(retrievedCertificate);
    }

    protected void DisposeStepCancellationTokenSource()
    {
        StepCancellationTokenSource?.Dispose();
        // Nulling makes repeated calls no-ops and lets DeleteSession skip a released source.
        StepCancellationTokenSource = null;
    }

    protected void EndPreviousStepAndAddNewStepIfNotFirstStep()
    {
        Timestamp endTime = _context.CurrentTimestamp;
        // A step with metrics is closed at now and the next one opens at the same timestamp, so
        // steps are contiguous. An empty step is reused and only renamed when a name is pending.
        if (CurrentStep.Metrics.Count > 0)
        {
            CurrentStep.StepTiming = new TimeFrame(CurrentStep.StepTiming.Begin, endTime);

            AddNewStep(endTime);
        }
        else if (!string.IsNullOrWhiteSpace(NextStepName))
        {
            CurrentStep.StepName = NextStepName;
            // The pending name is consumed so it does not carry over to a later step.
            NextStepName = null;
        }
    }

    private WaterfallMetricItem GetFirstStepFirstMetric()
        => (WaterfallMetricItem)CurrentMonitorResult.StepResults.First().Metrics.First();

    protected string GetScrubbedData(string plainData) => _scrubber.ScrubData(plainData, Policy.SecretsList);

    protected X509Certificate2 GetSslServerCertificate()
    {
        // Only the first PEM entry of the first metric's certificate chain is used; a missing
        // chain or a blank entry yields null.
        string certificateText = GetFirstStepFirstMetric().SslCertificateChain?.FirstOrDefault();
        X509Certificate2 certificate = null;
        if (!string.IsNullOrWhiteSpace(certificateText))
        {
            try
            {
                certificate = _certificateConverter.ConvertPemToPfx(certificateText);
            }
            catch (CertificateException cex)
            {
                // A certificate that cannot be converted turns into a fatal plugin exception
                // instead of a null result.
                ThrowFatalPluginMonitorException("Error in SSL certificate conversion", cex);
            }
        }

        return certificate;
    }

    protected void LogInfo(string method, string name, string value, Regex regex = null)
    {
        // The value is scrubbed before truncation so that a secret cut by the ellipsis is still
        // masked.
        string scrubbedValue = StringUtility.TruncateAndEllipsize(GetScrubbedData(value), Policy.MaxLogLength);
        Log.Debug($"[{Policy.UniqueId}]{ClassName}.{method} called with " +
                  $"[name={GetScrubbedData(name)}, value={scrubbedValue}, regex={regex}]");
    }

    protected void SafeDeleteCookieFile()
    {
        try
        {
            // File.Delete does not throw for a missing file, and any other failure is only logged
            // as a warning.
            File.Delete(_cookieFilePath);
        }
        catch (Exception ex)
        {
            Log.Warn($"[{Policy.UniqueId}]{ClassName}.{nameof(SafeDeleteCookieFile)}: Could not delete the cookie file : {ex}");
        }
    }

    protected void ThrowFatalPluginMonitorException(string message, Exception innerException)
        => throw new FatalPluginMonitorException("Mivoria Single Object (SNO) Test Monitor",
                                                    Policy.TestId,
                                                    message,
                                                    innerException);

    protected bool TryParseCertificateExpireDateFromSslHandshakeData(string sslHandshakeData, out DateTime expireDate)
    {
        // expireDate stays DateTime.MinValue unless extraction succeeds, and blank data never
        // reaches the utility.
        expireDate = DateTime.MinValue;
        if (!string.IsNullOrWhiteSpace(sslHandshakeData) &&
            _sslHandshakeDataUtility.TryExtractExpireDate(sslHandshakeData, out expireDate))
        {
            return true;
        }
        return false;
    }

    protected TestSessionBase(SnoMonitorContext context,
                                ISnoProcessor urlProcessor,
                                ISslHandshakeDataUtility sslHandshakeDataUtility,
                                ICertificateConverter certificateConverter,
                                IScrubber scrubber,
                                CancellationToken cancellationToken)
                                        : base("Mivoria Single Object (SNO) Test Monitor", context.LoggerServices, ResourceManagementStrategy.LimitConcurrency, Sdk.Entities.TestResults.Create(context.CurrentTimestamp))
    {
        _context = context;
        _urlProcessor = urlProcessor;
        _sslHandshakeDataUtility = sslHandshakeDataUtility;
        _certificateConverter = certificateConverter;
        // Only the scrubber is checked for null here; the other dependencies are stored as given.
        _scrubber = scrubber ?? throw new ArgumentNullException(nameof(scrubber));
        _cancellationToken = cancellationToken;
        // Uses SessionId, which the base constructor has already set up.
        _cookieFilePath = Path.Combine(context.HostContext.Configuration.DataDirectory, "TempCookies", SessionId.OpaqueId);
        _kerberosTempDir = Path.Combine(context.HostContext.Configuration.DataDirectory, "TempKrb");
        _results = (TestResults)TestResults;

        // One monitor result and an open first step exist before any Get, so CurrentStep works
        // right after construction.
        _results.AppendMonitorResult(new MonitorTestResults());
        AddNewStep(Context.CurrentTimestamp);
    }
}
