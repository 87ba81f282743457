/*
 * Runs the Kerberos command-line tools as child processes to get a service ticket for an HTTP test
 * domain, then removes it when the session is disposed. Authenticate first runs klist to see
 * whether a ticket for HTTP/domain@realm is already listed; if so it returns true, and Dispose
 * later leaves tickets alone. Otherwise it writes a temporary krb5.conf, pipes the password to
 * kinit over stdin with KRB5_CONFIG pointing at that file, maps kinit's error text to exception
 * types, and deletes the file. Dispose kills a kinit still held and runs kdestroy for the
 * principal and cache. Every wait goes through WaitOnProcess, which polls every 500 ms and is
 * bounded by both a per-tool limit and a session token that expires 25 seconds after construction.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text;
using System.Threading;
using MivoRia.Agent.Foundation.Object.Processes;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities
{
    /// <summary>
    /// Session to negotiate Kerberos authentication via kinit. 
    /// https://web.mit.edu/kerberos/krb5-current/doc/user/user_commands/kinit.html
    /// </summary>
    internal class KerberosSession : IKerberosSession, IDisposable
    {
        private const string DefaultTicketLife = "1h";
        private const string TicketCacheNamePrefix = "cp_kbc_";
        /// <summary>
        /// The prefix is added only to the cache argument for kdestroy; kinit receives the bare
        /// path.
        /// </summary>
        private const string KerberosCacheNameFilePrefix = "FILE:/";
        private const string KerberosConfigEnvironmentVariableName = "KRB5_CONFIG";
        private const int MaxWaitForKdestroy = 5 * 1000;
        private const int MaxWaitForKlist = 5 * 1000;
        /// <summary>
        /// Also used in the constructor as the limit for the whole session, not just for kinit.
        /// </summary>
        private const int MaxWaitForKinit = 25 * 1000;
        private const int IntervalToCheckProcess = 500;

        private IFileSystem _fileSystem;
        private ILog _log;
        private IProcessFactory _processFactory;
        private string _kerberosPrincipal;
        private string _cacheFilePath;
        private string _tempConfigFilePath;
        /// <summary>
        /// Held in a field so Dispose can kill kinit if Authenticate has not yet cleared it.
        /// </summary>
        private IProcess _kinitProcess;
        /// <summary>
        /// Linked session token that every WaitOnProcess call links to; Dispose replaces it with
        /// CancellationToken.None.
        /// </summary>
        private CancellationToken _cancellationToken;
        /// <summary>
        /// Set by Authenticate; when true, Dispose skips kdestroy so a ticket that existed before
        /// this session is kept.
        /// </summary>
        private bool _hasExistingTicket;

        #region Constructor
        public KerberosSession(ILoggerServices loggerServices, IProcessFactory processFactory, IFileSystem fileSystem, CancellationToken cancellationToken, string kerberosConfigFilepath, string kerberosCacheFilepath = null)
        {
            // A null loggerServices or a null logger from it both raise ArgumentNullException for
            // loggerServices.
            var log = loggerServices?.GetLogger(GetType());
            if (log == null)
            {
                throw new ArgumentNullException(nameof(loggerServices));
            }

            _log = log;
            _processFactory = processFactory ?? throw new ArgumentNullException(nameof(processFactory));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));

            _tempConfigFilePath = kerberosConfigFilepath ?? throw new ArgumentNullException(nameof(kerberosConfigFilepath));
            // Optional; when null, kinit gets no -c argument and kdestroy gets no cache argument.
            _cacheFilePath = kerberosCacheFilepath;

            // The linked source caps the whole session, not just one call, at MaxWaitForKinit from
            // construction, so klist and kinit share that budget as well as their own limits;
            // kdestroy in Dispose is bound only by its own limit.
            var kinitCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            _cancellationToken = kinitCancellationTokenSource.Token;
            kinitCancellationTokenSource.CancelAfter(MaxWaitForKinit);
        }
        #endregion

        #region IKerberosSession
        /// <summary>
        /// Returns true when a ticket already exists or kinit succeeds, and false when the realm or
        /// KDC is null or blank; every other failure is thrown.
        /// </summary>
        public bool Authenticate(IKerberosSessionPolicy kerberosSessionPolicy)
        {
            if (kerberosSessionPolicy == null)
            {
                throw new ArgumentNullException(nameof(kerberosSessionPolicy));
            }

            // Stored so Dispose can pass it to kdestroy with -p, even when the format check below
            // then throws.
            _kerberosPrincipal = kerberosSessionPolicy.Principal;

            //cache these to prevent calling into the poclicy object again after 
            //the writing the config file to disk.
            var password = kerberosSessionPolicy.Password;
            var httpDomain = kerberosSessionPolicy.TestDomain;

            // Extract and stash realm.
            var principalParts = _kerberosPrincipal.Split("@");
            if (principalParts.Length != 2)
            {
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("Encountered invalid Kerberos principal: " + _kerberosPrincipal);
                }

                throw new KerberosAuthenticationException("Invalid Kerberos principal format. Expected format: username@realm");
            }
            var realm = principalParts[1];

            // Check for existing ticket first.
            _hasExistingTicket = HasKerberosTicket(httpDomain, realm);
            // The check runs before anything is written, so with an existing ticket no config file
            // is created and kinit never runs.
            if (_hasExistingTicket)
            {
                _log.Info($"Kerberos ticket already exists for {httpDomain} in realm {realm}. No need to re-authenticate.");
                return true;
            }

            try
            {
                // Argument failures from WriteConfigToDisk become a false result; a failed write
                // arrives as InvalidOperationException and is wrapped again by the last catch.
                WriteConfigToDisk(realm, kerberosSessionPolicy.KDC, _tempConfigFilePath);
            }
            catch (ArgumentNullException argNull)
            {
                _log.Debug("Encountered missing Kerberos argument: " + argNull.Message);
                return false;
            }
            catch (ArgumentOutOfRangeException argOutOfRange)
            {
                _log.Debug("Encountered incorrect Kerberos argument: " + argOutOfRange.Message);
                return false;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Unable to write Kerberos config file to disk", ex);
            }

            // -S asks kinit for a ticket for the service principal HTTP/<domain>; the password is
            // not put on the command line but written to stdin below.
            var psInfo = new ProcessStartInfo
            {
                FileName = "kinit",
                ArgumentList = { "-S", "HTTP/" + httpDomain, _kerberosPrincipal },
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            if (_cacheFilePath != null)
            {
                psInfo.ArgumentList.Add("-c");
                psInfo.ArgumentList.Add(_cacheFilePath);
            }

            // This environment variable tells kinit which krb5.conf file to use.
            psInfo.EnvironmentVariables[KerberosConfigEnvironmentVariableName] = _tempConfigFilePath;

            _kinitProcess = _processFactory.Create();
            _kinitProcess.StartInfo = psInfo;
            // ex2 holds Kerberos exceptions to rethrow unchanged; ex1 holds anything else, which
            // is rethrown wrapped.
            Exception ex1 = null, ex2 = null;
            try
            {
                _kinitProcess.Start();

                try
                {
                    // Disposing the writer closes stdin, so kinit sees end of input after the
                    // single password line.
                    using var sw = _kinitProcess.StandardInput;
                    if (sw.BaseStream.CanWrite)
                    {
                        sw.WriteLine(password);
                    }
                    else
                    {
                        throw new InvalidOperationException("Unable to write password to kinit. Stdin not writeable.");
                    }
                }
                catch(Exception ex)
                {
                    // This InvalidOperationException is caught by the general catch below and ends
                    // up wrapped a second time.
                    throw new InvalidOperationException("Unable to write password to kinit.", ex);
                }

                // A timeout kills kinit and throws KerberosConnectionException, which is kept in
                // ex2.
                if(!WaitOnProcess(_kinitProcess, MaxWaitForKinit))
                {
                    _log.Warn("Kinit wasn't able to finish in time. Terminating kinit process.");
                    SafeProcessKillAndDispose(_kinitProcess);
                    throw new KerberosConnectionException($"Kinit exceeded {MaxWaitForKinit} milliseconds!");
                }

                // Output is read only after the process has exited.
                var stdpsOutput = _kinitProcess.StandardOutput.ReadToEnd();
                var errorpsOutput = _kinitProcess.StandardError.ReadToEnd();

                _log.Debug("Output from kinit: " + stdpsOutput);
                // A non-zero exit is classified by stderr text: unreachable KDC or encryption
                // mismatch means a connection failure; unknown principal, bad password, unknown
                // realm or cache problems mean an authentication failure; anything else becomes
                // InvalidOperationException, which lands in ex1.
                if (_kinitProcess.ExitCode != 0)
                {
                    _log.Debug("Error output from kinit: " + errorpsOutput);
                    if (errorpsOutput.Contains("Cannot contact any KDC") || errorpsOutput.Contains("no supported default etypes") || errorpsOutput.Contains("KDC reply did not match expectations"))
                    {
                        throw new KerberosConnectionException(errorpsOutput);
                    }
                    else if (errorpsOutput.Contains("not found in Kerberos database") || errorpsOutput.Contains("Preauthentication failed") || errorpsOutput.Contains("Password incorrect")
                        || errorpsOutput.Contains("No KDC found for requested realm") || errorpsOutput.Contains("Cannot find KDC") || errorpsOutput.Contains("Credentials cache file")
                        || errorpsOutput.Contains("Cannot read password while getting initial credentials"))
                    {
                        throw new KerberosAuthenticationException(errorpsOutput);
                    }
                    else
                    {
                        throw new InvalidOperationException("Unexpected kinit error output: " + errorpsOutput);
                    }
                }

                // Returning here still runs the finally block, so the config file is deleted and
                // kinit disposed on success too.
                return true;
            }
            catch(KerberosConnectionException ex)
            {
                ex2 = ex;
            }
            catch(KerberosAuthenticationException ex)
            {
                ex2 = ex;
            }
            catch(Exception ex)
            {
                ex1 = ex;
                _log.Error("Error executing kinit command: " + ex.Message, ex);
            }
            finally
            {
                // Delete temp config file.
                try
                {
                    // Reached after every kinit attempt, successful or not; delete failures are
                    // only logged.
                    _fileSystem.File.Delete(_tempConfigFilePath);
                }
                catch(Exception ex)
                {
                    if(_log.IsWarnEnabled)
                    {
                        _log.Warn($"Exception deleting Kerberos conf file {_tempConfigFilePath}: {ex.Message}", ex);
                    }
                }

                // Clearing the field makes the kill in Dispose a no-op once Authenticate is done.
                _kinitProcess?.Dispose();
                _kinitProcess = null;
            }

            if (ex2 != null) throw ex2;  //Rethrow, otherwise they're just regular exceptions caught by the above catch.
            if (ex1 != null) throw new InvalidOperationException("Error executing kinit command", ex1);

            return false;
        }
        #endregion

        #region IDisposable
        private bool disposedValue;
        public void Dispose()
        {
            if (!disposedValue)
            {
                // Set first so any later call to Dispose does nothing.
                disposedValue = true;
                // The session token may already be cancelled 25 seconds after construction, which
                // would make WaitOnProcess return false at once and kill kdestroy before it runs.
                _cancellationToken = CancellationToken.None;

                SafeProcessKillAndDispose(_kinitProcess);

                // Very important that we do not destroy kerberos ticket for the domain we're testing
                // if there was a pre-existing ticket before running our monitor test.
                if (_hasExistingTicket)
                {
                    _log.Info("using pre-existing Kerberos ticket for the test domain. No need to destroy it.");
                    return;
                }

                // Destroy Kerberos ticket.
                var psInfo = new ProcessStartInfo
                {
                    FileName = "kdestroy",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };

                // When Authenticate never ran, no principal is passed, and kdestroy acts on its
                // default cache.
                if(!string.IsNullOrEmpty(_kerberosPrincipal))
                {
                    psInfo.ArgumentList.Add("-p");
                    psInfo.ArgumentList.Add(_kerberosPrincipal);
                }

                if(!string.IsNullOrEmpty(_cacheFilePath))
                {
                    psInfo.ArgumentList.Add("-c");
                    psInfo.ArgumentList.Add(KerberosCacheNameFilePrefix + _cacheFilePath);
                }

                // Failures here are logged and never thrown out of Dispose; the exit code is
                // logged but not checked.
                var process = _processFactory.Create();
                process.StartInfo = psInfo;
                try
                {
                    process.Start();
                    var completed = WaitOnProcess(process, MaxWaitForKdestroy);
                    if(completed)
                    {
                        _log.Info($"kdestroy exited with code: {process.ExitCode}.");
                    }
                    else
                    {
                        _log.Debug("kdestroy wasn't able to finish in time. Terminating kdestroy process.");
                        SafeProcessKillAndDispose(process);
                    }
                }
                catch(Exception ex)
                {
                    _log.Error("Error destroying Kerberos ticket", ex);
                }
                finally
                {
                    process.Dispose();
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// klist runs with no arguments, so it lists the default credentials cache; a non-zero
        /// exit, such as when no cache exists, counts as no ticket.
        /// </summary>
        private bool HasKerberosTicket(string domain, string realm)
        {
            var psInfo = new ProcessStartInfo
            {
                FileName = "klist",
                Arguments = "",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            var process = _processFactory.Create();
            process.StartInfo = psInfo;

            try
            {
                process.Start();
                var expectedPrincipal = "HTTP/" + domain + "@" + realm;

                if (!WaitOnProcess(process, MaxWaitForKlist))
                {
                    _log.Warn("klist wasn't able to finish in time. Terminating klist process.");
                    SafeProcessKillAndDispose(process);
                    // This timeout exception, like every other error in this method, is caught
                    // below and rethrown as InvalidOperationException.
                    throw new KerberosAuthenticationException($"klist exceeded {MaxWaitForKlist} milliseconds!");
                }

                var stdout = process.StandardOutput.ReadToEnd();
                var stderr = process.StandardError.ReadToEnd();
                
                if (process.ExitCode != 0)
                {
                    _log.Debug("Error output from klist: " + stderr);
                    return false;
                }

                return stdout.Contains(expectedPrincipal, StringComparison.OrdinalIgnoreCase);
            }
            catch(Exception ex)
            {
                throw new InvalidOperationException("Error checking for existing Kerberos ticket", ex);
            }
        }

        /// <summary>
        /// Null realm or KDC throws ArgumentNullException and blank ones throw
        /// ArgumentOutOfRangeException, which Authenticate turns into false; a null or blank path
        /// throws ArgumentNullException.
        /// </summary>
        private void WriteConfigToDisk(string realm, string kdcServer, string filePath)
        {
            if (realm == null) throw new ArgumentNullException(nameof(realm));
            if (string.IsNullOrWhiteSpace(realm)) throw new ArgumentOutOfRangeException(nameof(realm));
            if (kdcServer == null) throw new ArgumentNullException(nameof(kdcServer));
            if (string.IsNullOrWhiteSpace(kdcServer)) throw new ArgumentOutOfRangeException(nameof(kdcServer));
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentNullException(nameof(filePath));

            var sb = new StringBuilder();
            // System config snippets are included first, and the settings below are written after
            // them.
            sb.AppendLine("includedir /etc/krb5.conf.d/");
            sb.AppendLine("[libdefaults]");
            // With DNS lookups for realm and KDC turned off, the realm block at the end is where
            // the KDC host comes from.
            sb.AppendLine("    dns_lookup_realm = false");
            sb.AppendLine("    dns_lookup_kdc = false");
            sb.AppendLine("    rdns = false");
            sb.AppendLine("    dns_canonicalize_hostname = false");
            sb.AppendLine("    ticket_lifetime = 1h");
            sb.AppendLine("    forwardable = true");
            sb.AppendLine("    udp_preference_limit = 0");
            // Only the two AES SHA-1 types are allowed; a KDC without them tends to produce the
            // "no supported default etypes" error that Authenticate maps to a connection failure.
            sb.AppendLine("    permitted_enctypes = aes256-cts-hmac-sha1-96 aes128-cts-hmac-sha1-96");
            sb.AppendLine("    default_tgs_enctypes = aes256-cts-hmac-sha1-96 aes128-cts-hmac-sha1-96");
            sb.AppendLine("    default_tkt_enctypes = aes256-cts-hmac-sha1-96 aes128-cts-hmac-sha1-96");
            sb.AppendLine("    #fallback option if /etc/krb5.conf.d does not specify");
            sb.AppendLine("    default_ccache_name = KEYRING:persistent:%{uid}");
            sb.AppendLine("[realms]");
            // Doubled braces give literal braces, so realm "EXAMPLE.COM" and KDC
            // "kdc1.example.com" produce "EXAMPLE.COM = {", "kdc = kdc1.example.com" and "}".
            sb.AppendLine($"    {realm} = {{");
            sb.AppendLine($"        kdc = {kdcServer}");
            sb.AppendLine("    }");
            try
            {
                _fileSystem.File.WriteAllText(filePath, sb.ToString());
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Unable to write Kerberos config file to filePath: " + filePath, ex);
            }
        }

        /// <summary>
        /// Returns false whenever the linked token has been cancelled, even if the process exited
        /// at the same moment; with 20 seconds of the session budget already used, a 25-second
        /// kinit wait ends after about 5 seconds.
        /// </summary>
        private bool WaitOnProcess(IProcess process, int maxWait)
        {
            var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken);
            var cancellationToken = timeoutCancellationTokenSource.Token;
            timeoutCancellationTokenSource.CancelAfter(maxWait);

            while (!cancellationToken.IsCancellationRequested && !SafeProcessHasExited(process)) 
            {
                // Each pass blocks at most 500 ms, so cancellation is noticed within about half a
                // second.
                process.WaitForExit(IntervalToCheckProcess);
            }

            if(cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null process or an exception from HasExited counts as exited, which ends the wait loop
        /// instead of spinning.
        /// </summary>
        private bool SafeProcessHasExited(IProcess process)
        {
            var exited = true;
            try
            {
                exited = process != null ? process.HasExited : true;
            }
            catch(Exception)
            {
            }

            return exited;
        }

        /// <summary>
        /// Kill errors, such as for a process that has already exited, are ignored so the process
        /// is still disposed.
        /// </summary>
        private void SafeProcessKillAndDispose(IProcess process)
        {
            try
            {
                if (process != null)
                {
                    process.Kill();
                }
            }
            catch (Exception)
            {
            }

            process?.Dispose();
        }
        #endregion
    }
}
