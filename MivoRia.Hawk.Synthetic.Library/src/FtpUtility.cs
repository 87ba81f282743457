/*
 * Runs a synthetic FTP, FTPS or SFTP probe described by a SyntheticNodeTest and records the
 * outcome and per-step timings in an FtpData. The public Ftp entry checks the URL, resolves the
 * host through DNS, picks credentials, rebuilds the URL around the resolved IP address and hands
 * off to a private Ftp. That method runs upload, get-file-size, download and delete in that fixed
 * order, each only when its flag is set and no earlier step recorded an error. Each step
 * dispatches on the request object, either an FtpWebRequest for ftp/ftps or an SftpRequest
 * wrapping a connected SftpClient for sftp. Failures are turned into AvailableFtpErrorCode values
 * by the Convert methods rather than thrown, and the buffer size, download cap and timeouts are
 * static fields shared by every probe in the process, set through the config parameters that
 * AddParameters registers.
 */
using System;
using System.IO;
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Data;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Renci.SshNet;
using Renci.SshNet.Common;
using System.Text.RegularExpressions;
using Renci.SshNet.Sftp;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Hawk.Synthetic.Library
{
    public static class FtpUtility
    {
        #region Members/properties/constructors

        /// <summary>
        /// Pairs a connected SftpClient with the remote path that the SFTP step methods act on, so
        /// one object can travel through the same object-typed request slot that an FtpWebRequest
        /// uses.
        /// </summary>
        private class SftpRequest
        {
            public SftpClient Client { get; private set; }
            /// <summary>
            /// Holds the URL path without its leading slash, as built by CreateSftpRequest.
            /// </summary>
            public string RemoteFilePath { get; private set; }

            public SftpRequest(SftpClient client, string remotePath)
            {
                Client = client;
                RemoteFilePath = remotePath;
            }
        }

        private const string AnonymousUsername = "anonymous";
        private const string AnonymousPassword = "anonymous@monitor-agent.example";

        /// <summary>
        /// Name under which the read buffer size is registered; its value ends up in _bufferSize
        /// and sizes the buffer each download step reads into.
        /// </summary>
        private const string ParameterBufferSize = "FtpBufferSize";
        private const string ParameterBufferSizeDescription = "Specifies the fixed buffer size used for FTP download data.";
        private static readonly ConfigParameterIntegerLimits ParameterBufferSizeLimits = new ConfigParameterIntegerLimits(4096L, 1024L, 65535L);

        /// <summary>
        /// Name of the cap on bytes kept from a download; it also sizes the MemoryStream that is
        /// allocated up front for every download.
        /// </summary>
        private const string ParameterMaxDownloadBytes = "FtpMaxDownloadBytes";
        private const string ParameterMaxDownloadBytesDescription = "Specifies the max-#-of-bytes to download for an FTP 'download' action.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxDownloadBytesLimits = new ConfigParameterIntegerLimits(5000000L, 1000000L, 100000000L);

        /// <summary>
        /// The value behind this name also serves as the operation timeout of both delete steps,
        /// not only of get-file-size.
        /// </summary>
        private const string ParameterGetFileSizeTimeoutMSec = "FtpGetFileSizeTimeoutMSec";
        private const string ParameterGetFileSizeTimeoutMSecDescription = "Specifies the #-of-msec before timing-out of an FTP 'get-file-size' action.";
        private static readonly ConfigParameterIntegerLimits ParameterGetFileSizeTimeoutMSecLimits = new ConfigParameterIntegerLimits(30000L, 2500L, 30000L);

        private const string ParameterDownloadTimeoutMSec = "FtpDownloadTimeoutMSec";
        private const string ParameterDownloadTimeoutMSecDescription = "Specifies the #-of-msec before timing-out of an FTP 'download' action.";
        private static readonly ConfigParameterIntegerLimits ParameterDownloadTimeoutMSecLimits = new ConfigParameterIntegerLimits(30000L, 10000L, 60000L);

        private const string ParameterUploadTimeoutMSec = "FtpUploadTimeoutMSec";
        private const string ParameterUploadTimeoutMSecDescription = "Specifies the #-of-msec before timing-out of an FTP 'upload' action.";
        private static readonly ConfigParameterIntegerLimits ParameterUploadTimeoutMSecLimits = new ConfigParameterIntegerLimits(30000L, 10000L, 60000L);

        /// <summary>
        /// Values are FTP reply codes, so the integer pulled from a WebException message can be
        /// cast straight to this enum; any other number falls to the default branch of the switch.
        /// </summary>
        private enum FtpErrorCode
        {
            None = 0, NotLoggedIn = 530, FileUnavailable = 550, StorageAllocationExceeded = 552, IllegalFileName = 553
        };

        /// <summary>
        /// Tells the conversion methods which step failed so they can pick a step-specific error
        /// code; None stands for failures outside any step, such as connecting or logging in.
        /// </summary>
        private enum Action
        {
            None, UploadFile, GetFileSize, DownloadFile, DeleteFile
        };

        // ReSharper disable once InconsistentNaming
        public enum FtpScheme
        {
            /// <summary>
            /// Member names are lower case to match the scheme text of a Uri, which the public Ftp
            /// entry parses into this enum.
            /// </summary>
            ftp, ftps, sftp
        };

        /// <summary>
        /// Captures the number inside the parentheses after "error:" in a WebException message, for
        /// example 550 from "...error: (550) File unavailable".
        /// </summary>
        private static readonly Regex RegexFtpError = new Regex(@"error:\s+\((\d+)\)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// These fields start at each limit's DefaultInt and are overwritten only when the matching
        /// config parameter fires OnSetValue; being static, a change applies to every probe that
        /// starts afterwards.
        /// </summary>
        private static int _bufferSize = ParameterBufferSizeLimits.DefaultInt;
        private static int _downloadTimeoutMSec = ParameterDownloadTimeoutMSecLimits.DefaultInt;
        private static int _getFileSizeTimeoutMSec = ParameterGetFileSizeTimeoutMSecLimits.DefaultInt;
        private static int _maxDownloadBytes = ParameterMaxDownloadBytesLimits.DefaultInt;
        private static int _uploadTimeoutMSec = ParameterUploadTimeoutMSecLimits.DefaultInt;

        // ReSharper disable once InconsistentNaming
        private static readonly EnglishStringRandomizeParameter RandomizeUploadBuffer48Bytes = new EnglishStringRandomizeParameter("UploadBuffer48Bytes", RandomizeStringCase.MixedCase, 48);

        public static int BufferSize { get { return _bufferSize; } }
        public static int DownloadTimeoutMSec { get { return _downloadTimeoutMSec; } }
        public static int GetFileSizeTimeoutMSec { get { return _getFileSizeTimeoutMSec; } }
        /// <summary>
        /// Read from the node configuration job on every access, so a change there is seen by the
        /// next upload size check or download loop.
        /// </summary>
        public static bool IgnoreFileSizeLimits
        {
            get { return SyntheticNodeConfigurationJob.IsEnabledForIgnoreFileSizeLimits; }
        }
        public static int MaxDownloadBytes { get { return _maxDownloadBytes; } }
        public static int UploadTimeoutMSec { get { return _uploadTimeoutMSec; } }

        static FtpUtility()
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertificatePolicy;
        }

        public static bool AcceptAllCertificatePolicy(object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        #endregion Members/properties/constructors

        #region Parameters

        /// <summary>
        /// Registers the five FTP settings and hooks each to a handler that copies the parameter's
        /// integer value into the matching static field; until a value is set, the defaults from
        /// the limit objects stay in effect.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter param;

            param = new ConfigParameter(ParameterMaxDownloadBytes, ParameterMaxDownloadBytesDescription, ParameterMaxDownloadBytesLimits);
            param.OnSetValue += param_OnSetValueMaxDownloadBytes;
            parameters.Add(param);

            param = new ConfigParameter(ParameterGetFileSizeTimeoutMSec, ParameterGetFileSizeTimeoutMSecDescription, ParameterGetFileSizeTimeoutMSecLimits);
            param.OnSetValue += param_OnSetValueGetFileSizeTimeoutMSec;
            parameters.Add(param);

            param = new ConfigParameter(ParameterBufferSize, ParameterBufferSizeDescription, ParameterBufferSizeLimits);
            param.OnSetValue += param_OnSetValueBufferSize;
            parameters.Add(param);

            param = new ConfigParameter(ParameterDownloadTimeoutMSec, ParameterDownloadTimeoutMSecDescription, ParameterDownloadTimeoutMSecLimits);
            param.OnSetValue += param_OnSetValueDownloadTimeoutMSec;
            parameters.Add(param);

            param = new ConfigParameter(ParameterUploadTimeoutMSec, ParameterUploadTimeoutMSecDescription, ParameterUploadTimeoutMSecLimits);
            param.OnSetValue += param_OnSetValueUploadTimeoutMSec;
            parameters.Add(param);
        }

        /// <summary>
        /// Each of these handlers casts the sender to ConfigParameter, so they must only be
        /// attached to ConfigParameter instances, as AddParameters does.
        /// </summary>
        private static void param_OnSetValueMaxDownloadBytes(object sender, EventArgs e)
        {
            _maxDownloadBytes = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueGetFileSizeTimeoutMSec(object sender, EventArgs e)
        {
            _getFileSizeTimeoutMSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueBufferSize(object sender, EventArgs e)
        {
            _bufferSize = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueDownloadTimeoutMSec(object sender, EventArgs e)
        {
            _downloadTimeoutMSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueUploadTimeoutMSec(object sender, EventArgs e)
        {
            _uploadTimeoutMSec = ((ConfigParameter)sender).ValueInt;
        }

        /// <summary>
        /// Chooses the wider limit set when file size limits are ignored; a request above that
        /// set's MaxInt is pinned to MaxInt, and anything else goes through the limit set's own
        /// Validate.
        /// </summary>
        public static int ValidateFtpUploadSize(int ftpUploadSize)
        {
            var size = 0;

            var ftpTestUploadFileSizeLimits = IgnoreFileSizeLimits
                ? SyntheticNodeTest.FtpTestUploadFileSizeLimitsForIgnoreFileSizeLimits
                : SyntheticNodeTest.FtpTestUploadFileSizeLimits;

            if (ftpUploadSize > ftpTestUploadFileSizeLimits.MaxInt)
            {
                size = ftpTestUploadFileSizeLimits.MaxInt;
            }
            else
            {
                size = ftpTestUploadFileSizeLimits.Validate(ftpUploadSize);
            }

            return size;
        }

        #endregion Parameters

        #region Ftp

        /// <summary>
        /// Public entry point for one FTP test, and it does not throw: every failure is recorded in
        /// the returned FtpData's ErrorCode, with Name holding the URL that was tested.
        /// </summary>
        public static FtpData Ftp(SyntheticNodeTest test, Logger log)
        {
            // Started at once so the whole call, DNS included, can be measured when the step
            // timings alone would not show the span.
            StopWatch spanWatch = new StopWatch(true);
            // Becomes true only once the transfer steps are entered, which restricts the span
            // correction in the finally block to calls that reached them.
            bool isWatchStarted = false;

            FtpData data = new FtpData();

            string url = test.Url ?? string.Empty;
            FtpScheme ftpScheme = FtpScheme.ftp;
            // Converts the per-test override from seconds to milliseconds, so 45 becomes 45000
            // while zero or a negative value becomes 0, which each step reads as "use the
            // configured timeout".
            int timeoutMSecOverride = Math.Max(0, test.MaxStepRuntimeSecOverride * 1000);
            // Sizes the upload before any network work, so an oversized request is already clamped
            // by the time UploadFile builds its data.
            var uploadFileSize = ValidateFtpUploadSize(test.FtpTestUploadFileSize);

            try
            {
                data.Name = url;

                Uri ftpUrl;
                // Both conditions must hold: the URL must be absolute and its scheme must be one
                // of ftp, ftps or sftp; anything else is reported as InvalidUrl.
                if (Uri.TryCreate(url, UriKind.Absolute, out ftpUrl) && EnumUtility.TryParse(ftpUrl.Scheme, ref ftpScheme))
                {
                    string host = ftpUrl.Host;
                    int port = ftpUrl.Port;
                    string path = ftpUrl.PathAndQuery ?? string.Empty;

                    if (path.Length >= 1)
                    {
                        // Replaces the raw input with a normalized form that still carries the
                        // host name and leaves out the scheme's default port.
                        data.Name = GetFtpUrl(ftpScheme, host, port, path);

                        IPAddress hostIP;
                        // DNS runs only for a host name; for a literal IP address no lookup
                        // happens and DnsTimeMSec and Address stay unset.
                        if (!IPAddress.TryParse(host, out hostIP))
                        {
                            StopWatch watch = new StopWatch(true);
                            try
                            {
                                // Takes the first resolved address; an empty address list throws
                                // here and is recorded as DnsLookupFailed just like a failed
                                // lookup.
                                hostIP = Dns.GetHostEntry(host).AddressList[0];
                                data.Address = hostIP;
                            }
                            catch (Exception)
                            {
                                data.ErrorCode = AvailableFtpErrorCode.DnsLookupFailed;
                            }
                            finally
                            {
                                // Records DNS time whether or not the lookup succeeded.
                                data.DnsTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                            }
                        }

                        // Goes on only if DNS did not fail, because hostIP is unusable after a
                        // failed lookup.
                        if (data.ErrorCode == AvailableFtpErrorCode.Success)
                        {
                            string username;
                            string password;
                            // With the Anonymous flag the test's stored credentials are never read
                            // or decrypted; the fixed anonymous pair is used instead.
                            if (!test.HasFtpTestFlag(AvailableFtpTestFlag.Anonymous))
                            {
                                username = test.AuthenticationUserName;
                                password = test.DecryptPassword();
                            }
                            else
                            {
                                username = AnonymousUsername;
                                password = AnonymousPassword;
                            }

                            // Points the request at the resolved IP rather than the host name so
                            // the connection does not trigger a second DNS lookup; IPv6 addresses
                            // are wrapped in brackets so the string parses as a URI host.
                            string ftpUrlString = GetFtpUrl(ftpScheme, hostIP.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + hostIP + "]" : hostIP.ToString(), port, path);

                            if (Uri.TryCreate(ftpUrlString, UriKind.Absolute, out ftpUrl))
                            {
                                isWatchStarted = true;
                                // The private overload fills data in place, adding per-step
                                // timings, sizes, downloaded text and the error code.
                                Ftp(data, test.FtpTestBitFlags, ftpScheme, ftpUrl, username, password, test.HasFtpTestFlag(AvailableFtpTestFlag.Passive), uploadFileSize, log, timeoutMSecOverride);

                                if (log != null && log.AllowDebug && (data.DownloadData != null))
                                {
                                    // note - some 'DownloadData' responses are in non-ASCII, so I am only going to log the first-10K
                                    log.Debug("FtpUtility.ftp:\r\n<< DOWNLOAD-DATA (1st-10K) >>\r\n{0}", data.DownloadData.Substring(0, Math.Min(10000, data.DownloadData.Length)));
                                }
                            }
                            else
                            {
                                data.ErrorCode = AvailableFtpErrorCode.InvalidUrl;
                            }
                        }
                    }
                    else
                    {
                        data.ErrorCode = AvailableFtpErrorCode.PathMissing;
                    }
                }
                else
                {
                    data.ErrorCode = AvailableFtpErrorCode.InvalidUrl;
                }
            }
            catch (Exception ex)
            {
                // Anything escaping the steps, including a failure while building credentials,
                // lands here; the steps catch their own errors, so this mainly covers URL and
                // credential handling.
                data.ErrorCode = AvailableFtpErrorCode.UnhandledException;

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.ftp:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, url, ex.Message);
                }
            }
            finally
            {
                // The span is first taken as the sum of the recorded step timings.
                data.SpanMSec = data.SpanMSecFromTimings;

                // When the step timings add nothing beyond DNS, for example because the first step
                // failed before recording a time, the measured wall-clock span replaces the sum.
                if (isWatchStarted && (data.DnsTimeMSecNormalized == data.SpanMSec))
                {
                    // we try to discover OS-latency - to never have a DNS-lookup + F-t-p metrics violate a 97% rule
                    data.SpanMSec = BaseWaterfallMetric.GetTimingMSec(spanWatch.Stop(false));
                }
            }

            return data;
        }

        #endregion Ftp

        public static string GetFtpUrl(FtpScheme ftpScheme, string host, int port, string path)
        {
            // ReSharper disable once RedundantStringFormatCall
            string portPart = (port == 0) || ((-1) == port) || ((ftpScheme == FtpScheme.ftp) && (port == 21)) || ((ftpScheme == FtpScheme.ftps) && (port == 990)) || ((ftpScheme == FtpScheme.sftp) && (port == 22))
                ? string.Empty
                : string.Format(CultureInfo.InvariantCulture, ":{0}", port);

            string ftpUrl = string.Format(CultureInfo.InvariantCulture, "{0}://{1}{2}{3}", ftpScheme == FtpScheme.ftps ? FtpScheme.ftp : ftpScheme, host, portPart, path);

            return ftpUrl;
        }

        /// <summary>
        /// Runs the selected steps in order upload, get-file-size, download, delete against one
        /// request object; every step after upload is skipped once ftpData.HasError is set, so the
        /// first failing step decides the error code.
        /// </summary>
        private static void Ftp(FtpData ftpData, int ftpTestBitFlags, FtpScheme ftpScheme, Uri ftpUrl, string userName, string password, bool usePassive, int uploadFileSize, Logger log, int timeoutMSecOverride)
        {
            StopWatch watch = new StopWatch();
            object req = null;
            bool reqNeedsClosed = false;
            // Counts successful steps; for non-SFTP it tells later steps that the current request
            // has already been used and must be replaced.
            var actionsPassed = 0;

            // Only ftps turns on TLS; the ftp and sftp schemes both leave it off.
            var useSSL = ftpScheme == FtpScheme.ftps;

            var isSFTP = ftpScheme == FtpScheme.sftp;

            NetworkCredential cred = new NetworkCredential(userName, password);

            try
            {
                // Creation can throw, for example an SFTP connect or login failure, which the
                // catch blocks below map with Action.None.
                req = CreateRequest(ftpScheme, ftpUrl, cred, usePassive, useSSL);


                    // The upload dispatcher runs only when the flag is set, because && stops
                    // evaluation before UploadFile is called.
                    if (SyntheticNodeTest.HasFtpTestFlag(ftpTestBitFlags, AvailableFtpTestFlag.UploadFile) &&
                        UploadFile(req, ftpData, log, ref reqNeedsClosed, watch, uploadFileSize, timeoutMSecOverride))
                    {
                        actionsPassed++;
                    }

                    if (!ftpData.HasError && SyntheticNodeTest.HasFtpTestFlag(ftpTestBitFlags, AvailableFtpTestFlag.GetFileSize))
                    {
                        // reqNeedsClosed is set when the previous step's FTP reply was a closing
                        // code (226 or 221), meaning the current request cannot carry another
                        // command.
                        if (reqNeedsClosed)
                        {
                            // Need to close this down
                            req = CreateRequest(ftpScheme, ftpUrl, cred, usePassive, useSSL);
                        }

                        if (GetFileSize(req, ftpData, log, ref reqNeedsClosed, watch))
                        {
                            actionsPassed++;
                        }
                    }

                    if (!ftpData.HasError && SyntheticNodeTest.HasFtpTestFlag(ftpTestBitFlags, AvailableFtpTestFlag.DownloadFile))
                    {
                        // For FTP a download always gets a fresh request once an earlier step ran,
                        // since an FtpWebRequest carries one command; SFTP keeps its connected
                        // client and path.
                        if (!isSFTP && (reqNeedsClosed || (actionsPassed > 0)))
                        {
                            // Need to close this down (we re-create request on a download unless this is SFTP in which case
                            // we just re-use the existing request)
                            req = CreateRequest(ftpScheme, ftpUrl, cred, usePassive, useSSL);
                        }

                        if (DownloadFile(req, ftpData, log, ref reqNeedsClosed, watch, timeoutMSecOverride))
                        {
                            actionsPassed++;
                            // After a successful FTP download the request is spent, so a following
                            // delete must create a new one; SFTP keeps using its connection.
                            reqNeedsClosed = !isSFTP;
                        }
                    }

                    if (!ftpData.HasError && SyntheticNodeTest.HasFtpTestFlag(ftpTestBitFlags, AvailableFtpTestFlag.DeleteFile))
                    {
                        // Recreates the request for FTP after any successful earlier step, and for
                        // either protocol when the flag above says so.
                        if (reqNeedsClosed || (!isSFTP && (actionsPassed > 0)))
                        {
                            // Need to close this down
                            req = CreateRequest(ftpScheme, ftpUrl, cred, usePassive, useSSL);
                        }

                        if (DeleteFile(req, ftpData, log, ref reqNeedsClosed, watch))
                        {
                            actionsPassed++;
                        }
                    }
            }
            catch (SshException ex)
            {
                // Reached mostly when connecting or logging in for SFTP fails during request
                // creation; Action.None maps these to connection-level codes.
                ftpData.ErrorCode = ConvertSshExceptionToErrorCode(Action.None, ex, log);

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.Ftp:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, ftpData.Name, ex.Message);
                }
            }
            catch (Exception ex)
            {
                ftpData.ErrorCode = AvailableFtpErrorCode.UnhandledException;

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.Ftp:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, ftpData.Name, ex.Message);
                }
            }
            finally
            {
                // Runs on every path so the SFTP connection opened by CreateSftpRequest is shut
                // down even after an exception.
                CloseRequest(ref req);
            }
        }

        /// <summary>
        /// Takes the request by reference so the caller's variable is set to null after closing.
        /// </summary>
        private static void CloseRequest(ref object req)
        {
            // An SftpRequest is disconnected and its client disposed; any other request is
            // disposed only if it implements IDisposable.
            var sftpReq = req as SftpRequest;

            if (sftpReq != null)
            {
                sftpReq.Client.Disconnect();
                sftpReq.Client.Dispose();
            }

            var disposeReq = req as IDisposable;

            if (disposeReq != null)
            {
                disposeReq.Dispose();
            }

            req = null;
        }


        /// <summary>
        /// Picks the request kind by scheme: FtpWebRequest for ftp and ftps, a connected
        /// SftpRequest for sftp.
        /// </summary>
        private static object CreateRequest(FtpScheme ftpScheme, Uri ftpUrl, NetworkCredential cred,
            bool usePassive, bool useSSL)
        {
            object request;

            if (ftpScheme != FtpScheme.sftp)
            {
                request = CreateRequest(ftpUrl, cred, usePassive, useSSL);
            }
            else
            {
                request = CreateSftpRequest(ftpUrl, cred);
            }

            return request;
        }




        #region F-t-p-W-e-b-R-e-q-u-e-s-t

        /// <summary>
        /// Builds a single-use FTP request; the method and timeouts are set later by the step that
        /// uses it.
        /// </summary>
        private static FtpWebRequest CreateRequest(Uri ftpUrl, NetworkCredential cred, bool usePassive, bool useSSL)
        {
            FtpWebRequest req = (FtpWebRequest)WebRequest.Create(ftpUrl);
            req.Credentials = cred;
            // Closes the control connection after the command, so each new request starts its own
            // login.
            req.KeepAlive = false;
            // Binary mode keeps the transferred byte count equal to the file's real size.
            req.UseBinary = true;
            req.UsePassive = usePassive;
            req.EnableSsl = useSSL;

            return req;
        }

        #endregion F-t-p-W-e-b-R-e-q-u-e-s-t

        #region S-f-t-p-R-e-q-u-e-s-t

        /// <summary>
        /// Connects right away, so connection and authentication errors surface here rather than in
        /// the first step.
        /// </summary>
        private static SftpRequest CreateSftpRequest(Uri ftpUrl, NetworkCredential cred)
        {
            try
            {
                var port = ftpUrl.Port;

                // Uri.Port is -1 for an sftp URL without a port, in which case the SftpClient
                // constructor without a port is used and the library's default SSH port applies.
                SftpClient client = port > 0
                    ? new SftpClient(ftpUrl.Host, port, cred.UserName, cred.Password)
                    : new SftpClient(ftpUrl.Host, cred.UserName, cred.Password);

                client.Connect();

                // Drops the leading slash of the path, so "/dir/f.txt" becomes "dir/f.txt".
                return new SftpRequest(client, ftpUrl.AbsolutePath.Substring(1));
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // Re-throws socket failures as an SshException subtype so the caller's
                // SshException catch maps them to ConnectionFailed instead of UnhandledException.
                throw new SshConnectionException("Unable to connect to remote host", ex);
            }
        }

        #endregion S-f-t-p-R-e-q-u-e-s-t

        #region UploadFile

        /// <summary>
        /// Builds one random line and works out how many copies of it make up the upload, rounding
        /// the requested size to a whole number of lines.
        /// </summary>
        private static void MakeRandomUploadBuffer(int uploadFileSize, out int countIterations, out int actualUploadFileSize, out byte[] uploadBuffer50Bytes)
        {
            // When the random string is 48 ASCII characters, adding CRLF makes a 50-byte line.
            string randomLine = RandomizeUtility.RandomString(RandomizeUploadBuffer48Bytes) + "\r\n";

            uploadBuffer50Bytes = Encoding.ASCII.GetBytes(randomLine);

            // round the upload-file-size to the closest buffer-size
            countIterations = (int)Math.Round((double)uploadFileSize / uploadBuffer50Bytes.Length);
            actualUploadFileSize = countIterations * uploadBuffer50Bytes.Length;
        }

        /// <summary>
        /// Dispatches on the request's runtime type; an object that is neither kind returns false
        /// without touching ftpData.
        /// </summary>
        private static bool UploadFile(object req, FtpData ftpData, Logger log, ref bool isClosed, StopWatch watch, int uploadFileSize, int timeoutMSecOverride)
        {
            var ftpReq = req as FtpWebRequest;

            if (ftpReq != null)
            {
                return UploadFile(ftpData, ftpReq, log, ref isClosed, watch, uploadFileSize, timeoutMSecOverride);
            }

            var sftpRequest = req as SftpRequest;

            // Only the FTP overload takes isClosed, so for SFTP the caller's close flag is never
            // changed by this step.
            return sftpRequest != null && UploadFile(ftpData, sftpRequest, log, watch, uploadFileSize, timeoutMSecOverride);
        }

        /// <summary>
        /// SFTP upload: fills a memory stream with the repeated random line, then sends it to the
        /// remote path in one call to the client.
        /// </summary>
        private static bool UploadFile(FtpData ftpData, SftpRequest req, Logger log, StopWatch watch, int uploadFileSize, int timeoutMSecOverride)
        {
            SftpClient sftpClient = req.Client;

            Stream stream = null;

            string filePath = req.RemoteFilePath;

            // A positive per-test override wins over the configured upload timeout; the same rule
            // applies to download.
            var timeout = timeoutMSecOverride > 0 ? timeoutMSecOverride : UploadTimeoutMSec;

            try
            {
                int countIterations;
                int actualUploadFileSize;
                byte[] uploadBuffer50Bytes;

                // The same random line is repeated for the whole file, so the content varies
                // between runs but not within one file.
                MakeRandomUploadBuffer(uploadFileSize, out countIterations, out actualUploadFileSize, out uploadBuffer50Bytes);

                // Sets the client's timeout for each SFTP operation; the chunked timeout check
                // covers only the buffer-filling loop.
                sftpClient.OperationTimeout = new TimeSpan(0, 0, 0, 0, timeout);

                // Capacity is set to the exact final size, so the stream does not grow while being
                // filled.
                using (stream = new MemoryStream(actualUploadFileSize))
                {
                    for (int i = 0; i < countIterations; ++i)
                    {
                        CheckIfFtpTestTimedOut(timeout, watch);
                        stream.Write(uploadBuffer50Bytes, 0, uploadBuffer50Bytes.Length);
                    }

                    // Rewinds so the upload reads the stream from its first byte.
                    stream.Seek(0, SeekOrigin.Begin);

                    // Timing starts only after the data is built, so only the network transfer is
                    // measured.
                    watch.Start();

                    sftpClient.UploadFile(stream, filePath, null);

                    stream.Close();
                }

                stream = null;

                ftpData.UploadFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                // Reaching this line means UploadFile returned without throwing, which is treated
                // as a 250 reply and maps to Success.
                ftpData.ErrorCode = ConvertStatusCodeToErrorCode(Action.UploadFile, FtpStatusCode.FileActionOK);

                // The file size is recorded only on success, so a failed upload leaves
                // UploadFileSize unset.
                if (ftpData.ErrorCode == 0)
                {
                    ftpData.UploadFileSize = actualUploadFileSize;
                }
            }
            catch (SshException ex)
            {
                // Each catch records the elapsed time too, so a failing step still contributes its
                // duration to the span.
                ftpData.UploadFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                ftpData.ErrorCode = ConvertSshExceptionToErrorCode(Action.UploadFile, ex, log);

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.UploadFile:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, ftpData.Name, ex.Message);
                }
            }
            catch (Exception ex)
            {
                ftpData.UploadFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                ftpData.ErrorCode = AvailableFtpErrorCode.UploadFileGenericFailure;

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.UploadFile:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, ftpData.Name, ex.Message);
                }
            }

            return ftpData.ErrorCode == AvailableFtpErrorCode.Success;
        }

        /// <summary>
        /// FTP upload: sends STOR with a known content length, writes the line repeatedly into the
        /// request stream and reads the reply to decide success.
        /// </summary>
        private static bool UploadFile(FtpData ftpData, FtpWebRequest req, Logger log, ref bool isClosed, StopWatch watch, int uploadFileSize, int timeoutMSecOverride)
        {
            Stream stream = null;

            FtpWebResponse response = null;

            var timeout = timeoutMSecOverride > 0 ? timeoutMSecOverride : UploadTimeoutMSec;

            try
            {
                int countIterations;
                int actualUploadFileSize;
                byte[] uploadBuffer50Bytes;

                MakeRandomUploadBuffer(uploadFileSize, out countIterations, out actualUploadFileSize, out uploadBuffer50Bytes);

                // The request's method and timeouts have to be set before GetRequestStream, which
                // is what opens the connection and sends the command.
                req.Method = WebRequestMethods.Ftp.UploadFile;
                // The declared length must equal what is written below, and it does because the
                // loop writes countIterations lines of the same buffer.
                req.ContentLength = actualUploadFileSize;
                req.ReadWriteTimeout = timeout;
                req.Timeout = timeout;

                // Timing covers connecting, login, sending the data and waiting for the final
                // reply.
                watch.Start();

                stream = req.GetRequestStream();

                for (int i = 0; i < countIterations; ++i)
                {
                    // Checks the shared stopwatch before each 50-byte write and throws a plain
                    // Exception once the timeout passes; the generic catch turns that into
                    // UploadFileGenericFailure.
                    CheckIfFtpTestTimedOut(timeout, watch);
                    stream.Write(uploadBuffer50Bytes, 0, uploadBuffer50Bytes.Length);
                }

                // The stream must be closed before GetResponse so the server sees the end of the
                // data and sends its final reply.
                stream.Close();
                stream = null;
                response = (FtpWebResponse)req.GetResponse();

                ftpData.UploadFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                // A closing reply such as 226 sets isClosed, which the caller uses to replace the
                // request before the next step.
                ftpData.ErrorCode = ConvertStatusCodeToErrorCode(Action.UploadFile, response.StatusCode, ref isClosed);

                if (ftpData.ErrorCode == 0)
                {
                    ftpData.UploadFileSize = actualUploadFileSize;
                }
            }
            catch (WebException ex)
            {
                // WebException covers FTP error replies; the reply number is parsed from the
                // exception message.
                ftpData.UploadFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                ftpData.ErrorCode = ConvertWebExceptionToErrorCode(Action.UploadFile, ex);

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.UploadFile:  {0} - url={1}, status={2}, msg=\"{3}\"", ex.GetType().Name, ftpData.Name, ex.Status, ex.Message);
                }
            }
            catch (Exception ex)
            {
                ftpData.UploadFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                ftpData.ErrorCode = AvailableFtpErrorCode.UploadFileGenericFailure;

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.UploadFile:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, ftpData.Name, ex.Message);
                }
            }
            finally
            {
                // Closes whatever is still open when an exception skipped the normal close above.
                if (stream != null)
                {
                    stream.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }

            return ftpData.ErrorCode == AvailableFtpErrorCode.Success;
        }

        #endregion UploadFile

        #region GetFileSize

        /// <summary>
        /// Dispatches on the request's runtime type; the close flag is passed only to the FTP
        /// overload.
        /// </summary>
        private static bool GetFileSize(object req, FtpData ftpData, Logger log, ref bool isClosed, StopWatch watch)
        {
            var ftpReq = req as FtpWebRequest;

            if (ftpReq != null)
            {
                return GetFileSize(ftpData, ftpReq, log, ref isClosed, watch);
            }

            var sftpRequest = req as SftpRequest;

            return sftpRequest != null && GetFileSize(ftpData, sftpRequest, log, watch);
        }

        /// <summary>
        /// SFTP size check: reads the remote file's attributes and records their Size.
        /// </summary>
        private static bool GetFileSize(FtpData ftpData, SftpRequest req, Logger log, StopWatch watch)
        {
            SftpClient sftpClient = req.Client;
            string filePath = req.RemoteFilePath;

            try
            {
                // Uses the configured get-file-size timeout; no per-test override applies to this
                // step.
                sftpClient.OperationTimeout = new TimeSpan(0, 0, 0, 0, GetFileSizeTimeoutMSec);

                watch.Start();

                // A missing file throws an SshException subtype, which
                // ConvertSshExceptionToErrorCode maps to SftpPathNotFoundGetFileSize.
                SftpFileAttributes attributes = sftpClient.GetAttributes(filePath);

                ftpData.GetFileSizeTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                // Reaching this line means the attributes were read, which is treated as a 250
                // reply and maps to Success.
                ftpData.ErrorCode = ConvertStatusCodeToErrorCode(Action.GetFileSize, FtpStatusCode.FileActionOK);

                if (ftpData.ErrorCode == AvailableFtpErrorCode.Success)
                {
                    ftpData.GetFileSize = attributes.Size;
                }
            }
            catch (SshException ex)
            {
                ftpData.GetFileSizeTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                ftpData.ErrorCode = ConvertSshExceptionToErrorCode(Action.GetFileSize, ex, log);

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.GetFileSize:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, ftpData.Name, ex.Message);
                }
            }
            catch (Exception ex)
            {
                ftpData.GetFileSizeTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                ftpData.ErrorCode = AvailableFtpErrorCode.GetFileSizeGenericFailure;

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.GetFileSize:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, ftpData.Name, ex.Message);
                }
            }

            return ftpData.ErrorCode == AvailableFtpErrorCode.Success;
        }

        /// <summary>
        /// FTP size check: sends SIZE and reads the size the server reported from the response's
        /// ContentLength.
        /// </summary>
        private static bool GetFileSize(FtpData ftpData, FtpWebRequest req, Logger log, ref bool isClosed, StopWatch watch)
        {
            FtpWebResponse response = null;

            try
            {
                // SIZE needs no data transfer, so only the request timeout is set, not
                // ReadWriteTimeout.
                req.Method = WebRequestMethods.Ftp.GetFileSize;
                req.Timeout = GetFileSizeTimeoutMSec;

                watch.Start();

                response = (FtpWebResponse)req.GetResponse();

                ftpData.GetFileSizeTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                ftpData.ErrorCode = ConvertStatusCodeToErrorCode(Action.GetFileSize, response.StatusCode, ref isClosed);

                if (ftpData.ErrorCode == AvailableFtpErrorCode.Success)
                {
                    // For a SIZE request FtpWebResponse carries the reported size in
                    // ContentLength.
                    ftpData.GetFileSize = response.ContentLength;
                }
            }
            catch (WebException ex)
            {
                ftpData.GetFileSizeTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                ftpData.ErrorCode = ConvertWebExceptionToErrorCode(Action.GetFileSize, ex);

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.GetFileSize:  {0} - url={1}, status={2}, msg=\"{3}\"", ex.GetType().Name, ftpData.Name, ex.Status, ex.Message);
                }
            }
            catch (Exception ex)
            {
                ftpData.GetFileSizeTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                ftpData.ErrorCode = AvailableFtpErrorCode.GetFileSizeGenericFailure;

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.GetFileSize:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, ftpData.Name, ex.Message);
                }
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }

            return ftpData.ErrorCode == AvailableFtpErrorCode.Success;
        }

        #endregion GetFileSize

        #region DownloadFile

        /// <summary>
        /// Dispatches on the request's runtime type, like the other step dispatchers.
        /// </summary>
        private static bool DownloadFile(object req, FtpData ftpData, Logger log, ref bool isClosed, StopWatch watch, int timeoutMSecOverride)
        {
            var ftpReq = req as FtpWebRequest;

            if (ftpReq != null)
            {
                return DownloadFile(ftpData, ftpReq, log, ref isClosed, watch, timeoutMSecOverride);
            }

            var sftpRequest = req as SftpRequest;

            return sftpRequest != null && DownloadFile(ftpData, sftpRequest, log, watch, timeoutMSecOverride);
        }

        /// <summary>
        /// SFTP download: reads the remote file in chunks, counting every byte but keeping at most
        /// _maxDownloadBytes of them, then decodes the kept bytes as UTF-8 into DownloadData.
        /// </summary>
        private static bool DownloadFile(FtpData ftpData, SftpRequest req, Logger log, StopWatch watch, int timeoutMSecOverride)
        {
            SftpClient sftpClient = req.Client;

            SftpFileStream stream = null;

            string filePath = req.RemoteFilePath;

            MemoryStream data = null;
            // A positive per-test override wins over the configured download timeout.
            var timeout = timeoutMSecOverride > 0 ? timeoutMSecOverride : DownloadTimeoutMSec;

            try
            {
                sftpClient.OperationTimeout = new TimeSpan(0, 0, 0, 0, timeout);

                watch.Start();

                // Buffer and cap are read from the static settings once per download, so they are
                // fixed for the rest of the transfer.
                byte[] buffer = new byte[_bufferSize];
                // Allocates the full cap up front, for example 5,000,000 bytes at the default,
                // whatever the file's size.
                data = new MemoryStream(_maxDownloadBytes);
                stream = sftpClient.OpenRead(filePath);

                int readLength;
                int downloadFileSize = 0;

                // Ends when a read returns no bytes, or stops early at the byte cap unless size
                // limits are ignored; the timeout check throws out of the loop.
                while (true)
                {
                    CheckIfFtpTestTimedOut(timeout, watch);

                    readLength = stream.Read(buffer, 0, _bufferSize);

                    if (0 >= readLength)
                    {
                        break;
                    }

                    // Counts bytes actually received, including any that are dropped past the cap
                    // when limits are ignored.
                    downloadFileSize += readLength;

                    // Room left under the cap; for example with a 5,000,000 cap, 4,998,000 kept
                    // and a 4,096-byte read, 2,000 remains, so only 2,000 bytes are kept.
                    var remainingBytes = _maxDownloadBytes - (int)data.Position;
                    if (remainingBytes >= readLength)
                    {
                        data.Write(buffer, 0, readLength);
                    }
                    else
                    {
                        // Stores the partial chunk that still fits so the kept data fills the cap
                        // exactly.
                        if (0 < remainingBytes)
                        {
                            data.Write(buffer, 0, remainingBytes);
                        }

                        // Without the ignore setting the download stops at the cap with
                        // DownloadFileExceededMaxBytes; with it, reading goes on to the end and
                        // the extra bytes are only counted.
                        if (!IgnoreFileSizeLimits)
                        {
                            ftpData.ErrorCode = AvailableFtpErrorCode.DownloadFileExceededMaxBytes;
                            break;
                        }
                    }
                }

                stream.Close();
                stream = null;

                ftpData.DownloadFileSize = downloadFileSize;
                ftpData.DownloadFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));

                // Only a download that did not hit the cap is marked as a successful 250, so the
                // cap error is kept.
                if (ftpData.ErrorCode == AvailableFtpErrorCode.Success)
                {
                    ftpData.ErrorCode = ConvertStatusCodeToErrorCode(Action.DownloadFile, FtpStatusCode.FileActionOK);
                }

                if (0 < data.Position)
                {
                    // GetBuffer avoids copying the stream; only the bytes up to Position are
                    // decoded.
                    ftpData.DownloadData = Encoding.UTF8.GetString(data.GetBuffer(), 0, (int)data.Position);
                }
            }
            catch (SshException ex)
            {
                // Keeps a duration already recorded if the failure came after the loop, and
                // records one otherwise.
                if (ftpData.DownloadFileTimeMSec == 0)
                {
                    ftpData.DownloadFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                }

                // An error set earlier, such as the cap error, is not replaced by the exception's
                // code.
                if (ftpData.ErrorCode == AvailableFtpErrorCode.Success)
                {
                    ftpData.ErrorCode = ConvertSshExceptionToErrorCode(Action.DownloadFile, ex, log);
                }

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.DownloadFile:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, ftpData.Name, ex.Message);
                }
            }
            catch (Exception ex)
            {
                if (ftpData.DownloadFileTimeMSec == 0)
                {
                    ftpData.DownloadFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                }

                if (ftpData.ErrorCode == AvailableFtpErrorCode.Success)
                {
                    ftpData.ErrorCode = AvailableFtpErrorCode.DownloadFileGenericFailure;
                }

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.DownloadFile:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, ftpData.Name, ex.Message);
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }

                if (data != null)
                {
                    data.Close();
                }
            }

            return ftpData.ErrorCode == AvailableFtpErrorCode.Success;
        }

        /// <summary>
        /// FTP download: sends RETR, reads the response stream in chunks with the same cap and
        /// timeout rules as the SFTP overload, and keeps the kept bytes as UTF-8 text.
        /// </summary>
        private static bool DownloadFile(FtpData ftpData, FtpWebRequest req, Logger log, ref bool isClosed, StopWatch watch, int timeoutMSecOverride)
        {
            Stream stream = null;

            MemoryStream data = null;

            FtpWebResponse response = null;

            var timeout = timeoutMSecOverride > 0 ? timeoutMSecOverride : DownloadTimeoutMSec;

            try
            {
                req.Method = WebRequestMethods.Ftp.DownloadFile;
                req.ReadWriteTimeout = timeout;
                req.Timeout = timeout;

                watch.Start();

                // The request is sent and the reply received here; the data is then read from the
                // response stream.
                response = (FtpWebResponse)req.GetResponse();

                byte[] buffer = new byte[_bufferSize];
                stream = response.GetResponseStream();
                data = new MemoryStream(_maxDownloadBytes);

                int readLength;
                int downloadFileSize = 0;

                while (true)
                {
                    CheckIfFtpTestTimedOut(timeout, watch);

                    // Read may return fewer bytes than the buffer holds; only readLength bytes are
                    // counted and kept.
                    readLength = stream.Read(buffer, 0, _bufferSize);

                    if (0 >= readLength)
                    {
                        break;
                    }

                    downloadFileSize += readLength;

                    var remainingBytes = _maxDownloadBytes - (int)data.Position;
                    if (remainingBytes >= readLength)
                    {
                        data.Write(buffer, 0, readLength);
                    }
                    else
                    {
                        if (0 < remainingBytes)
                        {
                            data.Write(buffer, 0, remainingBytes);
                        }

                        if (!IgnoreFileSizeLimits)
                        {
                            ftpData.ErrorCode = AvailableFtpErrorCode.DownloadFileExceededMaxBytes;
                            break;
                        }
                    }
                }

                // The data stream is closed before the status is read so the final transfer reply
                // can be taken into account.
                stream.Close();
                stream = null;

                ftpData.DownloadFileSize = downloadFileSize;
                ftpData.DownloadFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));

                if (ftpData.ErrorCode == AvailableFtpErrorCode.Success)
                {
                    // The status code is checked only if the cap was not hit; a closing reply such
                    // as 226 sets isClosed.
                    ftpData.ErrorCode = ConvertStatusCodeToErrorCode(Action.DownloadFile, response.StatusCode, ref isClosed);
                }

                if (0 < data.Position)
                {
                    // The text is decoded from at most the first _maxDownloadBytes bytes received.
                    ftpData.DownloadData = Encoding.UTF8.GetString(data.GetBuffer(), 0, (int)data.Position);
                }
            }
            catch (WebException ex)
            {
                // As in the SFTP overload, an earlier recorded time and error code are kept rather
                // than overwritten.
                if (ftpData.DownloadFileTimeMSec == 0)
                {
                    ftpData.DownloadFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                }

                if (ftpData.ErrorCode == AvailableFtpErrorCode.Success)
                {
                    ftpData.ErrorCode = ConvertWebExceptionToErrorCode(Action.DownloadFile, ex);
                }

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.DownloadFile:  {0} - url={1}, status={2}, msg=\"{3}\"", ex.GetType().Name, ftpData.Name, ex.Status, ex.Message);
                }
            }
            catch (Exception ex)
            {
                if (ftpData.DownloadFileTimeMSec == 0)
                {
                    ftpData.DownloadFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                }

                if (ftpData.ErrorCode == AvailableFtpErrorCode.Success)
                {
                    ftpData.ErrorCode = AvailableFtpErrorCode.DownloadFileGenericFailure;
                }

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.DownloadFile:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, ftpData.Name, ex.Message);
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }

                if (data != null)
                {
                    data.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }

            return ftpData.ErrorCode == AvailableFtpErrorCode.Success;
        }

        #endregion DownloadFile

        #region DeleteFile

        /// <summary>
        /// Dispatches on the request's runtime type, like the other step dispatchers.
        /// </summary>
        private static bool DeleteFile(object req, FtpData ftpData, Logger log, ref bool isClosed, StopWatch watch)
        {
            var ftpReq = req as FtpWebRequest;

            if (ftpReq != null)
            {
                return DeleteFile(ftpData, ftpReq, log, ref isClosed, watch);
            }

            var sftpRequest = req as SftpRequest;

            return sftpRequest != null && DeleteFile(ftpData, sftpRequest, log, watch);
        }

        /// <summary>
        /// SFTP delete: removes the remote file at the request's path and records how long it took.
        /// </summary>
        private static bool DeleteFile(FtpData ftpData, SftpRequest req, Logger log, StopWatch watch)
        {
            SftpClient sftpClient = req.Client;
            string filePath = req.RemoteFilePath;

            try
            {
                sftpClient.OperationTimeout = new TimeSpan(0, 0, 0, 0, GetFileSizeTimeoutMSec);

                watch.Start();

                // A missing file throws an SshException subtype that is mapped to
                // DeleteFileInvalidFile.
                sftpClient.DeleteFile(filePath);

                ftpData.DeleteFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                // Reaching this line means the delete call returned, which is treated as a 250
                // reply and maps to Success.
                ftpData.ErrorCode = ConvertStatusCodeToErrorCode(Action.DeleteFile, FtpStatusCode.FileActionOK);
            }
            catch (SshException ex)
            {
                ftpData.DeleteFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                ftpData.ErrorCode = ConvertSshExceptionToErrorCode(Action.DeleteFile, ex, log);

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.DeleteFile:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, ftpData.Name, ex.Message);
                }
            }
            catch (Exception ex)
            {
                ftpData.DeleteFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                ftpData.ErrorCode = AvailableFtpErrorCode.DeleteFileGenericFailure;

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.DeleteFile:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, ftpData.Name, ex.Message);
                }
            }

            return ftpData.ErrorCode == AvailableFtpErrorCode.Success;
        }

        /// <summary>
        /// FTP delete: sends DELE and maps the reply code to a result.
        /// </summary>
        private static bool DeleteFile(FtpData ftpData, FtpWebRequest req, Logger log, ref bool isClosed, StopWatch watch)
        {
            FtpWebResponse response = null;

            try
            {
                req.Method = WebRequestMethods.Ftp.DeleteFile;
                req.Timeout = GetFileSizeTimeoutMSec;

                watch.Start();

                // DELE has no data channel, so the response carries only the reply code.
                response = (FtpWebResponse)req.GetResponse();

                ftpData.DeleteFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                // A closing reply sets isClosed, though delete is the last step and nothing
                // follows it.
                ftpData.ErrorCode = ConvertStatusCodeToErrorCode(Action.DeleteFile, response.StatusCode, ref isClosed);
            }
            catch (WebException ex)
            {
                ftpData.DeleteFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                ftpData.ErrorCode = ConvertWebExceptionToErrorCode(Action.DeleteFile, ex);

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.DeleteFile:  {0} - url={1}, status={2}, msg=\"{3}\"", ex.GetType().Name, ftpData.Name, ex.Status, ex.Message);
                }
            }
            catch (Exception ex)
            {
                ftpData.DeleteFileTimeMSec = BaseWaterfallMetric.GetTimingMSec(watch.Stop(false));
                ftpData.ErrorCode = AvailableFtpErrorCode.DeleteFileGenericFailure;

                if (log != null && log.AllowDebug)
                {
                    log.Debug("FtpUtility.DeleteFile:  {0} - url={1}, msg=\"{2}\"", ex.GetType().Name, ftpData.Name, ex.Message);
                }
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }

            return ftpData.ErrorCode == AvailableFtpErrorCode.Success;
        }

        #endregion DeleteFile

        #region ConvertException|Code

        /// <summary>
        /// Maps an SSH.NET exception to a step-specific code, checking exception types in a fixed
        /// order and falling back to the step's generic failure code.
        /// </summary>
        private static AvailableFtpErrorCode ConvertSshExceptionToErrorCode(Action action, SshException exSsh, Logger log)
        {
            // Logs at Info level, not Debug, so SSH failures are recorded whenever a logger is
            // given.
            if (log != null)
            {
                log.Info("ConvertSshExceptionToErrorCode - action={0}, exSsh={1}, msg={2}", action, exSsh.GetType().Name, exSsh.Message);
            }

            // The fallback for an SSH exception type not listed below; for Action.None this is
            // UnhandledException.
            var errorCode = GetDefaultErrorCode(action);

            // Authentication failures during a step map to that step's generic failure code; with
            // Action.None, which is a login during connect, they map to ConnectionFailed.
            if (exSsh is SshAuthenticationException)
            {
                if (action == Action.UploadFile)
                {
                    errorCode = AvailableFtpErrorCode.UploadFileGenericFailure;
                }
                else if (action == Action.DownloadFile)
                {
                    errorCode = AvailableFtpErrorCode.DownloadFileGenericFailure;
                }
                else if (action == Action.DeleteFile)
                {
                    errorCode = AvailableFtpErrorCode.DeleteFileGenericFailure;
                }
                else if (action == Action.GetFileSize)
                {
                    errorCode = AvailableFtpErrorCode.GetFileSizeGenericFailure;
                }
                else
                {
                    errorCode = AvailableFtpErrorCode.ConnectionFailed;
                }
            }
            else if (exSsh is SshConnectionException)
            {
                if (action == Action.UploadFile)
                {
                    errorCode = AvailableFtpErrorCode.UploadFileConnectionClosed;
                }
                else if (action == Action.DownloadFile)
                {
                    errorCode = AvailableFtpErrorCode.DownloadFileConnectionClosed;
                }
                else if (action == Action.DeleteFile)
                {
                    errorCode = AvailableFtpErrorCode.DeleteFileConnectionClosed;
                }
                else if (action == Action.GetFileSize)
                {
                    errorCode = AvailableFtpErrorCode.GetFileSizeConnectionClosed;
                }
                else
                {
                    // With Action.None this includes the SocketException that CreateSftpRequest
                    // rewraps as SshConnectionException.
                    errorCode = AvailableFtpErrorCode.ConnectionFailed;
                }
            }
            else if (exSsh is SshOperationTimeoutException)
            {
                if (action == Action.UploadFile)
                {
                    errorCode = AvailableFtpErrorCode.UploadFileGenericFailure;
                }
                else if (action == Action.DownloadFile)
                {
                    errorCode = AvailableFtpErrorCode.DownloadFileGenericFailure;
                }
                else if (action == Action.DeleteFile)
                {
                    errorCode = AvailableFtpErrorCode.DeleteFileGenericFailure;
                }
                else if (action == Action.GetFileSize)
                {
                    errorCode = AvailableFtpErrorCode.GetFileSizeGenericFailure;
                }
                else
                {
                    // An operation timeout outside any step is reported as ServiceNotAvailable.
                    errorCode = AvailableFtpErrorCode.ServiceNotAvailable;
                }
            }
            else if (exSsh is SftpPathNotFoundException)
            {
                if (action == Action.UploadFile)
                {
                    errorCode = AvailableFtpErrorCode.SftpPathNotFoundUploadFile;
                }
                else if (action == Action.DownloadFile)
                {
                    errorCode = AvailableFtpErrorCode.SftpPathNotFoundDownloadFile;
                }
                else if (action == Action.DeleteFile)
                {
                    // A missing file on delete shares DeleteFileInvalidFile with the FTP path; the
                    // other steps have SFTP-specific path codes.
                    errorCode = AvailableFtpErrorCode.DeleteFileInvalidFile;
                }
                else if (action == Action.GetFileSize)
                {
                    errorCode = AvailableFtpErrorCode.SftpPathNotFoundGetFileSize;
                }
            }
            else if (exSsh is SftpPermissionDeniedException)
            {
                // Permission denied on upload is reported as an illegal file name; under
                // Action.None this and the missing-path case keep the fallback code.
                if (action == Action.UploadFile)
                {
                    errorCode = AvailableFtpErrorCode.UploadFileIllegalFileName;
                }
                else if (action == Action.DownloadFile)
                {
                    errorCode = AvailableFtpErrorCode.DownloadFileGenericFailure;
                }
                else if (action == Action.DeleteFile)
                {
                    errorCode = AvailableFtpErrorCode.DeleteFileGenericFailure;
                }
                else if (action == Action.GetFileSize)
                {
                    errorCode = AvailableFtpErrorCode.GetFileSizeGenericFailure;
                }
            }

            return errorCode;
        }

        /// <summary>
        /// Maps a WebException from an FTP request to a code by parsing the reply number out of its
        /// message; a message with no number gives 0, which takes the default branch.
        /// </summary>
        private static AvailableFtpErrorCode ConvertWebExceptionToErrorCode(Action action, WebException exWeb)
        {
            var errorCode = AvailableFtpErrorCode.UnhandledException;

            // The status is read from the message text; with no match exCode stays 0.
            var match = RegexFtpError.Match(exWeb.Message);
            int exCode = 0;
            if (match.Success)
            {
                // A failed parse leaves exCode at 0, which is handled like a message with no code.
                int.TryParse(match.Groups[1].ToString(), out exCode);
            }

            // With Action.None, a 550 or 553 matches no branch and keeps the initial
            // UnhandledException.
            switch ((FtpErrorCode)exCode)
            {
                case FtpErrorCode.FileUnavailable:              // 550 - "File unavailable (for example, file not found, no access)."
                case FtpErrorCode.IllegalFileName:              // 553 - "Requested action not taken. File name not allowed."
                    {
                        if (action == Action.UploadFile)
                        {
                            errorCode = AvailableFtpErrorCode.UploadFileInvalidFile;
                        }
                        else if (action == Action.GetFileSize)
                        {
                            errorCode = AvailableFtpErrorCode.GetFileSizeInvalidFile;
                        }
                        else if (action == Action.DownloadFile)
                        {
                            errorCode = AvailableFtpErrorCode.DownloadFileInvalidFile;
                        }
                        else if (action == Action.DeleteFile)
                        {
                            errorCode = AvailableFtpErrorCode.DeleteFileInvalidFile;
                        }
                        break;
                    }
                case FtpErrorCode.StorageAllocationExceeded:    // 552 - "Requested file action aborted. Exceeded storage allocation (for current directory or dataset)." 
                    {
                        if (action == Action.UploadFile)
                        {
                            errorCode = AvailableFtpErrorCode.UploadFileTooLarge;
                        }
                        else
                        {
                            errorCode = GetDefaultErrorCode(action);
                        }
                        break;
                    }
                // 530 maps to NotLoggedIn whatever the step, so a login failure is reported the
                // same way at every step.
                case FtpErrorCode.NotLoggedIn:
                    errorCode = AvailableFtpErrorCode.NotLoggedIn;
                    break;
                // Every other code, 0 included, maps to the step's generic failure, for example
                // DownloadFileGenericFailure for a download.
                default:
                    errorCode = GetDefaultErrorCode(action);
                    break;
            }

            return errorCode;
        }

        /// <summary>
        /// For callers that do not track the close flag, namely the SFTP steps, where FileActionOK
        /// always maps to Success.
        /// </summary>
        private static AvailableFtpErrorCode ConvertStatusCodeToErrorCode(Action action, FtpStatusCode code)
        {
            var isClosed = false;
            return ConvertStatusCodeToErrorCode(action, code, ref isClosed);
        }

        /// <summary>
        /// Maps a successful FTP reply to a result code and sets isClosed on closing replies; any
        /// status not listed maps to UnhandledException.
        /// </summary>
        private static AvailableFtpErrorCode ConvertStatusCodeToErrorCode(Action action, FtpStatusCode code, ref bool isClosed)
        {
            // Starts at Success, which only the five success statuses keep.
            var errorCode = AvailableFtpErrorCode.Success;

            switch (code)
            {
                case FtpStatusCode.CommandOK:
                case FtpStatusCode.ClosingControl:
                case FtpStatusCode.ClosingData:
                case FtpStatusCode.FileActionOK:
                case FtpStatusCode.FileStatus:
                    // Reply 226 (closing data) or 221 (closing control) means the request cannot
                    // carry another command, so isClosed becomes true; the other success codes set
                    // it false.
                    isClosed = code == FtpStatusCode.ClosingData || code == FtpStatusCode.ClosingControl;
                    break;

                case FtpStatusCode.NeedLoginAccount:            // 332 - "Need account for login." [Error]
                case FtpStatusCode.NotLoggedIn:                 // 530 - "User not logged in." [Error]
                case FtpStatusCode.AccountNeeded:               // 532 - "Need account for storing files." [Error]
                    errorCode = AvailableFtpErrorCode.NotLoggedIn;
                    break;
                case FtpStatusCode.ServiceNotAvailable:                 // 421 - "Service not available, closing control connection." [Error]
                    errorCode = AvailableFtpErrorCode.ServiceNotAvailable;
                    break;
                case FtpStatusCode.ServiceTemporarilyNotAvailable:      // 120 - "Service not available now, try later." [Error]
                    errorCode = AvailableFtpErrorCode.ServiceTemporarilyNotAvailable;
                    break;
                case FtpStatusCode.ConnectionClosed:                    // 426 - "Connection closed; transfer aborted." [Error]
                    {
                        if (action == Action.UploadFile)
                        {
                            errorCode = AvailableFtpErrorCode.UploadFileConnectionClosed;
                        }
                        else if (action == Action.GetFileSize)
                        {
                            errorCode = AvailableFtpErrorCode.GetFileSizeConnectionClosed;
                        }
                        else if (action == Action.DownloadFile)
                        {
                            errorCode = AvailableFtpErrorCode.DownloadFileConnectionClosed;
                        }
                        else if (action == Action.DeleteFile)
                        {
                            errorCode = AvailableFtpErrorCode.DeleteFileConnectionClosed;
                        }
                        break;
                    }
                case FtpStatusCode.ActionNotTakenInsufficientSpace:     // 452 - "Requested action not taken. Insufficient storage space in system." [Error]
                    {
                        if (action == Action.UploadFile)
                        {
                            errorCode = AvailableFtpErrorCode.UploadFileTooLarge;
                        }
                        else
                        {
                            errorCode = GetDefaultErrorCode(action);
                        }
                        break;
                    }
                case FtpStatusCode.ActionNotTakenFileUnavailableOrBusy: // 450 - "Requested file action not taken." [Error]
                    {
                        if (action == Action.UploadFile)
                        {
                            errorCode = AvailableFtpErrorCode.UploadFileInvalidFile;
                        }
                        else if (action == Action.GetFileSize)
                        {
                            errorCode = AvailableFtpErrorCode.GetFileSizeInvalidFile;
                        }
                        else if (action == Action.DownloadFile)
                        {
                            errorCode = AvailableFtpErrorCode.DownloadFileBusy;
                        }
                        else if (action == Action.DeleteFile)
                        {
                            errorCode = AvailableFtpErrorCode.DeleteFileBusy;
                        }
                        else
                        {
                            errorCode = GetDefaultErrorCode(action);
                        }
                        break;
                    }
                case FtpStatusCode.ActionNotTakenFileUnavailable:       // 550 - "Requested action not taken." [Error]
                    {
                        if (action == Action.UploadFile)
                        {
                            errorCode = AvailableFtpErrorCode.UploadFileInvalidFile;
                        }
                        else if (action == Action.GetFileSize)
                        {
                            errorCode = AvailableFtpErrorCode.GetFileSizeInvalidFile;
                        }
                        else if (action == Action.DownloadFile)
                        {
                            errorCode = AvailableFtpErrorCode.DownloadFileInvalidFile;
                        }
                        else if (action == Action.DeleteFile)
                        {
                            errorCode = AvailableFtpErrorCode.DeleteFileInvalidFile;
                        }
                        break;
                    }
                case FtpStatusCode.ActionNotTakenFilenameNotAllowed:    // 553 - "Requested action not taken." [Error]
                    {
                        if (action == Action.UploadFile)
                        {
                            errorCode = AvailableFtpErrorCode.UploadFileIllegalFileName;
                        }
                        else
                        {
                            errorCode = GetDefaultErrorCode(action);
                        }
                        break;
                    }
                // An unexpected status, such as an intermediate reply, is never treated as
                // success.
                default:
                    {
                        errorCode = AvailableFtpErrorCode.UnhandledException;
                        break;
                    }
            }

            return errorCode;
        }

        /// <summary>
        /// Gives each step its generic failure code; Action.None, and any value without a case,
        /// keeps UnhandledException.
        /// </summary>
        private static AvailableFtpErrorCode GetDefaultErrorCode(Action action)
        {
            var errorCode = AvailableFtpErrorCode.UnhandledException;

            switch (action)
            {
                case Action.UploadFile:
                    errorCode = AvailableFtpErrorCode.UploadFileGenericFailure;
                    break;
                case Action.GetFileSize:
                    errorCode = AvailableFtpErrorCode.GetFileSizeGenericFailure;
                    break;
                case Action.DownloadFile:
                    errorCode = AvailableFtpErrorCode.DownloadFileGenericFailure;
                    break;
                case Action.DeleteFile:
                    errorCode = AvailableFtpErrorCode.DeleteFileGenericFailure;
                    break;
            }

            return errorCode;
        }

        #endregion ConvertException|Code

        #region Watch FTP operation timeout

        /// <summary>
        /// Compares the shared stopwatch's current span with the limit; a span equal to the limit
        /// does not yet count as timed out.
        /// </summary>
        private static void CheckIfFtpTestTimedOut(int timeoutMSec, StopWatch watch)
        {
            if (watch.SpanMSec > timeoutMSec)
            {
                // A plain Exception is thrown on purpose so it reaches each step's generic catch
                // and becomes that step's generic failure code.
                throw new Exception("FTP transfer timed out!");
            }
        }

        #endregion
    }
}
