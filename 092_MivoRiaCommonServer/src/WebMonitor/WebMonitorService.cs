using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Middleware;
using MivoRia.Common.Server.Restricted;

namespace MivoRia.Common.Server.WebMonitor
{
    /// <summary>
    /// Web monitor service class. This is purported to monitor web requests sent
    /// to a standalone instance of the MivoRia agent, over web requests.
    /// </summary>
    public static class WebMonitorService
    {
        public const string ClassName = "WebMonitorService";

        /// <summary>
        /// Static parameters and defaults.
        /// </summary>
        private const string ParameterAllowAnyIpAddress = "WebMonitorServiceAllowAnyIpAddress";
        /// <summary>
        /// Defaults to true, so the whitelist stays disabled until this parameter is set to false.
        /// </summary>
        private const bool ParameterAllowAnyIpAddressDefault = true;
        private const string ParameterAllowAnyIpAddressDescription = "If set, it'll allow any IP address to make monitoring requests.";

        private const string ParameterPort = "WebMonitorServicePort";
        private const string ParameterPortDescription = "Specifies the port that the web monitor service will listen on. This can only be changed before the web monitoring service has started.";
        /// <summary>
        /// The minimum of 1024 keeps the port out of the well-known range 0-1023.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPortLimits = new ConfigParameterIntegerLimits(50301 /*default*/, 1024 /*min*/, 65535/*max*/);

        private const string ParameterMaxConcurrentConnections = "WebMonitorServiceMaxConcurrentConnections";
        private const string ParameterMaxConcurrentConnectionsDescription = "Specifies the max number of concurrent connection the web monitor service will serve to. Set to -1 to disable connection limiting. This can only be changed before the web monitoring service has started.";
        /// <summary>
        /// The range starts at -1 so that the value that turns off connection limiting is itself
        /// allowed.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxConcurrentConnectionsLimits = new ConfigParameterIntegerLimits(100 /*default*/, -1 /*min*/, 100000/*max*/);

        private const string ParameterMaxReceivedMessageSize = "WebMonitorServiceMaxRequestMessageSize";
        private const string ParameterMaxReceivedMessageSizeDescription = "Specifies the max request message size for the web monitor service. This can only be changed before the web monitoring service has started.";
        /// <summary>
        /// Stored as an int; the 16 MB maximum (16777216) fits easily within Int32.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxReceivedMessageSizeLimits = new ConfigParameterIntegerLimits(1048576L /*1MB*/ /*default*/, 65536 /*64KB*/ /*min*/, 16777216/*16MB*/ /*max*/);

        private const string ParameterRestrictedIpAddressesStatic = "WebMonitorServiceRestrictedIpAddressesStatic";
        private const string ParameterRestrictedIpAddressesStaticDescription = "Specifies the comma-delimited set of static restricted IP addresses (with optional CIDR notation) that are permitted to make monitoring web requests. This works in conjunction with dynamic restricted IP addresses, whereby if a request's IP address matches either the static or dynamic restricted IP addresses, then the monitoring web requests are accepted.";

        // Actual member variables.
        private static int _port = ParameterPortLimits.DefaultInt;
        /// <summary>
        /// These fields are filled from the parameter callbacks and are only meant to take effect
        /// when a host starts, so a later change would not reach one already running.
        /// </summary>
        private static int _maxReceivedMessageSize = ParameterMaxReceivedMessageSizeLimits.DefaultInt;
        private static int _maxConcurrentConnections = ParameterMaxConcurrentConnectionsLimits.DefaultInt;

        /// <summary>
        /// Starts with the whitelist disabled, which matches the allow-any default before any
        /// parameter is applied.
        /// </summary>
        private static WhitelistConfiguration _whitelistConfiguration = new WhitelistConfiguration(false);
        /// <summary>
        /// Nothing shown takes this lock, because the host is never started in this build.
        /// </summary>
        private static object _lockWebHost = new object();

        private static ILogger _log;
        public static ILogger Log
        {
            // Uses the shared singleton logger unless a specific one has been assigned; assigning
            // null goes back to the singleton.
            get { return _log ?? LoggerSingleton.Log; }
            set { _log = value; }
        }

        public static WhitelistConfiguration WhitelistConfiguration
        {
            get { return _whitelistConfiguration; }
        }

        /// <summary>
        /// Registers the parameters whose callbacks write into this class's static fields; every
        /// value takes effect through those callbacks.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            {
                ConfigParameter p = null;

                // Restricted IP Addresses
                p = new ConfigParameter(ParameterRestrictedIpAddressesStatic, ParameterRestrictedIpAddressesStaticDescription, null);
                // The static whitelist is rebuilt from the full value each time it is set, not
                // merged with the previous value.
                p.OnSetValue += OnSetValueRestrictedIPAddressesStatic;
                parameters.Add(p);

