/*
 * Runs the system Kerberos tools kinit and kdestroy as child processes to get and discard service
 * tickets for a test domain. CreateConfigurationFileString builds a krb5 configuration text.
 * InitPolicyInfo stores the path for that text and must run before GenerateTicket. GenerateTicket
 * writes the text to that path, points kinit at it through KRB5_CONFIG, feeds the password on
 * standard input and then deletes the file. DestroyTicket later removes tickets by principal, by
 * cache file, or both, and the stored path is the only state shared between calls.
 */
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Diagnostics;
using System.IO;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities
{
    internal class KerberosUtility : IKerberosUtility
    {
        private const string DefaultTicketLife = "1h";
        private const string TicketCacheNamePrefix = "cp_kbc_";
        private const string KerberosCacheNameFilePrefix = "FILE:/";
        private const string KerberosConfigEnvironmentVariableName = "KRB5_CONFIG";
        /// <summary>
        /// Path set by InitPolicyInfo; each GenerateTicket call writes the configuration here and
        /// deletes it before returning.
        /// </summary>
        private string _tempConfigFilePath;

        protected ILog _log { get; set; }

        public KerberosUtility(ILoggerServices loggerServices)
        {
            // The null-conditional call means a null loggerServices and a null logger both end in
            // the same ArgumentNullException below.
            ILog log = loggerServices?.GetLogger(GetType());
            if (log == null)
            {
                throw new ArgumentNullException($"{nameof(loggerServices)}");
            }
            _log = log;
        }

        public void InitPolicyInfo(string configFilePath)
        {
            _tempConfigFilePath = configFilePath;
        }

        public bool GenerateTicket(string configurationFile, string principal, string password, string testDomain)
        {
            // kinit -S requests a ticket for the named service instead of the default
            // ticket-granting ticket, so testDomain "web01" gives service "HTTP/web01". All three
            // streams are redirected so the password can be written and the output logged without
            // a shell or console window.
            var startInfo = new ProcessStartInfo
            {
                FileName = "kinit",
                ArgumentList =
                {
                    "-S",
                    $"HTTP/{testDomain}",
                    principal,
                },
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            // If InitPolicyInfo was never called, the path is null and the write throws; the
            // failure is logged and false is returned before any process starts, so the finally
            // block below is not reached.
            try
            {
                File.WriteAllText(_tempConfigFilePath, configurationFile);
            }
            catch (Exception e)
            {
                _log.Error($"Unable to write Kerberos config file to path: {_tempConfigFilePath}", e);
                return false;
            }
            // Kerberos Client config
            startInfo.EnvironmentVariables[KerberosConfigEnvironmentVariableName] = _tempConfigFilePath;

            var process = new Process { StartInfo = startInfo };

            try
            {
                process.Start();

                try
                {
                    // The password travels over standard input, not the argument list, and
                    // disposing the writer closes the stream so kinit sees the end of input. A
                    // write failure is only logged at debug level and the run continues.
                    using (var processInput = process.StandardInput)
                    {
                        if (processInput.BaseStream.CanWrite)
                            processInput.WriteLine(password);
                    }
                }
                catch (Exception standardInputException)
                {
                    _log.Debug($"Unable to write password to kinit stdin. Message: {standardInputException.Message}", standardInputException);
                }

                // Both streams are read to the end before waiting, so the logged output is
                // complete.
                var standardOutput = process.StandardOutput.ReadToEnd();
                var standardError = process.StandardError.ReadToEnd();

                _log.Debug($"Output from kinit: {standardOutput}");
                _log.Debug($"Error output from kinit: {standardError}");

                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    var message = $"kinit exited with code: {process.ExitCode}.";
                    _log.Error(message);
                }
                
                return true;
            }
            catch (Exception e)
            {
                _log.Error("Error running kinit", e);
                return false;
            }
            finally
            {
                // Runs on success or exception: the configuration file is removed and the process
                // released, and a failed delete is only logged as a warning.
                try
                {
                    File.Delete(_tempConfigFilePath);
                }
                catch (Exception e)
                {
                    if (_log.IsWarnEnabled)
                        _log.Warn($"Exception deleting Kerberos conf file {_tempConfigFilePath}: {e.Message}", e);
                }
                process.Dispose();
            }
        }

        public void DestroyTicket(string principal, string cacheFilePath)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = "kdestroy",
                UseShellExecute = false,
                CreateNoWindow = true
            };

            // Each option is added only when its value is given; with neither, kdestroy acts on
            // its default cache.
            if (!string.IsNullOrEmpty(principal))
            {
                startInfo.ArgumentList.Add("-p");
                startInfo.ArgumentList.Add(principal);
            }

            if (!string.IsNullOrEmpty(cacheFilePath))
            {
                startInfo.ArgumentList.Add("-c");
                // The prefix marks a file cache, so "tmp/cc1" becomes "FILE:/tmp/cc1".
                startInfo.ArgumentList.Add(KerberosCacheNameFilePrefix + cacheFilePath);
            }

            var process = new Process { StartInfo = startInfo };

            // Failures to start or wait for kdestroy are logged rather than thrown.
            try
            {
                process.Start();
                process.WaitForExit();
            }
            catch (Exception e)
            {
                _log.Error("Error destroying Kerberos ticket", e);
            }
            finally
            {
                process.Dispose();
            }
        }

        public string CreateConfigurationFileString(string realm, string kdcServer)
        {
            // Doubled braces are escapes in the interpolated verbatim string, so %{{uid}} emits
            // %{uid} and the realm block gets literal braces. Realm "CORP.TEST" with kdcServer
            // "kdc1" gives "CORP.TEST = { kdc = kdc1 }" across three lines. DNS lookups are off so
            // the KDC comes from this text, and ticket_lifetime comes from DefaultTicketLife. The
            // result is the text GenerateTicket takes as configurationFile.
            return
                $@"includedir /etc/krb5.conf.d/
[libdefaults]
    dns_lookup_realm = false
    dns_lookup_kdc = false
    rdns = false
    dns_canonicalize_hostname = false
    ticket_lifetime = {DefaultTicketLife}
    forwardable = true
    udp_preference_limit = 0
    permitted_enctypes = aes256-cts-hmac-sha1-96 aes128-cts-hmac-sha1-96
    default_tgs_enctypes = aes256-cts-hmac-sha1-96 aes128-cts-hmac-sha1-96
    default_tkt_enctypes = aes256-cts-hmac-sha1-96 aes128-cts-hmac-sha1-96
    #fallback option if /etc/krb5.conf.d does not specify
    default_ccache_name = KEYRING:persistent:%{{uid}}
[realms]
    {realm} = {{
        kdc = {kdcServer}
    }}";
        }
    }
}
