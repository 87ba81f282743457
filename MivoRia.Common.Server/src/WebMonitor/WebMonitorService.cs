/*
 * Hosts the monitoring web endpoint on Kestrel and holds its settings as static state.
 * AddParameters registers config parameters whose setters fill the port, size and connection
 * fields and the shared whitelist configuration. StartHost reads those fields once when it builds
 * the host, so values set afterwards only take effect after StopHost and another StartHost. The
 * same WhitelistConfiguration object is registered in the host's services, so IP lists updated
 * later through parameters or SetRestrictedIPData change the instance the host holds. StartHost
 * and StopHost share one lock, which makes start, stop and restart serial.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Middleware;
using MivoRia.Common.Server.Restricted;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using System;
using System.Collections.Generic;
using System.Net;

namespace MivoRia.Common.Server.WebMonitor
{
    public static class WebMonitorService
    {
        #region "Properties"

        public const string ClassName = "WebMonitorService";

        static readonly ConfigParameterIntegerLimits ParameterPortLimits = new ConfigParameterIntegerLimits(
            50301, 1024, 65535);

        static readonly ConfigParameterIntegerLimits ParameterMaxConcurrentConnectionsLimits =
            new ConfigParameterIntegerLimits(100, -1, 100000);

        static readonly ConfigParameterIntegerLimits ParameterMaxReceivedMessageSizeLimits =
            new ConfigParameterIntegerLimits(1048576, 65536, 16777216);

        /// <summary>
        /// These start at the defaults from the limits objects until a parameter setter overwrites
        /// them.
        /// </summary>
        private static int _port = ParameterPortLimits.DefaultInt;
        private static int _maxReceivedMessageSize = (int)ParameterMaxReceivedMessageSizeLimits.DefaultInt;
        private static int _maxConcurrentConnections = (int)ParameterMaxConcurrentConnectionsLimits.DefaultInt;

        private const string ParameterAllowAnyIpAddress = "WebMonitorServiceAllowAnyIpAddress";
        private const bool ParameterAllowAnyIpAddressDefault = true;
        private const string ParameterAllowAnyIpAddressDescription =
            "If set, it'll allow any IP address to make monitoring requests.";

        private const string ParameterPort = "WebMonitorServicePort";
        private const string ParameterPortDescription = "Specifies the port that the web monitor " +
                                                        "service will listen on. This can only be changed " +
                                                        "before the web monitoring service has started.";

        private const string ParameterMaxConcurrentConnections = "WebMonitorServiceMaxConcurrentConnections";

        private const string ParameterMaxConcurrentConnectionsDescription =
            "Specifies the max number of concurrent connection the web monitor service " +
            "will serve to. Set to -1 to disable connection limiting. " +
            "This can only be changed before the web monitoring service has started.";

        private const string ParameterMaxReceivedMessageSize = "WebMonitorServiceMaxRequestMessageSize";

        private const string ParameterMaxReceivedMessageSizeDescription =
            "Specifies the max request message size for the web monitor service. This can only be changed before the web monitoring service has started.";

        private const string ParameterRestrictedIpAddressesStatic = "WebMonitorServiceRestrictedIpAddressesStatic";

        private const string ParameterRestrictedIpAddressesStaticDescription =
            "Specifies the comma-delimited set of static restricted IP addresses" +
            " (with optional CIDR notation) that are permitted to make monitoring web requests." +
            " This works in conjunction with dynamic restricted IP addresses, whereby if a request's IP address" +
            " matches either the static or dynamic restricted IP addresses, then the monitoring web requests are accepted.";

        private static ILogger _log;

        public static ILogger Log
        {
            // Falls back to the global LoggerSingleton log when none was assigned. The fallback is
            // read again on each access.
            get { return _log ?? LoggerSingleton.Log; }
            set { _log = value; }
        }

        #endregion "Properties"

        /// <summary>
        /// One object serves the whole process lifetime: parameters, SetRestrictedIPData and the
        /// running host all read or change this same instance.
        /// </summary>
        private static WhitelistConfiguration _whitelistConfiguration =
            new WhitelistConfiguration(false);

        public static WhitelistConfiguration WhitelistConfiguration =>
            _whitelistConfiguration;

        /// <summary>
        /// Guards _webHost so StartHost and StopHost never run at the same time.
        /// </summary>
        private static object _lockWebHost = new object();

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter parameterRestrictedIpAddressesStatic;

            // This parameter has no default addresses. Its OnSetValue handler below rebuilds the
            // static whitelist whenever a value is set.
            parameterRestrictedIpAddressesStatic = new ConfigParameter(ParameterRestrictedIpAddressesStatic,
                ParameterRestrictedIpAddressesStaticDescription, (string[])null);

            parameterRestrictedIpAddressesStatic.OnSetValue +=
                new EventHandler(OnSetValueRestrictedIPAddressesStatic);

            parameters.Add(parameterRestrictedIpAddressesStatic);

            //Note for the ParamterAllowAnyIpAddress the value is just opposite of the IsWhitelistEnabled
            //because we want to allow any IP address if this parameter is true.
            //Therefore, in order to do this, it is essentially the same thing as disabling the whitelist.
            parameters.Add(new BoolConfigParameter(ParameterAllowAnyIpAddress,
                ParameterAllowAnyIpAddressDescription, ParameterAllowAnyIpAddressDefault, val =>
                {
                    _whitelistConfiguration.IsWhitelistEnabled = !val;
                }));

            parameters.Add(new IntConfigParameter(ParameterMaxReceivedMessageSize,
                ParameterMaxReceivedMessageSizeDescription, ParameterMaxReceivedMessageSizeLimits,
                val => { _maxReceivedMessageSize = val; }));

            parameters.Add(new IntConfigParameter(ParameterMaxConcurrentConnections,
                ParameterMaxConcurrentConnectionsDescription, ParameterMaxConcurrentConnectionsLimits,
                val => { _maxConcurrentConnections = val; }));

            parameters.Add(new IntConfigParameter(ParameterPort, ParameterPortDescription, ParameterPortLimits,
                val => { _port = val; }));
        }

        public static void SetRestrictedIPData(
            List<RestrictedIPData> listRestrictedIPData)
        {
            // Replaces the dynamic half of the whitelist on the shared configuration object, which
            // the running host also holds.
            _whitelistConfiguration.UpdateDynamicWhitelist(listRestrictedIPData);
        }

        private static Microsoft.Extensions.Hosting.IHost _webHost;

        /// <summary>
        /// Starts Kestrel on WebMonitorServicePort (every local address) with the WebMonitorServiceStartup
        /// pipeline; returns false (logged) when the host cannot start, e.g. when the port is taken.
        /// </summary>
        public static bool StartHost()
        {
            lock (_lockWebHost)
            {
                // Calling StartHost while a host is running does nothing and reports success.
                if (null != _webHost)
                    return true;
                try
                {
                    var host = new Microsoft.Extensions.Hosting.HostBuilder()
                        .ConfigureWebHost(web => web
                            .ConfigureLogging(logging => logging.Services.AddSingleton<Microsoft.Extensions.Logging.ILoggerProvider>(
                                new MivoRia.Common.Server.Log.KestrelLoggerProvider(new WebMonitorServiceLogger(Log))))
                            .UseKestrel(options =>
                            {
                                // Binds the port on every local address, not only loopback.
                                options.ListenAnyIP(_port);
                                // Kestrel treats null as no limit, so a configured -1 turns off
                                // connection limiting.
                                options.Limits.MaxConcurrentConnections = _maxConcurrentConnections < 0 ? null : _maxConcurrentConnections;
                                // Kestrel rejects request bodies larger than this many bytes.
                                options.Limits.MaxRequestBodySize = _maxReceivedMessageSize;
                            })
                            .ConfigureServices(services => services
                                .AddSingleton<IHostLifetime, HostLifetime>()
                                .AddSingleton<IWhitelistConfiguration>(_whitelistConfiguration)
                                .AddSingleton(Core.Monitor.MonitorQuerySingleton.Instance))
                            .UseStartup<WebMonitorServiceStartup>())
                        .Build();
                    // _webHost is assigned only after Start succeeds, so a failed start leaves it
                    // null and a later call tries again.
                    host.Start();
                    _webHost = host;
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure during build or start, such as the port already being in use, is
                    // logged and reported as false instead of thrown.
                    Log?.Exception(ex, LoggerOptions.None, LoggerLevel.Error, "The web monitor service could not start on port {0}.", _port);
                    return false;
                }
            }
        }

        /// <summary>
        /// The host runs inside a service that stops it (StopHost): unlike .NET's console lifetime it
        /// takes none of the process's signals (Ctrl+C, SIGTERM), which stop the service.
        /// </summary>
        private sealed class HostLifetime : IHostLifetime
        {
            /// <summary>
            /// Completing at once lets Start return as soon as the server is up, without waiting
            /// for any signal.
            /// </summary>
            public System.Threading.Tasks.Task WaitForStartAsync(System.Threading.CancellationToken cancellationToken) => System.Threading.Tasks.Task.CompletedTask;

            /// <summary>
            /// There is nothing to release here; stopping is driven by StopHost.
            /// </summary>
            public System.Threading.Tasks.Task StopAsync(System.Threading.CancellationToken cancellationToken) => System.Threading.Tasks.Task.CompletedTask;
        }

        public static void StopHost()
        {
            lock (_lockWebHost)
            {
                // Waits synchronously for a graceful stop. With no running host both calls are
                // skipped and the field stays null.
                _webHost?.StopAsync().GetAwaiter().GetResult();
                _webHost?.Dispose();
                _webHost = null;
            }
        }

        #region "Event Handling"

        /// <summary>
        /// Returns null when addresses is null or empty. For a non-empty array it returns a list,
        /// which is empty if every entry was rejected.
        /// </summary>
        internal static List<RestrictedIPData> ParseRestrictedIPAddressStrings(string[] addresses)
        {
            List<RestrictedIPData> listRestrictedIPData = null;

            var length = addresses?.Length ?? 0;
            if (length > 0)
            {
                listRestrictedIPData = new List<RestrictedIPData>(length);

                for (var i = 0; i < length; i++)
                {
                    var addr = addresses[i];

                    var ipData = new RestrictedIPData();

                    if (IPAddress.TryParse(addr, out var address))
                    {
                        ipData.Address = address;
                        if (ipData.IsIPv4)
                        {
                            ipData.CidrBits = 32;
                        }
                        else
                        {
                            ipData.CidrBits = 128;
                        }

                        listRestrictedIPData.Add(ipData);
                    }
                    else
                    {
                        var sucess = ipData.Parse(addr, false);

                        if (sucess && !ipData.IsDomain)
                        {
                            listRestrictedIPData.Add(ipData);
                        }
                    }
                }
            }

            return listRestrictedIPData;
        }

        internal static void OnSetValueRestrictedIPAddressesStatic(object sender, EventArgs e)
        {
            // Reads the whole array just set on the parameter and replaces the static whitelist
            // with it, so removed addresses disappear.
            var addresses = ((ConfigParameter) sender).ValueStringArray;

            var listRestrictedIPData = ParseRestrictedIPAddressStrings(addresses);

            _whitelistConfiguration.UpdateStaticWhitelist(listRestrictedIPData);
        }

        #endregion "Event Handling"
    }
}