                // Allow Any Address.
                parameters.Add(new BoolConfigParameter(ParameterAllowAnyIpAddress, ParameterAllowAnyIpAddressDescription, ParameterAllowAnyIpAddressDefault, delegate(bool val)
                {
                    // The whitelist is the opposite of the Allow Any Address setting.
                    _whitelistConfiguration.IsWhitelistEnabled = !val;
                }));

                // Max Received Message Size
                parameters.Add(new IntConfigParameter(ParameterMaxReceivedMessageSize, ParameterMaxReceivedMessageSizeDescription, ParameterMaxReceivedMessageSizeLimits, delegate(int val)
                {
                    _maxReceivedMessageSize = val;
                }));

                // Max Concurrent Connections.
                parameters.Add(new IntConfigParameter(ParameterMaxConcurrentConnections, ParameterMaxConcurrentConnectionsDescription, ParameterMaxConcurrentConnectionsLimits, delegate(int val)
                {
                    _maxConcurrentConnections = val;
                }));

                // Port.
                parameters.Add(new IntConfigParameter(ParameterPort, ParameterPortDescription, ParameterPortLimits, delegate(int val)
                {
                    _port = val;
                }));
            }
        }

        /// <summary>
        /// Replaces the dynamic part of the whitelist and leaves the static part as configured.
        /// </summary>
        public static void SetRestrictedIPData(List<RestrictedIPData> listRestrictedIPData)
        {
            _whitelistConfiguration.UpdateDynamicWhitelist(listRestrictedIPData);
        }

        /// <summary>
        /// Always reports success without opening a listener, so callers cannot tell from the
        /// result whether the port is being served.
        /// </summary>
        public static bool StartHost()
        {
            // In Mono, we are returning true always.
            return true;
        }

        public static void StopHost()
        {
            // In Mono, we are noop'ing this as well.
        }

        /// <summary>
        /// Each entry becomes a host-or-CIDR RestrictedIPData; entries that are invalid or are
        /// domain names are dropped.
        /// </summary>
        internal static List<RestrictedIPData> ParseRestrictedIPAddressStrings(string[] addresses)
        {
            List<RestrictedIPData> result = null;
            // A null or empty array yields a null list rather than an empty one, and that null is
            // what UpdateStaticWhitelist receives.
            int cAddress = addresses != null ? addresses.Length : 0;
            if (cAddress > 0)
            {
                // Create a list of restricted IP data elements which correspond
                // to the config parameter strings.
                result = new List<RestrictedIPData>(cAddress);

                for (int i = 0; i < cAddress; i++)
                {
                    string sAddress = addresses[i];
                    RestrictedIPData rd = new RestrictedIPData();

                    // Attempt to parse the incoming value as a straight-up IP address
                    // or CIDR block. This means that the value is within our restricted
                    // IP address range.
                    IPAddress ipAddress;
                    if (IPAddress.TryParse(sAddress, out ipAddress))
                    {
                        // Raw IP Address.
                        rd.Address = ipAddress;
                        if (rd.IsIPv4)
                        {
                            rd.CidrBits = 32;
                        }
                        else
                        {
                            rd.CidrBits = 128;
                        }
                        result.Add(rd);
                    }
                    else
                    {
                        // Attempt to parse the parameter's string value,
                        // e.g. 'localhost'.
                        bool parsed = rd.Parse(sAddress, false);
                        // Entries that parse to a domain name, or fail to parse, are dropped
                        // without any log line, so a mistyped address just shrinks the static
                        // whitelist.
                        if (parsed && (!rd.IsDomain))
                        {
                            // We parsed it successfully, and turns out it's not the domain
                            // name, but rather an IP address.
                            result.Add(rd);
                        }

                        // Else, we didn't parse it successfully, or it's a domain,
                        // which we are not interested in.
                    }
                } // for each address.
            } // end if addresses.

            return result;
        }

        /// <summary>
        /// Replaces only the static part of the whitelist; addresses set through
        /// SetRestrictedIPData stay in place, and a request matching either part is accepted.
        /// </summary>
        internal static void OnSetValueRestrictedIPAddressesStatic(object sender, EventArgs e)
        {
            // Whenever a static restricted ip address configuration parameter is set,
            // we need to redo the static whitelist while preserving the dynamic whitelist.
            string[] values = ((ConfigParameter)sender).ValueStringArray;

            // Whitelist option is string list.
            List<RestrictedIPData> listRestrictedIPDataStatic = ParseRestrictedIPAddressStrings(values);

            // Having parsed the values, ask the whitelist configuration to update
            // the static section of the whitelist.
            _whitelistConfiguration.UpdateStaticWhitelist(listRestrictedIPDataStatic);
        }        
    }
}
