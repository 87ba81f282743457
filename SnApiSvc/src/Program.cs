/*
 * Reads the listen URL and tester path from appSettings, lets the command line override them, and
 * then serves the Nancy bootstrapper's modules on BaseUrl. Main sets up logging and the working
 * directories, starts the host, and blocks until a SIGTERM or SIGINT handler sets a shared event.
 * ResultsUrl is derived from the current BaseUrl on every read, so it reflects any -url override.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using MivoRia.Common.Shared.Core.Utility;
using Nancy.Hosting.Self;

namespace MivoRia.Hawk.Agent.Service.Api
{
    /// <summary>
    /// SnApiSvc: hosts the API modules on BaseUrl until SIGTERM or Ctrl-C.
    /// Settings (appSettings of SnApiSvc.dll.config, or the command line):
    ///   -url=http://127.0.0.1:80/api/v1/          BaseUrl: where the API listens; snsvctest posts results back below it
    ///   -snsvctest=/opt/mivoria/bin/snsvctest.exe SnsvctestPath: the tester the actors start
    /// </summary>
    public class Program
    {
        public static string BaseUrl { get; private set; } = ConfigurationManager.AppSettings["BaseUrl"] ?? "http://127.0.0.1:80/api/v1/";
        public static string SnsvctestPath { get; private set; } = ConfigurationManager.AppSettings["SnsvctestPath"] ?? "/opt/mivoria/bin/snsvctest.exe";

        /// <summary>The -api_url prefix handed to snsvctest: {BaseUrl}tests/result/{testId}/{instance}.</summary>
        public static string ResultsUrl => BaseUrl.TrimEnd('/') + Constants.PathTestsResults;

        public static int Main(string[] args)
        {
            // Each argument must begin with one of the two prefixes, and a later repeat replaces
            // an earlier one. Any other argument prints usage and returns 1 before logging or the
            // host starts.
            foreach (string arg in args)
            {
                if (arg.StartsWith("-url=")) BaseUrl = arg.Substring("-url=".Length);
                else if (arg.StartsWith("-snsvctest=")) SnsvctestPath = arg.Substring("-snsvctest=".Length);
                else
                {
                    Console.Error.WriteLine("usage: SnApiSvc [-url=http://127.0.0.1:80/api/v1/] [-snsvctest=/opt/mivoria/bin/snsvctest.exe]");
                    return 1;
                }
            }

            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(Assembly.GetEntryAssembly()));
            foreach (string dir in new[] { "pending", "test_results", "working/log" })
            {
                // CreateDirectory also makes missing parents and does nothing for a directory that
                // already exists.
                Directory.CreateDirectory(Path.Combine("/var/meldalor/hawk/syntheticnode/apisvc", dir));
            }

            // Setting Cancel stops the runtime from ending the process on the signal. Main then
            // leaves the using blocks, which disposes the host before it returns 0.
            using (var stop = new ManualResetEventSlim())
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); }))
            using (var host = new NancyHost(new Bootstrapper(), new Uri(BaseUrl)))
            {
                host.Start();
                Console.WriteLine("SnApiSvc listening on " + BaseUrl);
                stop.Wait();
            }
            return 0;
        }
    }
}
