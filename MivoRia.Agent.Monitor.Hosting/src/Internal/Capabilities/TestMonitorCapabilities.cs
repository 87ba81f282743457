/*
 * Builds a flat, string-keyed capability dictionary from a test definition, the node policy,
 * node-level proxy settings and the host's IPv6 state. When the constructor receives a test, it
 * runs PopulateCapabilities once. That method writes the common settings, then the proxy settings,
 * then calls each protocol method with the test cast to that protocol's interface; each method
 * returns early when the cast gives null. All methods write into the one shared Caps dictionary by
 * indexer, so a method that runs later replaces a key an earlier one set. Bit flags are read
 * through HasTestFlag as 1-based bit positions, not as masks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Internal.Capabilities;

/// <summary>
///   A flags and capabilities object that is initialized by the node web service.
///   Unlike the old design, these values should not be changed once populated in the context.
///   Instead, copy these caps, mutate them, and pass them in to the next object.
/// </summary>
public class TestMonitorCapabilities : ITestMonitorCapabilities
{
    /// <summary>
    /// Browser and script-engine names that TemporaryPopulatePlaywrightTestSetting stores under the
    /// scripted-web-browser keys.
    /// </summary>
    private const string BrowserChrome = "chrome";
    private const string BrowserMsEdge = "msedge";
    private const string ScriptEnginePlaywright = "playwright";
    private const string ScriptEnginePuppeteer = "puppeteer";

    /// <summary>
    /// The single store every populate method writes to. Keys mix the prefixes "common.test",
    /// "test.common" and "cp-...", and value types differ per key, so a reader must use the exact
    /// key and cast to the type stored there. Assigning by indexer means a key written twice keeps
    /// the last value.
    /// </summary>
    protected Dictionary<string, object> Caps { get; } = [];

    /// <summary>
    ///   Test capabilities for the "Test" as serialized by the CLIENT-NODE-SERVICE.
    /// </summary>
    /// <param name="test"> The test to be executed. When null, no capabilities are populated. </param>
    /// <param name="proxySettings"> Proxy settings for this object. </param>
    /// <param name="nodePolicy"> The node policy associated with this </param>
    /// <param name="networkUtility"> will be used to populate some flag </param>
    public TestMonitorCapabilities(IBaseTest test, IProxySettings proxySettings, INodePolicy nodePolicy,
        INetworkUtility networkUtility)
    {
        // With a null test the dictionary stays empty. Otherwise networkUtility is called without
        // a null check, while a null nodePolicy or proxySettings is handled where each is read.
        if (null != test) PopulateCapabilities(test, proxySettings, nodePolicy, networkUtility);
    }

    #region ITestContextCaps Members

    /// <summary>
    /// Returns Caps itself typed as a read-only dictionary, so entries a subclass adds through the
    /// protected Caps also show up here.
    /// </summary>
    public IReadOnlyDictionary<string, object> Capabilities => Caps;

    /// <summary>
    /// Treats targetFlag's numeric value as a 1-based bit index into testFlags, not as a mask.
    /// Example: target 3 checks mask 1 &lt;&lt; 2 = 4, so testFlags 6 (binary 110) gives 6 &amp; 4
    /// = 4 and returns true. A target of 0 always returns false.
    /// </summary>
    public bool HasTestFlag(AvailableTestFlag testFlags, AvailableTestFlag targetFlag)
    {
        // Widened to long so the shift below can reach bit positions past 31.
        long test = (long)testFlags;
        var target = (byte)targetFlag;
        // The 0 < target guard keeps target - 1 from going negative. Target 1 checks mask 1, the
        // lowest bit.
        return 0 < target && 0 < (test & (1L << (target - 1)));
    }

    #endregion

    /// <summary>
    ///   Populates the capabilities of the test.
    /// </summary>
    /// <param name="test"> The test. </param>
    /// <param name="proxySettings"> The proxy settings. </param>
    /// <param name="nodePolicy"> The node policy. </param>
    /// <param name="networkUtility"> The network utility. </param>
    protected void PopulateCapabilities(IBaseTest test, IProxySettings proxySettings, INodePolicy nodePolicy,
        INetworkUtility networkUtility)
    {
        // TemporaryPopulate the common settings (not related to protocol or monitor type)
        TemporaryPopulateCommonSettings(test, nodePolicy, networkUtility);

        // TemporaryPopulate the proxy settings
        TemporaryPopulateProxySettings(test, proxySettings);

        //**************************************************************************
        // Protocol Specific TemporaryPopulates
        TemporaryPopulateDnsSettings(test as IDnsTest);
        // FTP runs after the common settings, so an FTP upload size replaces the byte array under
        // "common.test.send-data-bytes" with a Bytes value.
        TemporaryPopulateFtpSettings(test as IFtpTest);
        TemporaryPopulateImapSettings(test as IImapTest);
        TemporaryPopulateMqttSettings(test as IMqttTestMutable);
        TemporaryPopulateNtpSettings(test as INtpTest);
        TemporaryPopulatePingSettings(test as IPingTest);
        TemporaryPopulatePortSettings(test as IPortTest);
        TemporaryPopulateSmtpSettings(test as ISmtpTest);
        TemporaryPopulateSshSettings(test as ISshTest);
        TemporaryPopulateSslSettings(test as ISslTest);
        TemporaryPopulateTraceRouteSettings(test as ITraceRouteTest);
        // Web-browser settings run before web settings. A test that is both gets
        // "test.common.authentication-method" from the IWebTest pass, the last writer.
        TemporaryPopulateWebBrowserSettings(test as IWebBrowserTest, nodePolicy);
        TemporaryPopulateWebSettings(test as IWebTest);
    }

    #region TemporaryPopulate methods

    /// <summary>
    /// Reads test.Test and test.TestManagement without null checks, so both must be set for any
    /// non-null test. It writes limits, identity, credentials, IPv6 state, runtime and the general
    /// flags.
    /// </summary>
    protected void TemporaryPopulateCommonSettings(IBaseTest test, INodePolicy nodePolicy,
        INetworkUtility networkUtility)
    {
        ITestSettings testSettings = test.Test;
        ITestManagement testMgmt = test.TestManagement;

        // A null node policy counts as not ignoring data size limits.
        var testIgnoreDataSizeLimits = null != nodePolicy && nodePolicy.IgnoreTestDataSizeLimits;

        //Honor Max Download limits except for when explicitly ignored.
        Caps["common.test.max-downloads-bytes"] =
            testIgnoreDataSizeLimits ? Bytes.Invalid : testSettings.MaxDownloadBytes;

        // The step time is written only when the runtime's value differs from Seconds.Invalid. A
        // continuous single-object or emulated test later replaces this key with its own
        // frequency.
        if (testSettings.MaxStepRuntime.GetValueOrDefault() != Seconds.Invalid)
            Caps["common.test.max-step-time"] = testSettings.MaxStepRuntime.Value;
        // Stores an array built from the send data rather than the collection itself.
        if (testSettings.RequestSendData != null)
            Caps["common.test.send-data-bytes"] = testSettings.RequestSendData.ToArray();
        if (testSettings.TestId != TestId.Invalid)
            Caps["common.test.test-id"] = testSettings.TestId;
        // Username and password are wrapped in their value types. A null on either side leaves
        // that key out.
        if (null != testSettings.AuthenticationUserName)
            Caps["common.test.auth-username"] = new TestUserName(testSettings.AuthenticationUserName);
        if (null != testSettings.AuthenticationPassword)
            Caps["common.test.auth-password"] = new TestPassword(testSettings.AuthenticationPassword);

        // These keys use the "test.common" prefix while the ones above use "common.test". Each
        // reader must use the exact spelling.
        if (null != testSettings.AuthenticationCredentials)
            Caps["test.common.auth-credentials"] = testSettings.AuthenticationCredentials;

        if (null != testSettings.AuthenticationTokens)
            Caps["test.common.auth-tokens"] = testSettings.AuthenticationTokens;

        // Queried once, here, so the entry reflects the host's IPv6 state when the capabilities
        // were built.
        Caps["test.common.use-ipv6"] = networkUtility.IsIPv6Enabled();
        Caps["test.common.actual-runtime"] = testMgmt.ActualRuntime;

        // Only the first multi-test entry is checked, and only a valid node id is stored.
        // MultiTestInfo itself must be non-null.
        if (testMgmt.MultiTestInfo.Count > 0 && testMgmt.MultiTestInfo[0].NodeId != NodeId.Invalid)
            Caps["test.common.multi-test-node-id"] = testMgmt.MultiTestInfo[0].NodeId;

        AvailableTestFlag flags = test.Test.TestBitFlags;
        // This flag comes from the node policy, not from the test's own bit flags.
        if (testIgnoreDataSizeLimits)
            Caps["common.test.flag.ignore-file-size-limits"] = true;
        if (HasTestFlag(flags, AvailableTestFlag.IgnoreSslErrors))
            Caps["common.test.flag.ignore-ssl-errors"] = true;
        if (HasTestFlag(flags, AvailableTestFlag.DebugOnError))
            Caps["test.common.flag.debug-on-error"] = true;
        // A script or state that is empty or only whitespace counts as absent.
        if (!string.IsNullOrWhiteSpace(testSettings.TransactionScript))
            Caps["test.common.transaction-script"] = testSettings.TransactionScript;
        if (!string.IsNullOrWhiteSpace(testSettings.MonitorState))
            Caps["test.common.monitor.state"] = testSettings.MonitorState;
    }

    /// <summary>
    /// Picks one proxy source: the test's own first proxy config, or the node-level proxySettings
    /// when the test has no usable config.
    /// </summary>
    protected void TemporaryPopulateProxySettings(IBaseTest test, IProxySettings proxySettings)
    {
        IProxyConfig nodeServiceProxySetting = null;
        // Only the first entry of ProxyConfigs is used. Any later configs are ignored.
        if (null != test.Test.ProxyConfigs && test.Test.ProxyConfigs.Count > 0)
            nodeServiceProxySetting = test.Test.ProxyConfigs[0];

        // A missing test config, or one of type EnterpriseAgentProxy, sends control to the
        // node-level branch below. That branch is itself skipped when proxySettings is null.
        if (null != nodeServiceProxySetting &&
            nodeServiceProxySetting.ProxyConfigType != AvailableProxyConfigType.EnterpriseAgentProxy)
        {
            switch (nodeServiceProxySetting.ProxyConfigType)
            {
                // Direct returns at once. No proxy URL, bypass list or credentials are written,
                // and the node-level settings are not consulted.
                case AvailableProxyConfigType.Direct:
                    return;
                case AvailableProxyConfigType.Static:
                    // A static proxy applies one URL to the HTTP, HTTPS and FTP keys alike.
                    if (nodeServiceProxySetting.ProxyUrl != null)
                    {
                        Caps["test.proxy.http"] = nodeServiceProxySetting.ProxyUrl;
                        Caps["test.proxy.https"] = nodeServiceProxySetting.ProxyUrl;
                        Caps["test.proxy.ftp"] = nodeServiceProxySetting.ProxyUrl;
                    }

                    break;
                // Config types not listed here set no proxy URL but still fall through to the
                // bypass list and credentials below.
                case AvailableProxyConfigType.ProxyAutoConfig:
                    if (nodeServiceProxySetting.ProxyUrl != null)
                        Caps["test.proxy.pacfile-url"] = nodeServiceProxySetting.ProxyUrl;
                    break;
            }

            // An empty bypass list is treated like a missing one.
            if (nodeServiceProxySetting.BypassList != null && nodeServiceProxySetting.BypassList.Count > 0)
                Caps["test.proxy.bypass-list"] = nodeServiceProxySetting.BypassList;

            // Only the first credential pair is read. An Invalid username or password is each
            // skipped on its own, so one can be written without the other.
            if (null != nodeServiceProxySetting.AuthenticationCredentials &&
                nodeServiceProxySetting.AuthenticationCredentials.Count > 0)
            {
                (TestUserName userName, TestPassword password) = nodeServiceProxySetting.AuthenticationCredentials[0];
                if (TestUserName.Invalid != userName)
                    Caps["test.proxy.username"] = userName;
                if (TestPassword.Invalid != password)
                    Caps["test.proxy.password"] = password;
            }
        }
        else if (null != proxySettings)
        {
            // Each node-level value is copied independently. The domain key is only ever set from
            // this branch.
            if (null != proxySettings.BypassList && proxySettings.BypassList.Count > 0)
                Caps["test.proxy.bypass-list"] = proxySettings.BypassList;
            if (null != proxySettings.FixedProxyHttp)
                Caps["test.proxy.http"] = proxySettings.FixedProxyHttp;
            if (null != proxySettings.FixedProxyHttps)
                Caps["test.proxy.https"] = proxySettings.FixedProxyHttps;
            if (null != proxySettings.FixedProxyFtp)
                Caps["test.proxy.ftp"] = proxySettings.FixedProxyFtp;
            if (null != proxySettings.PacUrl)
                Caps["test.proxy.pacfile-url"] = proxySettings.PacUrl;
            if (!string.IsNullOrEmpty(proxySettings.Domain))
                Caps["test.proxy.domain"] = proxySettings.Domain;
            if (TestUserName.Invalid != proxySettings.Username)
                Caps["test.proxy.username"] = proxySettings.Username;
            if (TestPassword.Invalid != proxySettings.Password)
                Caps["test.proxy.password"] = proxySettings.Password;
        }
    }

    /// <summary>
    /// Runs only for web tests. It writes certificate data, the authentication method, capture and
    /// redirect flags and the HTTP version, then applies the single-object and emulated settings.
    /// </summary>
    protected void TemporaryPopulateWebSettings(IWebTest webTest)
    {
        if (null == webTest) return;

        if (null != webTest.CertificateData)
            Caps["common.test.auth-certificates"] = webTest.CertificateData;
        if (TestPassword.Invalid != webTest.CertificatePassphrase)
            Caps["test.common.certificate-pass-phrase"] = webTest.CertificatePassphrase;

        // Written even when the method is None. SMTP, by contrast, skips None.
        Caps["test.common.authentication-method"] = webTest.AuthenticationMethodTypeId;

        AvailableTestFlag flags = webTest.Test.TestBitFlags;
        if (HasTestFlag(flags, AvailableTestFlag.IgnoreRedirections))
            Caps["test.web.flags.ignore-redirections"] = true;
        if (HasTestFlag(flags, AvailableTestFlag.IgnoreResponseCodeFailures))
            Caps["test.web.flags.ignore-response-code-failures"] = true;
        // Any of the three header-capture flags sets the one boolean. The same pattern applies to
        // response content below.
        if (HasTestFlag(flags, AvailableTestFlag.CaptureHeaders) ||
            HasTestFlag(flags, AvailableTestFlag.CaptureHeadersOnError) ||
            HasTestFlag(flags, AvailableTestFlag.CaptureHeadersOnErrorPage))
            Caps["test.web.flags.capture-headers"] = true;
        if (HasTestFlag(flags, AvailableTestFlag.CaptureResponseContent) ||
            HasTestFlag(flags, AvailableTestFlag.CaptureResponseContentOnError) ||
            HasTestFlag(flags, AvailableTestFlag.CaptureResponseContentOnErrorPage))
            Caps["test.web.flags.capture-response-content"] = true;

        // Explicit settings map to H2, H1.1 or H1.0. None falls back to the useHttp11 flag and
        // otherwise leaves the key absent. Any value not listed gets Auto.
        switch (webTest.HttpTestSettings)
        {
            case AvailableHttpTestSettings.EnableHttp2:
                Caps["test.web.flags.http-protocol-version"] = HttpProtocolVersion.H2;
                break;
            case AvailableHttpTestSettings.EnforceHttp1:
                Caps["test.web.flags.http-protocol-version"] = HttpProtocolVersion.H11;
                break;
            case AvailableHttpTestSettings.http10:
                Caps["test.web.flags.http-protocol-version"] = HttpProtocolVersion.H10;
                break;
            case AvailableHttpTestSettings.None:
            {
                if (HasTestFlag(flags, AvailableTestFlag.useHttp11))
                    Caps["test.web.flags.http-protocol-version"] = HttpProtocolVersion.H11;
            }

                break;
            default:
                Caps["test.web.flags.http-protocol-version"] = HttpProtocolVersion.Auto;
                break;
        }

        // These run after the common settings, so their continuous-frequency step time replaces
        // "common.test.max-step-time".
        TemporaryPopulateSnoSettings(webTest as ISingleObjectTest);
        TemporaryPopulateEmulatedSettings(webTest as IEmulatedTest);
    }

    /// <summary>
    /// Runs only for web-browser tests. It writes version, header, screenshot, viewport, throttling
    /// and stop-condition entries, then the Playwright settings for the scripted browser monitor
    /// types.
    /// </summary>
    protected void TemporaryPopulateWebBrowserSettings(IWebBrowserTest webBrowserTest, INodePolicy nodePolicy)
    {
        if (null == webBrowserTest) return;

        if (!string.IsNullOrEmpty(webBrowserTest.MonitorVersion))
            Caps["test.web-browser.monitor-version"] = webBrowserTest.MonitorVersion;
        if (null != webBrowserTest.MonitorVersionType)
            Caps["test.web-browser.monitor-version-type"] = webBrowserTest.MonitorVersionType;

        // Headers are stored only when at least one exists.
        if (null != webBrowserTest.Test.RequestHeaders && webBrowserTest.Test.RequestHeaders.Any())
            Caps["test.web-browser.request-headers"] = webBrowserTest.Test.RequestHeaders;

        AvailableTestFlag flags = webBrowserTest.Test.TestBitFlags;
        // Any of the three snapshot flags sets the single screenshot boolean.
        if (HasTestFlag(flags, AvailableTestFlag.CaptureSnapshotFilmStrip) ||
            HasTestFlag(flags, AvailableTestFlag.CaptureSnapshotFinal) ||
            HasTestFlag(flags, AvailableTestFlag.CaptureSnapshotFinalOnError))
            Caps["test.web.flags.capture-screenshot"] = true;
        // The filmstrip frequency is stored only when the customFilmstrip flag is set.
        if (HasTestFlag(flags, AvailableTestFlag.customFilmstrip))
            Caps["test.web-browser.filmstrip-capture-frequency"] = webBrowserTest.FilmStripSnapshotCaptureFrequency;
        // An empty viewport writes neither dimension.
        if (!webBrowserTest.ViewportSize.IsEmpty)
        {
            Caps["test.web-browser.viewport-width"] = webBrowserTest.ViewportSize.Width;
            Caps["test.web-browser.viewport-height"] = webBrowserTest.ViewportSize.Height;
        }

        if (null != webBrowserTest.BandwidthThrottleSettings)
            Caps["test.web-browser.bandwidth-throttle-options"] = webBrowserTest.BandwidthThrottleSettings;

        if (HasTestFlag(flags, AvailableTestFlag.StopOnDocumentComplete))
        {
            Caps["test.web-browser.stop-on-document-complete"] = true;
        }

        if (HasTestFlag(flags, AvailableTestFlag.StopOnDomContentLoaded))
        {
            Caps["test.web-browser.stop-on-dom-loaded"] = true;
        }

        if (HasTestFlag(flags, AvailableTestFlag.EnableWebSecurity))
        {
            Caps["test.web-browser.enable-web-security"] = true;
        }

        if (null != webBrowserTest.Test.RequestHeaders && webBrowserTest.Test.RequestHeaders.Any())
        {
            Caps["test.web-browser.request-headers"] = webBrowserTest.Test.RequestHeaders;
        }

        // Written on every web-browser test, whatever the override's value.
        Caps["test.web-browser.wait-for-no-request-time"] = webBrowserTest.WaitForNoRequestOverride;

        AvailableMonitorTypeFlags monitTypeBitFlags = webBrowserTest.TestManagement.MonitorTypeBitFlags;
        // HasFlag is true only when every bit of its argument is set. Any one of these three
        // monitor types triggers the Playwright settings.
        if (monitTypeBitFlags.HasFlag(AvailableMonitorTypeFlags.SyntheticNodeEdge) ||
            monitTypeBitFlags.HasFlag(AvailableMonitorTypeFlags.SyntheticNodeBrowserChrome) ||
            monitTypeBitFlags.HasFlag(AvailableMonitorTypeFlags.scriptedWebBrowserGroup))
        {
            TemporaryPopulatePlaywrightTestSetting(webBrowserTest, nodePolicy);
        }
    }

    /// <summary>
    /// Chooses the browser and script engine from the script type and monitor type, then writes the
    /// authentication method, mobile user agent, file references and geolocation.
    /// </summary>
    protected void TemporaryPopulatePlaywrightTestSetting(IWebBrowserTest webBrowserTest, INodePolicy nodePolicy)
    {
        AvailableMonitorTypeFlags monitorType = webBrowserTest.TestManagement.MonitorTypeBitFlags;
        AvailableApiTransactionScriptType? apiTransactionScriptType =
            webBrowserTest.TestManagement.ApiTransactionScriptType;
        // Puppeteer always means Chrome. Playwright scripts use Edge when the Edge flag is set,
        // else Chrome for the listed group flags. A null or unlisted script type writes no browser
        // or engine keys.
        switch (apiTransactionScriptType)
        {
            case AvailableApiTransactionScriptType.Puppeteer:
                Caps["test.scripted-web-browser.browser-type"] = BrowserChrome;
                Caps["test.scripted-web-browser.script-engine-type"] = ScriptEnginePuppeteer;
                break;
            case AvailableApiTransactionScriptType.Playwright:
            case AvailableApiTransactionScriptType.playwrightravemultistepimport:
                if (monitorType.HasFlag(AvailableMonitorTypeFlags.SyntheticNodeEdge))
                {
                    Caps["test.scripted-web-browser.browser-type"] = BrowserMsEdge;
                    Caps["test.scripted-web-browser.script-engine-type"] = ScriptEnginePlaywright;
                }
                else if (monitorType.HasFlag(AvailableMonitorTypeFlags.SyntheticNodeBrowserChrome) ||
                         monitorType.HasFlag(AvailableMonitorTypeFlags.scriptedWebBrowserGroup) ||
                         monitorType.HasFlag(AvailableMonitorTypeFlags.playwrightLoginFormGroup))
                {
                    Caps["test.scripted-web-browser.browser-type"] = BrowserChrome;
                    Caps["test.scripted-web-browser.script-engine-type"] = ScriptEnginePlaywright;
                }

                break;
        }

        // The same key is overwritten by TemporaryPopulateWebSettings when the test is also a web
        // test.
        Caps["test.common.authentication-method"] = webBrowserTest.AuthenticationMethodTypeId;

        if (null != webBrowserTest.MobileUserAgent)
        {
            string userAgent = webBrowserTest.MobileUserAgent;
            // A leading "User-Agent: " header prefix is stripped and the rest trimmed. For
            // example, "User-Agent: Foo/1.0 " becomes "Foo/1.0". Without the prefix at position 0,
            // the string is stored as is, untrimmed.
            if (userAgent.IndexOf("User-Agent: ") == 0) userAgent = userAgent.Substring("User-Agent: ".Length).Trim();
            Caps["test.scripted-web-browser.mobile-user-agent"] = userAgent;
        }

        // The dictionary's values are copied to a list, and the keys are dropped.
        if (webBrowserTest.Test.FileReferences != null)
        {
            // Calling ToList() as that is the expected implementation on the node side.
            IList<IFileReference> fileReferences = webBrowserTest.Test.FileReferences.Values.ToList();
            Caps["test.scripted-web-browser.file-reference-data"] = fileReferences;
        }

        // GeoLocation X is stored as latitude and Y as longitude. A null policy writes neither.
        if (null != nodePolicy)
        {
            Caps["test.web.flags.latitude"] = nodePolicy.GeoLocation.X;
            Caps["test.web.flags.longitude"] = nodePolicy.GeoLocation.Y;
        }
    }

    /// <summary>
    /// Stores the HTTP verb for single-object tests and, for continuous ones, turns the frequency
    /// into a step time.
    /// </summary>
    protected void TemporaryPopulateSnoSettings(ISingleObjectTest snoTest)
    {
        if (null == snoTest) return;

        Caps["common.test.web.http-request-method"] = snoTest.HttpVerb;

        // The frequency in milliseconds is divided by 1000 to give seconds, so 5000 becomes a
        // 5-second step time. A zero or negative frequency leaves the earlier value in place.
        if (HasTestFlag(snoTest.Test.TestBitFlags,
                AvailableTestFlag.IsContinuous) &&
            snoTest.ContinuousFrequencyMSec > 0)
            Caps["common.test.max-step-time"] = new Seconds(snoTest.ContinuousFrequencyMSec / 1000);
    }

    /// <summary>
    /// Uses the same continuous rule as the single-object method. For a test that is both, this
    /// runs second and its value stays.
    /// </summary>
    protected void TemporaryPopulateEmulatedSettings(IEmulatedTest emulatedTest)
    {
        if (null == emulatedTest) return;

        if (HasTestFlag(emulatedTest.Test.TestBitFlags,
                AvailableTestFlag.IsContinuous) &&
            emulatedTest.ContinuousFrequencyMSec > 0)
            Caps["common.test.max-step-time"] = new Seconds(emulatedTest.ContinuousFrequencyMSec / 1000);
    }

    protected void TemporaryPopulateTraceRouteSettings(ITraceRouteTest traceRouteTest)
    {
        if (null == traceRouteTest) return;

        // Each traceroute flag maps to its own key, and numeric values are only stored when their
        // enabling flag or a positive value allows it.
        AvailableTestFlag flags = traceRouteTest.Test.TestBitFlags;
        if (HasTestFlag(flags, AvailableTestFlag.DisableParisTraceRoute))
            Caps["cp-traceroute.test.disable-paris"] = true;
        if (HasTestFlag(flags, AvailableTestFlag.DiscoverPathMtu))
            Caps["cp-traceroute.test.path-mtu-discovery"] = true;
        // DSCP is stored only when its flag is set and the value is not 255.
        if (HasTestFlag(flags, AvailableTestFlag.EnableDscp) && traceRouteTest.DscpValue != 255)
            Caps["cp-traceroute.test.dscp"] = traceRouteTest.DscpValue;
        if (HasTestFlag(flags, AvailableTestFlag.EnableEcn) && traceRouteTest.EcnValue.HasValue)
            Caps["cp-traceroute.test.ecn"] = traceRouteTest.EcnValue.Value;
        // The accurate-ECN key needs both EnableEcn and IsAccEcn.
        if (HasTestFlag(flags, AvailableTestFlag.EnableEcn) && HasTestFlag(flags, AvailableTestFlag.IsAccEcn))
            Caps["cp-traceroute.test.acc-ecn-flag-enabled"] = true;
        // Zero or negative counts leave these keys absent.
        if (traceRouteTest.MaxContinuousHopFails > 0)
            Caps["cp-traceroute.test.max-hops-failures"] = traceRouteTest.MaxContinuousHopFails;
        if (traceRouteTest.PingsPerHop > 0)
            Caps["cp-traceroute.test.ping-attempts"] = traceRouteTest.PingsPerHop;
        if (traceRouteTest.DoNotRunAdditionalPings)
            Caps["cp-traceroute.test.flag.do-not-run-additional-pings"] = true;
    }

    /// <summary>
    /// Stores the upload size and one boolean key for each FTP operation flag that is set.
    /// </summary>
    protected void TemporaryPopulateFtpSettings(IFtpTest ftpTest)
    {
        if (null == ftpTest) return;

        // Uses the shared send-data key, replacing the common byte array with a Bytes value.
        if (ftpTest.UploadFileSize != Bytes.Invalid)
            Caps["common.test.send-data-bytes"] = ftpTest.UploadFileSize;

        AvailableFtpTestFlag flags = ftpTest.FtpTestBitFlags;
        if (HasTestFlag(flags, AvailableFtpTestFlag.DeleteFile)) Caps["cp-ftp.delete"] = true;
        if (HasTestFlag(flags, AvailableFtpTestFlag.DownloadFile)) Caps["cp-ftp.download"] = true;
        if (HasTestFlag(flags, AvailableFtpTestFlag.GetFileSize)) Caps["cp-ftp.file-size"] = true;
        if (HasTestFlag(flags, AvailableFtpTestFlag.UsePassive)) Caps["cp-ftp.passive"] = true;
        if (HasTestFlag(flags, AvailableFtpTestFlag.UploadFile)) Caps["cp-ftp.upload"] = true;
    }

    /// <summary>
    /// Same 1-based bit rule as the instance overload, but the flag set is cast to byte, so only
    /// its low eight bits are tested.
    /// </summary>
    public static bool HasTestFlag(AvailableFtpTestFlag testBitFlag, AvailableFtpTestFlag flag)
    {
        var test = (byte)testBitFlag;
        var target = (byte)flag;
        return 0 < target && 0 < (test & (1L << (target - 1)));
    }

    /// <summary>
    /// Writes nothing, so NTP tests add no protocol entries.
    /// </summary>
    protected void TemporaryPopulateNtpSettings(INtpTest ntpTest)
    {
    }

    /// <summary>
    /// Writes nothing, so SSH tests add no protocol entries.
    /// </summary>
    private void TemporaryPopulateSshSettings(ISshTest sshTest)
    {
    }

    /// <summary>
    /// Both the SSL test and its Test settings must be non-null. Each thumbprint is stored only
    /// when its pinning flag is set and the thumbprint exists.
    /// </summary>
    private void TemporaryPopulateSslSettings(ISslTest sslTest)
    {
        if (null == sslTest || null == sslTest.Test) return;

        AvailableTestFlag flags = sslTest.Test.TestBitFlags;
        if (HasTestFlag(flags, AvailableTestFlag.EnforceCertificatePinning) && null != sslTest.CertificateThumbprint)
            Caps["cp-ssl.test.certificate-thumbprint"] = sslTest.CertificateThumbprint;
        if (HasTestFlag(flags, AvailableTestFlag.EnforcePublicKeyPinning) && null != sslTest.PublicKeyThumbprint)
            Caps["cp-ssl.test.public-key-thumbprint"] = sslTest.PublicKeyThumbprint;
        if (HasTestFlag(flags, AvailableTestFlag.DisableCertificateRevocationCheck))
            Caps["cp-ssl.test.flags.certificate-revocation.disabled"] = true;
    }

    /// <summary>
    /// Writes the SSL flag, certificate data, client identifier and the request text the MQTT
    /// plug-in reads. It returns early when the test or its settings are null.
    /// </summary>
    protected void TemporaryPopulateMqttSettings(IMqttTestMutable mqttTest)
    {
        if (null == mqttTest || null == mqttTest.Test) return;

        ITestSettings testSettings = mqttTest.Test;
        // Always written, true or false, under the "test.common.flag" spelling. The common
        // settings write "common.test.flag.ignore-ssl-errors" only when true.
        Caps["test.common.flag.ignore-ssl-errors"] =
            HasTestFlag(testSettings.TestBitFlags, AvailableTestFlag.IgnoreSslErrors);

        if (null != mqttTest.CertificateData)
            Caps["common.test.auth-certificates"] = mqttTest.CertificateData;
        if (TestPassword.Invalid != mqttTest.CertificatePassphrase)
            Caps["test.common.certificate-pass-phrase"] = mqttTest.CertificatePassphrase;

        // The additional configuration data is wrapped as the MQTT client identifier.
        if (!string.IsNullOrEmpty(mqttTest.AdditionalConfigurationData))
            Caps["cp-mqtt.client-identifier"] = new Monitor.Domain.DataTypes.ClientIdentifier(mqttTest.AdditionalConfigurationData);

        // The plug-in reads its subscribe and publish requests as text under this name: the test's request
        // data, or else the requests its topics name.
        var requests = testSettings.RequestSendData?.Count > 0
            ? System.Text.Encoding.UTF8.GetString(testSettings.RequestSendData.ToArray())
            : MqttRequests(mqttTest.SubscribeTopic, mqttTest.PublishTopic, mqttTest.PublishMessage);
        // Request data, when present, is decoded as UTF-8. Otherwise subscribe topic a/b plus
        // publish topic c with message hi produces "requesttype: subscribe\ntopic:
        // a/b\nrequesttype: publish\ntopic: c\nmessage: hi\n". With both topics empty the text is
        // empty and no key is written.
        if (requests.Length > 0)
            Caps["common.test.request-post-data"] = new Monitor.Domain.DataTypes.RequestPostData(requests);
    }

    /// <summary>The MQTT plug-in's request text for a test's topics: subscribe, then publish with its message.</summary>
    public static string MqttRequests(string subscribeTopic, string publishTopic, string publishMessage) =>
        (string.IsNullOrEmpty(subscribeTopic) ? "" : $"requesttype: subscribe\ntopic: {subscribeTopic}\n") +
        (string.IsNullOrEmpty(publishTopic) ? "" : $"requesttype: publish\ntopic: {publishTopic}\nmessage: {publishMessage}\n");

    /// <summary>
    /// Writes nothing, so port tests add no protocol entries.
    /// </summary>
    protected void TemporaryPopulatePortSettings(IPortTest portTest)
    {
    }

    /// <summary>
    /// Writes the DNS outage and TLD-failure settings unconditionally, then optional strings, retry
    /// values and one boolean per DNS flag.
    /// </summary>
    protected void TemporaryPopulateDnsSettings(IDnsTest dnsTest)
    {
        if (null == dnsTest || null == dnsTest.Test) return;

        AvailableTestFlag flags = dnsTest.Test.TestBitFlags;
        // These two entries are written on every DNS test, even at default values.
        Caps["cp-dns.test.flag.enable-network-outage-detection"] = dnsTest.IsNetworkOutageEnabled;
        Caps["cp-dns.test.tld-server-minimum-failure-count"] = dnsTest.TldServerMinimumFailureCount;

        // Blank strings count as absent, so the plug-in's defaults apply.
        if (!string.IsNullOrWhiteSpace(dnsTest.QueryTypeName))
            Caps["cp-dns.test.query-type"] = dnsTest.QueryTypeName;
        if (!string.IsNullOrWhiteSpace(dnsTest.NameServer))
            Caps["cp-dns.test.server"] = dnsTest.NameServer;
        if (!string.IsNullOrWhiteSpace(dnsTest.EdnsSubnet))
            Caps["cp-dns.test.subnet"] = dnsTest.EdnsSubnet;


        // Retry count and timeout are stored only when the nullable values are set.
        if (dnsTest.QueryAttempts.HasValue)
            Caps["cp-dns.test.query-retry-count"] = dnsTest.QueryAttempts.Value;

        if (dnsTest.QueryTimeout.HasValue)
            Caps["cp-dns.test.query-retry-timeout"] = dnsTest.QueryTimeout.Value;

        if (!string.IsNullOrEmpty(dnsTest.TldHostIgnoreList))
            Caps["cp-dns.test.tld-host-ignore-list"] = dnsTest.TldHostIgnoreList;

        if (HasTestFlag(flags, AvailableTestFlag.DnsViaTcp))
            Caps["cp-dns.test.dns-via-tcp"] = true;
        if (HasTestFlag(flags, AvailableTestFlag.DnsNoRecursion))
            Caps["cp-dns.test.disable-recursion"] = true;
        if (HasTestFlag(flags, AvailableTestFlag.DnsHostNameBind))
            Caps["cp-dns.test.enable-hostname-bind-mode"] = true;
        if (HasTestFlag(flags, AvailableTestFlag.DnsNameServerId))
            Caps["cp-dns.test.nsid"] = true;
        if (HasTestFlag(flags, AvailableTestFlag.DnsTryNextNameServerUponFailure))
            Caps["cp-dns.test.exp-try-next-server-upon-failure"] = true;
        if (HasTestFlag(flags, AvailableTestFlag.DnsExperienceBiasTowardsBest))
            Caps["cp-dns.test.exp-bias-towards-best"] = true;
        if (HasTestFlag(flags, AvailableTestFlag.DnsExperienceCacheTopLevelDomain))
            Caps["cp-dns.test.exp-cache-tld"] = true;
        if (HasTestFlag(flags, AvailableTestFlag.EnableDnssec))
            Caps["cp-dns.test.enable-dnssec"] = true;
    }

    /// <summary>
    /// Writes nothing, so IMAP tests add no protocol entries.
    /// </summary>
    protected void TemporaryPopulateImapSettings(IImapTest imapTest)
    {
    }

    protected void TemporaryPopulateSmtpSettings(ISmtpTest smtpTest)
    {
        if (null == smtpTest) return;

        ITestSettings testSettings = smtpTest.Test;
        // Inverted flag: revocation checking is true unless DisableCertificateRevocationCheck is
        // set. Both booleans here are always written.
        Caps["test.common.network-check-cert-revocation"] =
            !HasTestFlag(testSettings.TestBitFlags, AvailableTestFlag.DisableCertificateRevocationCheck);
        Caps["test.common.flag.ignore-ssl-errors"] =
            HasTestFlag(testSettings.TestBitFlags, AvailableTestFlag.IgnoreSslErrors);

        // The authentication method is stored only when it is not None.
        if (System.Net.AuthenticationSchemes.None !=
            smtpTest.AuthenticationMethodTypeId)
            Caps["test.common.authentication-method"] = smtpTest.AuthenticationMethodTypeId;

        if (null != smtpTest.CertificateData)
            Caps["common.test.auth-certificates"] = smtpTest.CertificateData;
        if (TestPassword.Invalid != smtpTest.CertificatePassphrase)
            Caps["test.common.certificate-pass-phrase"] = smtpTest.CertificatePassphrase;
    }

    protected void TemporaryPopulatePingSettings(IPingTest pingTest)
    {
        if (null == pingTest) return;

        // The spacing stays in milliseconds, unlike the single-object and emulated methods, which
        // convert to seconds.
        if (HasTestFlag(pingTest.Test.TestBitFlags,
                AvailableTestFlag.IsContinuous) &&
            pingTest.ContinuousFrequencyMSec > 0)
            Caps["cp-ping.test.continuous-ping-spacing"] = pingTest.ContinuousFrequencyMSec;
    }

    #endregion
}
