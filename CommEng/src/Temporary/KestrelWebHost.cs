/*
 * Builds and runs an ASP.NET Core Kestrel web host whose request pipeline comes from
 * SimpleHttpsForwarderFactory, listening on the HTTP and HTTPS ports from IKestrelWebHostPolicy.
 * StartAsync first checks that at least one port is enabled, then builds the host from the
 * process's command-line arguments and runs it until the shared cancellation token fires. The
 * Autofac lifetime scope passed to the constructor is registered as a singleton in the host's
 * services, so the startup class can resolve from it. When HTTPS is on, the certificate path is
 * picked per operating system and made absolute against the executable's folder if it has no
 * directory.
 */
using Autofac;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.CommEng.Internal.Temporary
{
    internal class KestrelWebHost : IServiceWebHost
    {
        protected virtual IActivationTokenHolder ActivationTokenHolder { get; }
        protected virtual IActivationTokenHolderPolicy ActivationTokenHolderPolicy { get; }
        protected virtual ICancellationToken CancellationToken { get; }
        protected virtual IWebHost Host { get; private set; }
        protected virtual IPlatform Platform { get; }
        protected virtual IKestrelWebHostPolicy Policy { get; }
        protected virtual ILifetimeScope Scope { get; }
        /// <summary>
        /// A port of zero or less turns that listener off, so with the policy defaults HTTP is off
        /// (0) and HTTPS is on (443).
        /// </summary>
        protected virtual bool IsHttpListeningEnabled => Policy.HttpListenPort > 0;
        protected virtual bool IsHttpsListeningEnabled => Policy.HttpsListenPort > 0;
        protected virtual bool IsAnyListeningEnabled => IsHttpListeningEnabled || IsHttpsListeningEnabled;

        public virtual async Task StartAsync()
        {
            if (IsAnyListeningEnabled)
            {
                // The first item in the arguments delivered by Environment.GetCommandLineArgs() is the location
                // of the entry application, so it is not passed along to the web host builder.
                var commandLineArguments = Environment.GetCommandLineArgs();

                // For example, [app, --environment, Prod] becomes [--environment, Prod].
                var args = commandLineArguments.TakeLast(commandLineArguments.Length - 1).ToArray();

                Host = BuildWebHost(args);
                // Host is assigned before the run starts, and this await completes only when the
                // host stops, for example after the token is cancelled.
                await Host.RunAsync(CancellationToken.Token);
            }
            else
            {
                // With no port enabled the method returns at once and Host stays null.
                await Task.CompletedTask;
            }
        }

        /// <summary>
        /// Only stores its dependencies, and nothing is built or started until StartAsync is
        /// called.
        /// </summary>
        public KestrelWebHost(ILifetimeScope globalScope,
                              ICancellationToken cancellationToken,
                              IPlatform platform,
                              IKestrelWebHostPolicy policy,
                              IHttpsForwarderPolicy httpsForwarderPolicy,
                              IActivationTokenHolder activationTokenHolder,
                              IActivationTokenHolderPolicy activationTokenHolderPolicy)
        {
            Scope = globalScope;
            ActivationTokenHolder = activationTokenHolder;
            ActivationTokenHolderPolicy = activationTokenHolderPolicy;
            CancellationToken = cancellationToken;
            Platform = platform;
            Policy = policy;
        }

        protected virtual IWebHost BuildWebHost(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                   .UseStartup<SimpleHttpsForwarderFactory>()
                   .ConfigureServices(services => services.AddSingleton(Scope))
                   .UseKestrel(options =>
                   {
                       // Zero or negative values keep Kestrel's own default, while the policy
                       // default of 5.0 gives five minutes.
                       if (Policy.KeepAliveTimeoutMin > 0)
                       {
                           options.Limits.KeepAliveTimeout = TimeSpan.FromMinutes(Policy.KeepAliveTimeoutMin);
                       }

                       if (Policy.RequestHeadersTimeoutMin > 0)
                       {
                           options.Limits.RequestHeadersTimeout = TimeSpan.FromMinutes(Policy.RequestHeadersTimeoutMin);
                       }

                       // Null removes Kestrel's minimum response data rate, so slow clients
                       // reading long responses are not dropped for low throughput.
                       options.Limits.MinResponseDataRate = null;

                       IPAddress address = Policy.ListenLocalHostOnly ? IPAddress.Loopback : IPAddress.Any;

                       if (IsHttpListeningEnabled)
                       {
                           options.Listen(address, Policy.HttpListenPort);
                       }

                       if (IsHttpsListeningEnabled)
                       {
                           options.Listen(address, Policy.HttpsListenPort, listenOptions =>
                           {
                               var certificateFilename = GetCertificateFilenameFromPolicy();

                               // Loads the PFX file with the password held by the policy, which
                               // KestrelWebHostPolicy decodes when it is constructed.
                               listenOptions.UseHttps(certificateFilename, Policy.ServerPfxCertificatePassword);
                           });
                       }
                   })
                   .Build();

        protected virtual string GetCertificateFilenameFromPolicy()
        {
            // Windows hosts use the Windows setting, and any other platform type uses the POSIX
            // one.
            string filename = (Platform.OperatingSystem.TypeId == PlatformType.Windows) ?
                Policy.ServerPfxCertificateFilenameWindows :
                Policy.ServerPfxCertificateFilenamePosix;

            string directory = Path.GetDirectoryName(filename);

            // Only a bare name is made absolute, so servercert.pfx becomes the executable's folder
            // plus servercert.pfx, while a relative path such as certs/a.pfx is returned
            // unchanged.
            if (string.IsNullOrEmpty(directory))
            {
                // The configuration setting has no path information, so we will check the current
                // directory (where the service executable is) instead.
                string currentDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                filename = Path.Combine(currentDirectory, filename);
            }

            return filename;
        }
    }
}
