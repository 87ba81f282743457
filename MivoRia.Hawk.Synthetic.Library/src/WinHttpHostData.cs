using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// This class is holding all data associated with a host.
    /// </summary>
    public class WinHttpHostData : IDisposable
    {
        #region Fields

        /// <summary>
        /// Used only for WinHttp. If this is enabled, the WinHttp library will use a custom
        /// built resolver using the C DLL instead of the C# one.
        /// </summary>
        private const string ParameterUseNativeDns = "WinHttpHostDataUseNativeDns";

        /// <summary>
        /// Description for <see cref="ParameterUseNativeDnsDescription"/>
        /// </summary>
        private const string ParameterUseNativeDnsDescription = "If enabled, uses custom native DNS library to do all DNS lookups instead of " +
                                                                "the .NET framework.";

        /// <summary>
        /// Default for <see cref="ParameterUseNativeDnsDescription"/>
        /// </summary>
        private const bool ParameterUseNativeDnsDefault = false;

        /// <summary>
        /// Whether to use the native DNS instead of the .NET version. Used only for WinHttp
        /// </summary>
        private static bool _useNativeDns;

        /// <summary>
        /// Whether <see cref="OnComplete"/> was fired for this host data.
        /// </summary>
        private bool _hasWinHttpCompletion;

        /// <summary>
        /// Whether this object was disposed
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Whether to use the HSTS header.
        /// </summary>
        private bool _useStrictTransportSecurity;

        /// <summary>
        /// <para>Locked using <see cref="_lockResolve"/>.</para>
        /// <para>IPAddress / DNS IP response. Could be null.</para>
        /// </summary>
        private IPAddress _address;

        /// <summary>
        /// <para>Locked using <see cref="_lockResolve"/>.</para>
        /// <para>Whether the IP address / DNS IP response is an override.</para>
        /// </summary>
        private bool _isOverrideAddress;

        /// <summary>
        /// <para>Locked using <see cref="_lockConnections"/>.</para>
        /// <para>When a connection is obtained for this host, it is added to this connection
        /// list.</para>
        /// </summary>
        private List<WinHttpConnectionData> _listConnections;

        /// <summary>
        /// Fired when the job completes. This is used when a host has multiple connections. All
        /// connections must be shutdown.
        /// </summary>
        private ManualResetEvent _eventDone;

        /// <summary>
        /// Used to synchronize via a mutex
        /// </summary>
        private Mutex _mutexResolve;

        /// <summary>
        /// Semaphore controlling the connections
        /// </summary>
        private SemaphoreSlim _semaphoreConnections;

        /// <summary>
        /// Owning job for this host data
        /// </summary>
        private BaseWinHttpJob _winHttpJob;

        /// <summary>
        /// <para>Locked using <see cref="_lockResolve"/>.</para>
        /// <para>When resolving, if the host is already resolved, this will be
        /// the human level IP string. If null, the host is not resolved.</para>
        /// </summary>
        private string _addressString;

        /// <summary>
        /// <para>Locked using <see cref="_lockOther"/>.</para>
        /// <para>Host name for this connection</para>
        /// </summary>
        private string _host;

        /// <summary>
        /// <para>Locked using <see cref="_lockOther"/>.</para>
        /// <para>Mapping of all cookies. key = cookie name. value = cookie value.</para>
        /// </summary>
        private Dictionary<string, HarCookie> _dictionaryCookies = new Dictionary<string, HarCookie>();

        /// <summary>
        /// Two waits: Semaphore on count and done waiter
        /// </summary>
        private WaitHandle[] _waitHandlesConnection;

        /// <summary>
        /// Two waits: Semaphore on count and done waiter
        /// </summary>
        private WaitHandle[] _waitHandlesResolve;

        /// <summary>
        /// <para>Locked using <see cref="_lockConnections"/>.</para>
        /// <para>Pointer to the most recently accquired connection.</para>
        /// </summary>
        private WinHttpConnectionData _mostRecentConnection;

        /// <summary>
        /// Locked with <see cref="_lockResolve"/>
        /// </summary>
        private StopWatch _watchResolve = new StopWatch();

        /// <summary>
        /// Locks all connection work
        /// </summary>
        private object _lockConnections = new object();

        /// <summary>
        /// Locks all assorted work
        /// </summary>
        private object _lockOther = new object();

        /// <summary>
        /// Lock the resolution variables
        /// </summary>
        private object _lockResolve = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the address. This is the IP address
        /// This is the string used @sol.w_target_ip.st
        /// </summary>
        public IPAddress Address
        {
            get
            {
                lock (_lockResolve)
                {
                    return _address;
                }
            }
            set
            {
                lock (_lockResolve)
                {
                    _address = value;
                }
            }
        }

        /// <summary>
        /// <para>Gets or sets the address as a string. This is the IP address as a human
        /// readable.</para>
        /// <para>This is the string used @sol.w_target_ip_string.st</para>
        /// </summary>
        public string AddressString
        {
            get
            {
                lock (_lockResolve)
                {
                    return _addressString;
                }
            }

            set
            {
                lock (_lockResolve)
                {
                    _addressString = value;
                }
            }
        }

        /// <summary>
        /// Get the number of connections on this host data. Do not rely on this being
        /// accurate at the time you are using it because when retrieving it relies on multiple
        /// threads doing their work.
        /// </summary>
        public int CountConnections
        {
            get
            {
                lock (_lockConnections)
                {
                    return _listConnections.Count;
                }
            }
        }

        /// <summary>
        /// Whether there are cookies
        /// </summary>
        public bool HasCookies
        {
            get
            {
                lock (_lockOther)
                {
                    return 0 < _dictionaryCookies.Count;
                }
            }
        }

        /// <summary>
        /// <para>GEts whether <see cref="OnComplete"/> was fired for this host data.</para>
        /// <para>The purpose of this is to ensure that at least one connection from
        /// WinHttp was stored in this object.</para>
        /// </summary>
        public bool HasWinHttpCompletion
        {
            get
            {
                lock (_lockOther)
                {
                    return _hasWinHttpCompletion;
                }
            }
        }

        /// <summary>
        /// Gets or sets the host
        /// </summary>
        public string Host
        {
            get
            {
                lock (_lockOther)
                {
                    return _host;
                }
            }
            set
            {
                lock (_lockOther)
                {
                    _host = value;
                }
            }
        }

        /// <summary>
        /// <para>Gets or sets whether the set IP address / DNS IP response
        /// is an override.</para>
        /// <para>If this is set to true, the set address will remain static.</para>
        /// <para>When a job is about to resolve the host, is uses this to determine whether
        /// it needs to actually resolve the address.</para>
        /// </summary>
        public bool IsOverrideAddress
        {
            get
            {
                lock (_lockResolve)
                {
                    return _isOverrideAddress;
                }
            }
            set
            {
                lock (_lockResolve)
                {
                    _isOverrideAddress = value;
                }
            }
        }

        /// <summary>
        /// Get the most recent connection
        /// </summary>
        public WinHttpConnectionData MostRecentConnection
        {
            get
            {
                lock (_lockConnections)
                {
                    return _mostRecentConnection;
                }
            }
        }

        /// <summary>
        /// <para>Gets or sets whether to use the HTST header in URLs</para>
        /// <para>See http://en.wikipedia.org/wiki/HTTP_Strict_Transport_Security</para>
        /// </summary>
        public bool UseStrictTransportSecurity
        {
            get
            {
                lock (_lockOther)
                {
                    return _useStrictTransportSecurity;
                }
            }
            set
            {
                lock (_lockOther)
                {
                    _useStrictTransportSecurity = value;
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// </summary>
        public WinHttpHostData(BaseWinHttpJob winHttpJob, bool forceSetupForEmulated = false)
        {
            _winHttpJob = winHttpJob;

            if (forceSetupForEmulated)
            {
                int maxThreadsPerHost = EmulatedWinHttpJobPool.MaxThreadsPerHost;
                _listConnections = new List<WinHttpConnectionData>(maxThreadsPerHost);
                _semaphoreConnections = new SemaphoreSlim(maxThreadsPerHost, maxThreadsPerHost);
                _eventDone = new ManualResetEvent(false);

                _waitHandlesConnection = new WaitHandle[2];
                _waitHandlesConnection[0] = _semaphoreConnections.AvailableWaitHandle;
                _waitHandlesConnection[1] = _eventDone;

                if (EmulatedWinHttpJobPool.ManagedDnsViaMutex)
                {
                    _mutexResolve = new Mutex();

                    _waitHandlesResolve = new WaitHandle[2];
                    _waitHandlesResolve[0] = _mutexResolve;
                    _waitHandlesResolve[1] = _eventDone;
                }
            }
        }

        #endregion

        /// <summary>
        /// Adds all parameters
        /// </summary>
        /// <param name="parameters"></param>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter parameterUseNativeDns = new ConfigParameter(ParameterUseNativeDns,
                ParameterUseNativeDnsDescription, ParameterUseNativeDnsDefault);

            parameterUseNativeDns.OnSetValue += (sender_, e_) =>
            {
                // This static field is set for every instance whenever the config parameter
                // changes.
                _useNativeDns = ((ConfigParameter)sender_).ValueBool;
            };

            parameters.Add(parameterUseNativeDns);
        }

        #region Network thread unsafe methods
        // Since each host data is only used for WinHttp Network threads, and since the WinHttp
        // jobs use only a single thread, and that WinHttp jobs use a pattern that the thread
        // releases the host data for the connection during that connections blocks. Because
        // of this, we know that there is only a single thread accessing this object during one of
        // these particular method calls.

        /// <summary>
        /// Adds cookies to the 
        /// </summary>
        /// <param name="dictionaryCookies"></param>
        /// <param name="winHttp"></param>
        internal static bool AddCookies(Dictionary<string, HarCookie> dictionaryCookies, WinHttp winHttp)
        {
            if (winHttp == null)
            {
                return false;
            }

            var listCookies = winHttp.ListCookies;
            int count = listCookies.Count;
            bool updatedCookies = false;
            HarCookie cookie;
            DateTime utcNow = DateTime.UtcNow;

            if (0 < count)
            {
                for (int i = 0; i < count; i++)
                {
                    if (HarCookie.TryParseResponse(listCookies[i], out cookie))
                    {
                        // DateTime.MinValue marks a session cookie with no expiry, and it is
                        // always kept. A dated cookie is kept only while its expiry is later than
                        // now in UTC, so an expired Set-Cookie never replaces an existing entry.
                        if (cookie.Expires.Equals(DateTime.MinValue) || utcNow < cookie.Expires)
                        {
                            AddCookie(dictionaryCookies, cookie);
                            updatedCookies = true;
                        }
                    }
                }
            }

            return updatedCookies;
        }

        /// <summary>
        /// Add a single cookie
        /// </summary>
        internal static void AddCookie(Dictionary<string, HarCookie> dictionaryCookies, HarCookie cookie)
        {
            // Cookies are keyed only by name. A later cookie with the same name replaces an
            // earlier one even if its path or domain differs.
            dictionaryCookies[cookie.Name] = cookie;
        }

        /// <summary>
        /// Get the cookies header string
        /// </summary>
        internal static string GetCookiesHeaderString(string url, IDictionary<string, HarCookie> dictionaryCookies,
            IDictionary<string, HarCookie> dictionaryCookiesFromConnection)
        {
            StringBuilder sb = new StringBuilder();

            // The header stays empty when there are no cookies or the URL is not absolute. Callers
            // get an empty string, never null.
            if (0 < dictionaryCookies.Count && Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                // The key is the cookie name
                HarCookie cookie;
                string cookieName;
                string cookiePath;
                string cookieDomain;

                var host = uri.Host;
                var hostLen = host.Length;

                foreach (var kv in dictionaryCookies)
                {
                    cookieName = kv.Key;
                    cookie = kv.Value;
                    cookiePath = cookie.Path;
                    cookieDomain = cookie.Domain;

                    // The path must be a case-insensitive prefix of the path and query. For
                    // example, the cookie path "/a" matches "/abc?x=1", but "/b" does not.
                    if (uri.PathAndQuery.IndexOf(cookiePath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // The cookie must apply to the domain
                        if (string.IsNullOrEmpty(cookieDomain) || DoesHostMatchDomain(host, hostLen, cookieDomain))
                        {
                            // We will not send this cookie if we already have a more recent cookie
                            // from the redirect response
                            if (dictionaryCookiesFromConnection == null ||
                                !dictionaryCookiesFromConnection.ContainsKey(cookieName))
                            {
                                if (sb.Length == 0)
                                {
                                    // The header name is written only before the first pair. Pairs
                                    // after it are separated by "; ". For example: "Cookie: a=1;
                                    // b=2".
                                    sb.Append("Cookie: ");
                                }
                                else
                                {
                                    sb.Append("; ");
                                }

                                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", cookieName, cookie.Value);
                            }
                        }
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Internal method for whether the host and domain match
        /// </summary>
        internal static bool DoesHostMatchDomain(string host, int hostLen, string domain)
        {
            int domainLen = domain.Length;
            bool isMatch = false;

            if (hostLen >= domainLen)
            {
                int index = host.LastIndexOf(domain, StringComparison.OrdinalIgnoreCase);
                isMatch = index == hostLen - domainLen &&
                    (index == 0 || domain[0] == '.' || host[index - 1] == '.');
            }
            else if (hostLen == domainLen - 1)
            {
                // If the only difference is the leading period on the domain
                if (domain[0] == '.' &&
                    1 == domain.LastIndexOf(host, StringComparison.OrdinalIgnoreCase))
                {
                    isMatch = true;
                }
            }

            return isMatch;
        }
        
        /// <summary>
        /// Gets the address string of the IP address
        /// </summary>
        public static string GetAddressString(IPAddress address)
        {
            string ipAddress;

            // IPv4
            if (16 != address.GetAddressBytes().Length)
            {
                ipAddress = address.ToString();
            }
            // IPv6
            else
            {
                ipAddress = string.Format(CultureInfo.InvariantCulture, "[{0}]", address);
            }

            return ipAddress;
        }

        /// <summary>
        /// Gets the IP address string of the given host using the built in .NET library.
        /// </summary>
        public static string GetAddressStringFromHost(string host)
        {
            string ipString = null;

            // Resolve the IP address
            try
            {
                // Only the first address returned is used. A failed lookup, an empty address list,
                // or a null host is logged and returns null.
                ipString = GetAddressString(Dns.GetHostEntry(host).AddressList[0]);
            }
            catch (Exception e)
            {
                var log = LoggerSingleton.ILog;

                if (log != null)
                {
                    log.Exception(e, LoggerOptions.Layer512 | log.OptionsWarn, LoggerLevel.Error);
                }
            }

            return ipString;
        }
        #endregion

        /// <summary>
        /// Dispose of resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        static WinHttpHostData()
        {
        }

        /// <summary>
        /// Gets all the cookies for a given URL. They will be a single header string separated by
        /// colons.
        /// </summary>
        /// <param name="url"></param>
        public string GetCookiesHeaderString(string url)
        {
            lock (_lockOther)
            {
                return GetCookiesHeaderString(url, _dictionaryCookies, null);
            }
        }

        /// <summary>
        /// Same as <see cref="GetCookiesHeaderString(string)"/> but also takes cookies from a connection instead
        /// clearing the cookies variable. This is used when getting the cookies string header for a redirect which also
        /// has cookies from the redirect.
        /// </summary>
        /// <param name="dictionaryCookiesFromConnection"></param>
        /// <param name="url"></param>
        public string GetCookiesHeaderString(string url, IDictionary<string, HarCookie> dictionaryCookiesFromConnection)
        {
            lock (_lockOther)
            {
                return GetCookiesHeaderString(url, _dictionaryCookies, dictionaryCookiesFromConnection);
            }
        }

        /// <summary>
        /// Release a connection so that another job can use it.
        /// </summary>
        public void ReleaseConnection(WinHttpConnectionData connectionData)
        {
            bool releaseSemaphore = false;

            lock (_lockConnections)
            {
                // Only a connection still marked in use gives back a count. A second release of
                // the same connection leaves the semaphore alone, so the count cannot rise above
                // its starting value.
                if (connectionData.IsInUse)
                {
                    connectionData.IsInUse = false;
                    releaseSemaphore = true;
                }
            }

            // _semaphoreConnections is null when the constructor ran without
            // forceSetupForEmulated.
            if (releaseSemaphore && null != _semaphoreConnections)
            {
                try
                {
                    _semaphoreConnections.Release();
                }
                catch (Exception)
                {
                    // This could occur if the pool or host releases all objects and re-initializes
                    // while a job is being stopped.
                }
            }
        }

        /// <summary>
        /// <para>DON'T USE. HIDDEN FOR NOW.</para>
        /// </summary>
        public WinHttpConnectionData GetConnection()
        {
            WinHttpConnectionData connectionData = null;

            // Index 0 is the connection semaphore's wait handle and index 1 is the done event.
            // Waiting on both lets FireDone wake every thread still waiting for a slot once the
            // job ends. This wait does not take a semaphore count, because AvailableWaitHandle
            // only signals that one is available.
            var eventIndex = WaitHandle.WaitAny(_waitHandlesConnection);

            // We are done. Do not use this connection.
            if (eventIndex != 0)
            {
                return connectionData;
            }

            lock (_lockConnections)
            {
                WinHttpConnectionData connection;
                var countConnections = _listConnections.Count;
                int i;

                for (i = 0; i < countConnections; i++)
                {
                    connection = _listConnections[i];

                    if (!connection.IsInUse)
                    {
                        connectionData = connection;
                        break;
                    }
                }

                // It failed to find an open connection to use. Let's try and find a new connection
                // to use.
                if (null == connectionData && i < EmulatedWinHttpJobPool.MaxThreadsPerHost)
                {
                    connectionData = _winHttpJob.GetNextConnection();

                    if (null != connectionData)
                    {
                        _listConnections.Add(connectionData);
                    }
                }

                if (null != connectionData)
                {
                    // IsInUse is set under _lockConnections, so two threads that pass the wait
                    // together cannot take the same idle connection. ReleaseConnection clears the
                    // flag under the same lock.
                    connectionData.IsInUse = true;
                    connectionData.HostData = this;
                    _mostRecentConnection = connectionData;
                }
            }

            // Failed to get a connection for some reason. We'll release the item so that
            // another thread can try for it.
            if (null == connectionData)
            {
                try
                {
                    _semaphoreConnections.Release();
                }
                catch (Exception)
                {
                }
            }

            return connectionData;
        }

        /// <summary>
        /// Resolve the host and IP address. If this is already resolved, update the passed parameters.
        /// Only one thread at a time can do the resolving.
        /// </summary>
        /// <param name="listDnsPreparedRegexOverrides">DNS overrides</param>
        /// <param name="e">Update via this for callbacks</param>
        public void TryResolveAddress(IList<KeyValuePair<Regex, string>> listDnsPreparedRegexOverrides,
            WinHttpResolveEventArgs e)
        {
            // A mutex exists only when emulated setup ran and ManagedDnsViaMutex is enabled.
            // Otherwise the lock-based path is used, and that path cannot be interrupted by
            // FireDone.
            if (null == _mutexResolve)
            {
                TryResolveAddressViaLock(listDnsPreparedRegexOverrides, e);
            }
            else
            {
                TryResolveAddressViaMutex(listDnsPreparedRegexOverrides, e);
            }
        }

        /// <summary>
        /// Resolves the host if not yet resolved using a mutex
        /// </summary>
        private void TryResolveAddressViaMutex(IList<KeyValuePair<Regex,
            string>> listDnsPreparedRegexOverrides, WinHttpResolveEventArgs e)
        {
            // Index 0 means this thread owns the resolve mutex. Index 1 means the done event
            // fired, and then no resolving takes place. The mutex must not be released in that
            // case because it was never acquired.
            var index = WaitHandle.WaitAny(_waitHandlesResolve);
            // This read happens while the mutex is held. The first thread to get through resolves,
            // and later threads see a non-null string and reuse it.
            var addressString = AddressString;

            // We're good to go on resolving
            if (0 == index)
            {
                // This hasn't been resolved yet
                if (null == addressString)
                {
                    e.IsOverride = SingleObjectWinHttpJob.TryGetPreResolve(listDnsPreparedRegexOverrides, _host,
                        out addressString);
                    IsOverrideAddress = e.IsOverride;

                    // We don't resolve if this host is an override or if the proxy is being used
                    if (!e.IsOverride && !e.ProxyInUse)
                    {
                        _watchResolve.Start();
                        addressString = ResolveHost();
                        e.ResolveTime = _watchResolve.Stop(false);
                    }

                    // We update even if null because we don't want to resolve twice because of a
                    // null response
                    UpdateAddress(addressString, false);
                }
                // Already resolved - just fill our callback
                else
                {
                    e.IsOverride = IsOverrideAddress;
                    e.WasResolvedPreviously = true;
                }

                // Finished this extra work
                _mutexResolve.ReleaseMutex();
            }

            // The done path and a failed lookup both reach this point with a null or empty string,
            // and the caller's IPAddress is left untouched.
            if (!string.IsNullOrEmpty(addressString))
            {
                e.IPAddress = addressString;
            }
        }

        /// <summary>
        /// Resolves the host if not yet resolved using a lock for synchronization
        /// </summary>
        private void TryResolveAddressViaLock(IList<KeyValuePair<Regex,
            string>> listDnsPreparedRegexOverrides, WinHttpResolveEventArgs e)
        {
            string addressString;

            // The whole check-and-resolve runs under _lockResolve, so concurrent callers block
            // until the first lookup completes. Taking the lock again in IsOverrideAddress is
            // allowed because Monitor locks are re-entrant.
            lock (_lockResolve)
            {
                addressString = _addressString;

                // We are the first to resolve
                if (null == addressString)
                {
                    e.IsOverride = SingleObjectWinHttpJob.TryGetPreResolve(listDnsPreparedRegexOverrides, _host,
                        out addressString);
                    IsOverrideAddress = e.IsOverride;

                    // We don't resolve if this host is an override or if the proxy is being
                    // used
                    if (!e.IsOverride && !e.ProxyInUse)
                    {
                        _watchResolve.Start();
                        addressString = ResolveHost();
                        e.ResolveTime = _watchResolve.Stop(false);
                    }

                    // We update even if null because we don't want to resolve twice
                    // because of a null response
                    UpdateAddress(addressString, false);
                }
                // Already resolved - just fill our callback
                else
                {
                    e.IsOverride = IsOverrideAddress;
                    e.WasResolvedPreviously = true;
                }
            }

            // An empty string means a lookup was already attempted and failed. The caller's
            // IPAddress is not set in that case.
            if (!string.IsNullOrEmpty(addressString))
            {
                e.IPAddress = addressString;
            }
        }

        /// <summary>
        /// Resolve the host
        /// </summary>
        /// <returns></returns>
        private string ResolveHost()
        {
            return GetAddressStringFromHost(_host);
        }

        /// <summary>
        /// <para>Try to update the address if either set address is null and
        /// is not from <see cref="Resolver.OnResolve"/> or is from the callback
        /// and set address is not already set.</para>
        /// </summary>
        /// <param name="address">The set IP address / DNS IP response</param>
        /// <param name="isFromOnResolveEvent">True if this is called from the
        /// <see cref="Resolver.OnResolve"/> callback.
        /// <para>Since this can be resolved multiple times, if <see cref="WinHttp.IpAddress"/>
        /// is not null, it should use the previously resolved </para>
        /// </param>
        internal void UpdateAddress(string address, bool isFromOnResolveEvent)
        {
            // We lock especially here because use of this method can allow the
            // Address properties to be changed.
            lock (_lockResolve)
            {
                // 1) If it's null, we allow the update of the address
                // 2) If it's not null and it's from the on resolve event, it will
                // only succeed if _address is null. Because this can be resolved
                // cncurrently, this will allow the first one through and not
                // subsequent calls.
                if (null == _addressString ||
                    (isFromOnResolveEvent && null == _address))
                {
                    // An empty string marks the host as attempted, so a failed or absent result is
                    // never resolved again until Clear.
                    _addressString = address ?? string.Empty;

                    if (!string.IsNullOrEmpty(_addressString))
                    {
                        IPAddress.TryParse(_addressString, out _address);
                    }
                }
            }
        }

        /// <summary>
        /// Update the results of the winhttp
        /// </summary>
        internal void Update(WinHttp winHttp)
        {
            if (null == winHttp)
            {
                return;
            }

            // We update the address because somtimes the IpAddress in winHttp is null because
            // the Resolve called winHttp.OverrideIpAddress. If that's the case, we don't want to
            // override what is set.  wym.meta.ip.st is always from IpAdress though. So we need
            // to get it here.
            this.UpdateAddress(winHttp.IpAddress, false);

            lock (_lockOther)
            {
                AddCookies(_dictionaryCookies, winHttp);
                // Setting this flag records that at least one completed WinHttp result was merged
                // into this host data.
                _hasWinHttpCompletion = true;
            }
        }

        /// <summary>
        /// Get a copy of all the cookies
        /// </summary>
        private Dictionary<string, HarCookie> CloneCookies()
        {
            Dictionary<string, HarCookie> cloneCookies = new Dictionary<string, HarCookie>();

            lock (_lockOther)
            {
                foreach (var kv in _dictionaryCookies)
                {
                    cloneCookies.Add(kv.Key, new HarCookie(kv.Value));
                }
            }

            return cloneCookies;
        }

        /// <summary>
        /// <para>Copies all cookies from another host data into this one where the domain
        /// matches. Does not overwrite cookies.</para>
        /// </summary>
        /// <param name="copyFromHostData"></param>
        internal void AddCookiesFromAnotherHost(WinHttpHostData copyFromHostData)
        {
            // The early exit avoids cloning when the source host has no cookies.
            if (null == copyFromHostData || !copyFromHostData.HasCookies)
            {
                return;
            }

            // The cookies are cloned under the other host's lock, so that host can go on changing
            // its dictionary while this loop runs.
            var clonedCookies = copyFromHostData.CloneCookies();
            string cookieName;
            HarCookie cookie;
            HarCookie existingCookie;
            string cookieDomain;

            var host = Host;
            var hostLen = host.Length;

            foreach (var kv in clonedCookies)
            {
                cookieName = kv.Key;
                cookie = kv.Value;
                cookieDomain = cookie.Domain;

                // Cookies without a domain apply only to their own host, so they are never shared.
                // An existing cookie with the same name wins, because cookies are added and never
                // overwritten. _dictionaryCookies is changed here under _lockOther.
                if (!string.IsNullOrEmpty(cookieDomain) && DoesHostMatchDomain(_host, hostLen, cookieDomain))
                {
                    // Only add if we don't already have the cookie
                    lock (_lockOther)
                    {
                        if (!_dictionaryCookies.TryGetValue(cookieName, out existingCookie))
                        {
                            _dictionaryCookies.Add(cookieName, cookie);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used for single job domains to inform that the job is over for all connections.
        /// </summary>
        public void FireDone()
        {
            // If we aren't using the mutex, we should have a waiting event
            // connected to threads waiting for connections.
            // ReSharper disable once InvertIf
            if (null != _eventDone)
            {
                // Setting this event wakes every thread waiting in GetConnection or
                // TryResolveAddressViaMutex, and they return without a connection or a resolve. It
                // stays set until Clear resets it.
                _eventDone.Set();
            }
        }

        /// <summary>
        /// Clear connections, etc
        /// </summary>
        public void Clear()
        {
            if (null != _eventDone)
            {
                // The done event is reset first, so the recycled host data can block waiters again
                // on its next use.
                _eventDone.Reset();
            }

            // We release all the semaphore because the items are recycled. We need to let the
            // connections wait if another stop is called while a job isn't ram up.
            if (null != _semaphoreConnections)
            {
                try
                {
                    // If anything calls this while a job is ran up, we need to make sure the
                    // semaphore count is maxed.
                    while (true)
                    {
                        // The count is released back up to MaxThreadsPerHost, so slots held by
                        // connections that were never returned are made available again. Release
                        // throws if it would go past the semaphore's maximum, and the empty catch
                        // absorbs that.
                        if (_semaphoreConnections.CurrentCount >= EmulatedWinHttpJobPool.MaxThreadsPerHost)
                        {
                            break;
                        }

                        _semaphoreConnections.Release();
                    }
                }
                catch
                {
                }
            }

            // Clearing the string also resets the resolved-once marker, so the next job resolves
            // again.
            lock (_lockResolve)
            {
                _address = null;
                _addressString = null;
            }

            lock (_lockConnections)
            {
                _mostRecentConnection = null;

                if (null != _listConnections)
                {
                    _listConnections.Clear();
                }
            }

            lock (_lockOther)
            {
                // The host name, cookies and flags are reset so that a recycled instance carries
                // nothing from the previous host.
                _host = null;
                _hasWinHttpCompletion = false;
                _dictionaryCookies.Clear();
                _useStrictTransportSecurity = false;
            }
        }

        /// <summary>
        /// Actual calling method for Dispose
        /// </summary>
        private void Dispose(bool disposing)
        {
            // The flag is set even when disposing is false, so a later call does nothing.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    if (_semaphoreConnections != null)
                    {
                        _semaphoreConnections.Dispose();
                    }

                    // ReSharper disable once InvertIf
                    if (_mutexResolve != null)
                    {
                        _mutexResolve.Close();
                    }

                    if (_eventDone != null)
                    {
                        _eventDone.Close();
                    }
                }
            }

            _isDisposed = true;
        }
    }
}
