using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Net;
using System.ComponentModel;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;
using MivoRia.Agent.Foundation.Proxy;
using MivoRia.Agent.Domain.ValueTypes.Time;
using System.Net.NetworkInformation;
using System.Linq;
using System.IO;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy
{
    /// <summary>
    /// IWebProxy driven by IProxyConfigPolicy: it uses a PAC script when enabled, otherwise a
    /// per-scheme fixed proxy. Credentials and bypass patterns are rebuilt when the policy changes.
    /// </summary>
    public class CommonWebProxy : IWebProxyNotifyCredentialChanged
    {
        /// <summary>
        /// Match timeout applied to each bypass regex.
        /// </summary>
        private static readonly Seconds BypassListTimeout = new Seconds(3);

        private IPacProcessor _PacProcessor { get; }

        private IProxyConfigPolicy _Policy { get; }

        /// <summary>
        /// Resolves this machine's host name on every call and blocks until DNS answers. Returns
        /// true when the address is among the results.
        /// </summary>
        private static bool IsAddressLocal(IPAddress ipAddress)
        {
            // https://stackoverflow.com/a/13222204/13291575
#pragma warning disable VSTHRD002 // Avoid problematic synchronous waits
            IPAddress[] localIPs = Dns.GetHostEntryAsync(Dns.GetHostName()).Result.AddressList;
#pragma warning restore VSTHRD002 // Avoid problematic synchronous waits

            // For each IP address, attempt to match to the one we're looking for
            if (localIPs.FirstOrDefault(addr_ => addr_.Equals(ipAddress)) != null)
                return true;

            return false;
        }   // end method IsAddressLocal ()

        /// <summary>
        /// Example: with machine domain "corp.local", host "srv.corp.local" has its first dot at 3,
        /// and the suffix ".corp.local" has length 11 = 14 - 3, so it is local. "a.srv.corp.local"
        /// compares ".srv.corp.local" and is not. Dotless names count as local without any lookup.
        /// </summary>
        private static bool IsLocal(Uri host)
        {
            /*
             * Taken from 
             * https://stackoverflow.com/questions/113323/check-if-the-server-is-on-my-local-intranet
             * Specifically from one of the comments therein
             */
            var hostAsLocalIfIP = IPAddress.TryParse(host.Host, out IPAddress ipAddress);

            if (hostAsLocalIfIP)
            {
                // Check for IP-localness first with the easy cases; then let's
                // use a way to ask the OS about it
                if (IPAddress.IsLoopback(ipAddress))
                    return true;

                if (IsAddressLocal(ipAddress))
                    return true;

            }   // end if
            else
            {
                // Doesn't contain a period; let's assume it's local
                int pos = host.Host.IndexOf('.');
                if (pos == -1)
                {
                    return true;
                }

                // we are dealing with a fully qualified name
                // is the domain of the host and local machine the same?
                string domain = $".{IPGlobalProperties.GetIPGlobalProperties().DomainName}";
                if (domain.Length == host.Host.Length - pos
                    && String.Compare(domain, 0, host.Host, pos, domain.Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }   // end if

            return false;
        }   // end method IsLocal ()

        #region Constructor
        public CommonWebProxy(IProxyConfigPolicy policy, IPacProcessor pacProcessor)
        {
            _Policy = policy;
            _PacProcessor = pacProcessor;

            // Throws when only one of username and password is set. CredentialsChanged fires here
            // before anyone can subscribe.
            SetCredentials();

            // With an empty list, the initial empty regex list stays in place.
            if (policy.BypassList.Count > 0)
                SetListBypassRegexes(policy.BypassList);

            // Subscribed last, so a change handler never runs before credentials and patterns are
            // set.
            ((INotifyPropertyChanged)policy).PropertyChanged += this.ProxyConfigPolicy_PropertyChanged;
        }   // end constructor ()
        #endregion

        #region Event Handlers
        protected virtual void ProxyConfigPolicy_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Credentials are rebuilt, and CredentialsChanged raised, for any property change;
            // patterns are rebuilt only for BypassList.
            SetCredentials();
            if (e.PropertyName == nameof(IProxyConfigPolicy.BypassList))
                SetListBypassRegexes(_Policy.BypassList);
        }   // end method ProxyConfigPolicy_PropertyChanged ()
        #endregion

        #region Abstract Methods
        // Export user-facing messages
        protected virtual void HandlePacProcessorException(Exception e, string msg) { }
        protected virtual void HandleEncounteredRegexTimeoutException(RegexMatchTimeoutException e, string pattern) { }
        #endregion

        #region IWebProxy Implementation
        public ICredentials Credentials { get; set; }

        /// <summary>
        /// Returns null for a direct connection. A PAC answer, including null, is returned as is.
        /// </summary>
        public virtual Uri GetProxy(Uri destination)
        {
            Uri returnProxy = null;
            if (!_Policy.UseProxy)
            {
                returnProxy = null;
            }
            else
            {
                // If using a PAC script, always query for the URL
                if (_Policy.UsePac && _Policy.PacUrl != null)
                {
                    try
                    {
                        // Timeout, IO and InvalidOperation errors fall back to the fixed table
                        // below when UseFixed is set, and go direct (null) otherwise.
                        // ObjectDisposedException derives from InvalidOperationException,
                        // so it is excluded explicitly and wrapped as fatal like every other type.
                        returnProxy = _PacProcessor.GetProxy(destination, _Policy.PacUrl);
                        return returnProxy;
                    }   // end try

                    catch (Exception e) when (e is TimeoutException || (e is InvalidOperationException && !(e is ObjectDisposedException)) || e is IOException)
                    {
                        // Fall back to the fixed proxy settings below, or go direct without them
                        HandlePacProcessorException(e, e.Message);
                        if (!_Policy.UseFixed)
                            return null;
                    }   // end catch
                    catch (Exception e)
                    {
                        // Unimplemented exceptions ... rethrow and show the stack
                        throw new InvalidOperationException("INTERNAL INTEGRITY ERROR! PacProcessor component threw fatal exception", e);
                    }   // end catch
                }   // end if
                else if (_Policy.UsePac)
                {
                    throw new InvalidOperationException("INTERNAL INTEGRITY ERROR! UsePac is true but PacUrl is null.");
                }   // end if

                // Otherwise, iterate process of matching the URL to the custom proxies
                var protocolType = (ProxyProtocolType)Enum.Parse(typeof(ProxyProtocolType), destination.Scheme, true);
                // The scheme is parsed case-insensitively into ProxyProtocolType just above; a
                // scheme with no matching member makes Enum.Parse throw ArgumentException. The PAC
                // fallback with UseFixed also needs a table entry, or it throws.
                if (_Policy.UseFixed && _Policy.FixedProxyTable.TryGetValue(protocolType, out var matchedProxy))
                {
                    // Note: other flags check in the "if" statatement
                    returnProxy = matchedProxy;
                }   // end if
                else
                {
                    // We are using the fixed proxy list but we don't have something for this type
                    if (_Policy.UseFixed)
                    {
                        throw new InvalidOperationException($"INTERNAL INTEGRITY ERROR! {nameof(IProxyConfigPolicy.UseFixed)} is true but the destination protocol type {protocolType} could not be found in {nameof(IProxyConfigPolicy.FixedProxyTable)}.");
                    }
                    else
                        throw new InvalidOperationException($"INTERNAL INTEGRITY ERROR! Invalid proxy settings.");
                }   // end if
            }   // end if
            return returnProxy;
        }   // end method GetProxy ()

        public virtual bool IsBypassed(Uri host)
        {
            // Loopback destinations always bypass, even with PAC.
            if (!_Policy.UseProxy || host.IsLoopback)
                return true;

            // Don't bypass anything from list if pacscript/wpad is there: It'll choose what it wants
            else if (_Policy.UsePac || _Policy.UseWpad)
            {
                // With PAC or WPAD, the bypass list and BypassLocal are not consulted here.
                return false;
            }
            else
            {
                return IsMatchInBypassList(host) || (_Policy.BypassLocal && IsLocal(host));
            }   // end if
        }   // end method IsBypassed ()
        #endregion

        #region IWebProxyNotifyCredentialChanged Implementation
        public event EventHandler CredentialsChanged;
        #endregion

        #region Regex and Credentials Implementation
        /// <summary>
        /// Replaced as a whole rather than mutated, so a match loop still enumerating the old list
        /// is unaffected by a rebuild.
        /// </summary>
        private List<Regex> _listBypassRegexes = new List<Regex>();

        private void SetCredentials()
        {
            // If there's no creds provided, use the defaults
            if (string.IsNullOrEmpty(_Policy.Username) && string.IsNullOrEmpty(_Policy.Password))
            {
                Credentials = CredentialCache.DefaultNetworkCredentials;
            }   // end if
            // Or, we have creds
            else if (!string.IsNullOrEmpty(_Policy.Username) && !string.IsNullOrEmpty(_Policy.Password))
            {
                // Set them conditionally depending on if the user has entered a domain or not
                if (string.IsNullOrEmpty(_Policy.Domain))
                    Credentials = new NetworkCredential(_Policy.Username, _Policy.Password);
                else
                    Credentials = new NetworkCredential(_Policy.Username, _Policy.Password, _Policy.Domain);
            }   // end if
            // Otherwise, we're invalid state: Throw internal integrity error
            else
            {
                throw new InvalidOperationException($"INTERNAL INTEGRITY ERROR! Proxy credentials are not valid. Both Username and Password must be set if one is set.");
            }   // end if

            // Notify
            CredentialsChanged?.Invoke(this, EventArgs.Empty);
        }   // end method SetCredentials ()

        private void SetListBypassRegexes(List<string> bypassList)
        {
            var newRegexList = new List<Regex>();
            // Dots are escaped before '*' becomes '.*'; otherwise the dot in '.*' would be escaped
            // too. Example: "*.corp.com" becomes ".*\.corp\.com". Other characters pass through as
            // regex syntax, and the pattern is unanchored, so it matches anywhere in the tested
            // text.
            foreach (string bypass in bypassList)
            {
                // Escape the properties in the list designed for HWC/URL matching - 
                // create a pseudo-regex that chrome, for example, uses, but since we're controlled situation, we can take a little more liberty to do something more powerful
                var regex = new Regex(
                    bypass
                    .Replace(".", "\\.")
                    .Replace("*", ".*")
                    .Replace("[", "\\[")
                    .Replace("]", "\\]"),
                    RegexOptions.IgnoreCase
                    | RegexOptions.CultureInvariant,
                    TimeSpan.FromSeconds((long)BypassListTimeout));

                newRegexList.Add(regex);
            }   // end foreach

            _listBypassRegexes = newRegexList;
        }   // end method SetListBypassRegexList ()

        private bool IsMatchInBypassList(Uri uri)
        {
            if (_listBypassRegexes.Count == 0)
                return false;

            // EXAMPLE: by matching host:port-or-default-port against
            // the pattern matching, we will match the following feasible user
            // patterns:
            //
            // microsoft.com
            // microsoft.com:80
            // http://microsoft.com
            // http://microsoft.com:80
            //
            // EXAMPLE: and
            // test:123
            // http://test:8080
            //
            // And I am sure there are more - the point is that we can check against
            // that, with defaults normalizing.
            foreach (Regex item in _listBypassRegexes)
            {
                try
                {
                    if (
                        item.IsMatch(uri.IsDefaultPort ? uri.Host : $"{uri.Host}:{uri.Port}")
                        || item.IsMatch($"{uri.Host}:{uri.Port}")
                        || item.IsMatch(uri.Scheme + Uri.SchemeDelimiter + uri.Host)
                        || item.IsMatch($"{uri.Scheme}{Uri.SchemeDelimiter}{uri.Host}:{uri.Port}")
                    )
                    {
                        return true;
                    }   // end if
                }   // end try

                catch (RegexMatchTimeoutException e)
                {
                    // A timeout ends the search as no match, and the remaining patterns are not
                    // tried.
                    HandleEncounteredRegexTimeoutException(e, e.Pattern);
                    return false;
                }   // end catch
            }   // end foreach

            return false;
        }   // end method IsMatchInBypassList ()
        #endregion
    }   // end class CommonWebProxy
}   // end namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy
