/*
 * Turns the parameters of a create-test request into a configured Test, and that Test into a
 * running actor. Initialize pulls testType and testUrl out of the parameter dictionary and checks
 * the type against a table of actor classes. It then resolves the URL, which can be a cp_ alias
 * backed by a configuration reader, a string containing cp_host_proxy, or a plain absolute URI.
 * The validated values go into the shared _Test object, and CreateActor later reads its TestType
 * to pick the actor class and build it by reflection. Failures are reported through the error
 * accumulator, usually together with a log entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;
using Mivoria.Hawk.Agent.Common.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Actors
{
    /// <summary>
    /// Each factory serves a single Test: the constructor binds it, and both Initialize and
    /// CreateActor work on that same instance.
    /// </summary>
    public class ActorFactory : IActorFactory
    {
        private Test _Test { get; set; }
        private ITestMediator _TestMediator { get; set; }
        private IHawkSyntheticNodeServiceConfig _HawkSyntheticNodeServiceConfig { get; set; }
        private IErrorAccumulator _ErrorAccumulator { get; set; }
        private ILoggerWrapper _Logger { get; set; }
        private INetworkMediator _NetworkMediator { get; set; }
        /// <summary>
        /// Maps each accepted testType string to the actor class that CreateActor instantiates.
        /// Lookups use the default case-sensitive comparer, so "Ping" is rejected. Every class
        /// listed needs a public constructor that takes the five services in the order CreateActor
        /// passes them.
        /// </summary>
        private readonly Dictionary<string, Type> _knownTypesTable = new Dictionary<string, Type>
        {
            { "dns-direct", typeof(ActorDnsDirect) },
            { "dns-trace", typeof(ActorDnsTrace) },
            {"ping", typeof(ActorPingIcmp) },
            {"ping-tcp", typeof(ActorPingTcp) },
            {"ping-udp", typeof(ActorPingUdp) },
            {"sno", typeof(ActorSingleObject) },
            {"tr", typeof(ActorTracerouteIcmp) },
            {"tr-tcp", typeof(ActorTracerouteTcp) },
            {"tr-udp", typeof(ActorTracerouteUdp) }
        };

        /// <summary>
        /// CreateActor passes this flag unchanged into each actor's Initialize. Only code in this
        /// assembly can set it.
        /// </summary>
        public bool _WantMockupData { get; internal set; }

        /// <summary>
        /// Maps cp_ URL aliases to delegates, so configuration values are read when a URL is
        /// translated rather than when the factory is built. A null delegate, as for cp_mock_data,
        /// marks an alias that is recognised but rejected by TranslateUrl.
        /// </summary>
        private readonly Dictionary<string, Func<string>> _knownCanonicalUrlsTable;

        public ActorFactory(Test test, ITestMediator testOrchestrator, IHawkSyntheticNodeServiceConfig hawkSyntheticNodeServiceConfig, IErrorAccumulator errorAccumulator, ILoggerWrapper loggerWrapper, INetworkMediator networkMediator)
        {
            _Test = test;
            _TestMediator = testOrchestrator;
            _HawkSyntheticNodeServiceConfig = hawkSyntheticNodeServiceConfig;
            _ErrorAccumulator = errorAccumulator;
            _Logger = loggerWrapper;
            _NetworkMediator = networkMediator;
            // Built here rather than in a field initializer because the lambdas read instance
            // fields, which C# field initializers cannot reference.
            _knownCanonicalUrlsTable = new Dictionary<string, Func<string>>
            {
                { "cp_cc_autoinstall_publisher", () => _HawkSyntheticNodeServiceConfig.AutoInstallPublishingServerUrl },
                { "cp_cc_instant_test_results", () => _HawkSyntheticNodeServiceConfig.CaptureServerInstantTestUrl },
                { "cp_cc_capture", () => _HawkSyntheticNodeServiceConfig.CaptureServerUploadUrl },
                { "cp_cc_capture_dynamic", () => _HawkSyntheticNodeServiceConfig.CaptureServerUploadUrlDynamic(_ErrorAccumulator) },
                { "cp_cc_logger", () => _HawkSyntheticNodeServiceConfig.LogServerUrl },
                { "cp_cc_logger_dynamic", () => _HawkSyntheticNodeServiceConfig.LogServerUrlDynamic(_ErrorAccumulator) },
                { "cp_cc_scheduler", () => _HawkSyntheticNodeServiceConfig.ScheduleServerUrl },
                { "cp_cc_scheduler_dynamic", () => _HawkSyntheticNodeServiceConfig.ScheduleServerUrlDynamic(_ErrorAccumulator) },
                { "cp_gateway", () => _HawkSyntheticNodeServiceConfig.DefaultGateway },
                { "cp_host_dns_primary", () => _HawkSyntheticNodeServiceConfig.PrimaryDnsServer },
                { "cp_host_proxy", () =>
                    {
                        // The setting is compared against the exact string "true", so "True" falls
                        // through to the fixed host and port settings. When the settings file is
                        // used but does not specify a fixed proxy, the lone colon stands for no
                        // proxy, which is the value Initialize and TranslateUrl test for.
                        if (_HawkSyntheticNodeServiceConfig.CommonProxyUseNetworkSettingsFile == "true")
                        {
                            var proxyConfig = ProxyConfig.FromNetworkSettingsFile();
                            if (proxyConfig.use_fixed == false)
                                return ":";
                            var httpProxySetting = proxyConfig.GenerateFixedProxyConfig();
                            return httpProxySetting;
                        }

                        // For example, host H and port 8080 give "H:8080". An empty host yields a
                        // value that starts with a colon, which TranslateUrl reports as no proxy
                        // configured.
                        return _HawkSyntheticNodeServiceConfig.CommonHttpProxyServerHost + ":" + _HawkSyntheticNodeServiceConfig.CommonHttpProxyServerHostPort;
                    }
                },
                { "cp_mock_data", null }
            };
        }

        ///<summary>
        /// Input handling and normalization
        ///</summary>
        public IActorFactory Initialize(string bearerToken, IDictionary<string, string> parameters, bool isAsync)
        {
            // Fewer than two entries fails at once. Otherwise testType and testUrl are removed
            // from the caller's dictionary as they are read, so only the remaining test-specific
            // parameters reach _Test.Initialize, and the caller sees its own dictionary shrink.
            if (parameters.Count >= 2)
            {
                //
                // Validate incoming parameters.
                // These parameters are listed in the API document for <root>/v1/tests/create/
                // and are transferred to the "Test" instance within the _Test method body itself.
                //
                var testType = LookupAndRemoveKey(parameters, "testType");
                // LookupAndRemoveKey has already recorded why the value is missing, so the method
                // only needs to return null.
                if (testType == null)
                {
                    return null;
                }
                if (IsTestTypeValid(testType))
                {
                    var testUrl = LookupAndRemoveKey(parameters, "testUrl");
                    if (testUrl == null)
                    {
                        return null;
                    }
                    // Both the raw testUrl and the translated list are passed to _Test.Initialize.
                    var transformedTestUrl = TranslateUrl(testUrl);
                    if (transformedTestUrl != null)
                    {
                        // Calls the cp_host_proxy delegate, which may read the network settings
                        // file again. Only the exact result ":" counts as the proxy being
                        // disabled.
                        var isProxyConfigEnabled = _knownCanonicalUrlsTable["cp_host_proxy"]() == ":" ? false : true;

                        _Test.Initialize(bearerToken,
                            testType,
                            testUrl,
                            transformedTestUrl,
                            isAsync,
                            _HawkSyntheticNodeServiceConfig.CommonProxyUseNetworkSettingsFile == "true",
                            isProxyConfigEnabled,
                            _HawkSyntheticNodeServiceConfig.CommonHttpProxyServerHost,
                            _HawkSyntheticNodeServiceConfig.CommonHttpProxyServerHostPort,
                            parameters);
                    }
                }
            }
            else
            {
                _Logger.Error(delegate { return "testType or testUrl are missing"; });
                _ErrorAccumulator.Errors.Add(new ErrorEntry { code = 404, message = "There must be at least two parameters." + "Specifically, testType and testUrl." });

                return null;
            }
            // Also reached when the type check or URL translation failed, so a non-null result
            // alone does not show that _Test was initialized; the error accumulator holds the
            // reason.
            return this;
        }

        /// <summary>
        /// Relies on Initialize having set up _Test first, and a null TestType returns null without
        /// adding an error entry. The actor is built by reflection from the type table, with the
        /// five services in constructor order, and then Initialize and Execute are chained on it.
        /// The null check covers a null result from that chain.
        /// </summary>
        public IActor CreateActor(string bearerToken)
        {
            if (_Test.TestType == null)
            {
                return null;
            }

            var actor = ((IActor)Activator.CreateInstance(_knownTypesTable[_Test.TestType], _TestMediator, _HawkSyntheticNodeServiceConfig, _ErrorAccumulator, _Logger, _NetworkMediator)).Initialize( bearerToken, _Test, _WantMockupData).Execute();
            if(actor == null)
            {
                    _Logger.Error(delegate { return "Creation of IActor " + _knownTypesTable[_Test.TestType].Name + " failed"; });
                    _ErrorAccumulator.Errors.Add(new ErrorEntry { code = 404, message = "Unable to create the required IActor: " + _knownTypesTable[_Test.TestType].Name });
            }
            return actor;
        }

        /// <summary>
        /// Finds the key with String.Compare, which is case-sensitive, and handles a missing key,
        /// an empty value and a whitespace value the same way. In each case the error is recorded,
        /// null is returned and the key stays in the dictionary. A missing key lands here because
        /// FirstOrDefault yields a default pair whose Value is null. Only a found, non-blank value
        /// is removed and returned.
        /// </summary>
        private string LookupAndRemoveKey(IDictionary<string, string> parameters, string key)
        {
            string keyValue = null;
            try
            {
                keyValue = parameters.FirstOrDefault(p => String.Compare(p.Key, key) == 0).Value;
                if (String.IsNullOrWhiteSpace(keyValue))
                {
                    _Logger.Error(delegate { return key + " not found"; });
                    _ErrorAccumulator.Errors.Add(new ErrorEntry { code = 404, message = "The " + key + " is missing from the parameters." });
                    return null;
                }
                parameters.Remove(key);
            }
            catch (Exception e)
            {
                // Any exception from the lookup or the removal is recorded and logged here instead
                // of propagating to Initialize.
                _Logger.Error(delegate { return "Unable to retrieve " + key; }, e);
                _ErrorAccumulator.Errors.Add(new ErrorEntry { code = 404, message = "Exception while retreiving " + key + ": " + e.Message });
            }
            return keyValue;
        }

        /// <summary>
        /// A key absent from the table counts as unsupported, and a key mapped to null counts as
        /// not implemented. No current entry is null, so only the first case can occur with this
        /// table.
        /// </summary>
        private bool IsTestTypeValid(string testType)
        {
            bool ret = false;
            Type type = null;

            if (!_knownTypesTable.TryGetValue(testType, out type))
            {
                _Logger.Error(delegate { return testType + " not supported"; });
                _ErrorAccumulator.Errors.Add(new ErrorEntry { code = 404, message = "The " + testType + " is not supported." });
            }
            else if (type == null)
            {
                _Logger.Error(delegate { return testType + " not implemented"; });
                _ErrorAccumulator.Errors.Add(new ErrorEntry { code = 404, message = "The " + testType + " is not implemented." });
            }
            else
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first that applies decides: forbidden characters,
        /// then the cp_host_proxy substring, then an exact alias match, then a plain absolute URI.
        /// cp_host_proxy may appear anywhere in the string, so "cp_host_proxy/status" with a proxy
        /// of "H:8080" becomes "H:8080/status".
        /// </summary>
        private IList<string> TranslateUrl(string testUrl)
        {
            if (!String.IsNullOrWhiteSpace(testUrl))
            {
                //
                // The soft proxy string should contain a Canonical URL alias. 
                // Those canonical URL's are strings of the form "cp_xxxxxxxx". 
                // This sawp table allows the caller of this method 
                // to transparently encode URL's that require dynamic behavior
                // at execution time while providing server-side control over
                // the URL's.
                //
                if (ContainsArgumentSeparator(testUrl))
                {
                    var ei = new ErrorEntry { code = 404, message = "The testUrl " + testUrl + " is not a valid Uri." };
                    _ErrorAccumulator.Errors.Add(ei);
                    _Logger.Error(ei);
                    return null;
                }

                if (testUrl.Contains("cp_host_proxy"))
                {
                    var httpProxyServerHost = _knownCanonicalUrlsTable["cp_host_proxy"]();
                    // A proxy value that starts with a colon has no host, so there is nothing to
                    // substitute.
                    if (httpProxyServerHost.IndexOf(":") == 0)
                    {
                        var ed = new ErrorEntry { code = 404, message = "This machine is not configured to utilize a proxy server." };
                        _ErrorAccumulator.Errors.Add(ed);
                        return null;
                    }
                    return new List<string> { testUrl.Replace("cp_host_proxy", (httpProxyServerHost)) };
                }

                Func<string> urlHandler = null;

                // Only an exact, case-sensitive match on the whole testUrl reaches an alias
                // delegate.
                if (_knownCanonicalUrlsTable.TryGetValue(testUrl, out urlHandler) == true)
                {
                    if (urlHandler == null)
                    {
                        var en = new ErrorEntry { code = 404, message = "The testUrl " + testUrl + " is not supported." };
                        _ErrorAccumulator.Errors.Add(en);
                        _Logger.Error(en);
                        return null;
                    }
                    var translatedUrl = urlHandler();
                    if (translatedUrl == null)
                    {
                        // A null from the delegate returns null without recording an error here.
                        return null;
                    }
                    // A configured value holding comma-separated URLs becomes several entries, so
                    // "a,b" gives a and b. Spaces around the commas are kept.
                    return translatedUrl.Split(',').ToList();
                }

                Uri uri = null;
                // Any other input must be an absolute URI, so a relative one such as /status is
                // rejected below.
                if (Uri.TryCreate(testUrl, UriKind.Absolute, out uri))
                {
                    return new List<string> { testUrl };
                }
                var e = new ErrorEntry { code = 404, message = "The testUrl " + testUrl + " is not a valid Uri." };
                _ErrorAccumulator.Errors.Add(e);
                _Logger.Error(e);
                return null;
            }
            else
            {
                var e = new ErrorEntry { code = 404, message = "The testUrl must contain a Uri." };
                _ErrorAccumulator.Errors.Add(e);
                _Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// True if any character is whitespace, a control character, a double or single quote, or a
        /// backslash. An empty string returns false.
        /// </summary>
        private static bool ContainsArgumentSeparator(string value)
        {
            return value.Any(c => Char.IsWhiteSpace(c) || Char.IsControl(c) || c == '"' || c == '\'' || c == '\\');
        }
        
    }
}
