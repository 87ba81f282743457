/*
 * Drives one SMTP client dialogue over an IStream: it sends each command, reads the server's
 * complete reply, and records phase timings and an error code on the SmtpMetrics instance it was
 * given. Each internal SafeMailSync* method runs one protocol step. It returns true only when the
 * reply begins with an accepted code, and turns any exception into false plus an ErrorCode rather
 * than throwing. Every step goes through MailSyncCommand, which writes the bytes, reads until
 * IsReplyComplete, and appends to the shared ServerData and TransactionData builders. The class
 * does not enforce call order, but the dialogue expects greeting, HELO/EHLO, optional STARTTLS and
 * AUTH, MAIL FROM, RCPT TO, DATA, then QUIT; STARTTLS replaces Stream, so later steps use the TLS
 * stream.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Security;
using MivoRia.Agent.Monitor.Domain.Attributes;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using TestId = MivoRia.Agent.Domain.ValueTypes.Tests.TestId;
using TestPassword = MivoRia.Agent.Domain.ValueTypes.Tests.TestPassword;
using TestUserName = MivoRia.Agent.Domain.ValueTypes.Tests.TestUserName;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
    /// <summary>
    /// Encapsulates the SMTP protocol for timing SMTP transactions.
    /// </summary>
    [MapAlternateExceptionType(typeof(ArgumentException), typeof(TestOperationException), "common.results.error.input-argument")]
    [MapAlternateExceptionType(typeof(ArgumentNullException), typeof(TestOperationException), "common.results.error.input-argument-null")]
    [MapAlternateExceptionType(typeof(ObjectDisposedException), typeof(TestOperationException), "cp-smtp.results.error.handle-disposed")]
    [MapAlternateExceptionType(typeof(SocketException), typeof(TestOperationException), "cp-smtp.results.error.socket-failure")]
    internal class SmtpClient
    {
        private const string CommandAuthCramMD5 = "AUTH CRAM-MD5\r\n";
        private const string CommandAuthLogin = "AUTH LOGIN\r\n";
        private const string CommandData = "DATA\r\n";
        private const string CommandQuit = "QUIT\r\n";
        private const string CommandStartTls = "STARTTLS\r\n";
        /// <summary>
        /// Logged in place of the payload when MailSyncCommand gets isDataConfidential, so
        /// credential lines do not reach the "C:" log entry; the masking applies only to that log
        /// line, not to TransactionData.
        /// </summary>
        private const string MaskedData = "********";
        /// <summary>
        /// Accepted reply codes per step. MailSyncCommand tests each entry as an ordinal prefix of
        /// the whole reply text, so only the code on the first reply line decides success.
        /// </summary>
        private static readonly string[] ValidResponseCodesPreHeloCommand = ["220"];
        private static readonly string[] ValidResponseCodesAuthCommand = ["334"];
        private static readonly string[] ValidResponseCodesAuthCommandFinal = ["235"];
        private static readonly string[] ValidResponseCodesDataCommand = ["354"];
        private static readonly string[] ValidResponseCodesDefault = ["250"];
        private static readonly string[] ValidResponseCodesHeloCommand = ["250"];
        private static readonly string[] ValidResponseCodesMailFromCommand = ["250"];
        private static readonly string[] ValidResponseCodesMessage = ["250"];
        private static readonly string[] ValidResponseCodesStartTlsCommand = ["220"];
        private static readonly string[] ValidResponseCodesQuitCommand = ["221"];
        /// <summary>
        /// Fixed command texts are encoded once and reused by every instance; commands that carry
        /// policy values, such as MAIL FROM, are encoded on each call instead.
        /// </summary>
        private static readonly byte[] CommandAuthCramMD5SendBytes = Encoding.UTF8.GetBytes(CommandAuthCramMD5);
        private static readonly byte[] CommandAuthLoginSendBytes = Encoding.UTF8.GetBytes(CommandAuthLogin);
        private static readonly byte[] CommandDataSendBytes = Encoding.UTF8.GetBytes(CommandData);
        private static readonly byte[] CommandQuitSendBytes = Encoding.UTF8.GetBytes(CommandQuit);
        private static readonly byte[] CommandStartTlsSendBytes = Encoding.UTF8.GetBytes(CommandStartTls);
        /// <summary>
        /// One static instance serves every client and performs all three digest steps in
        /// EncryptCramMD5.
        /// </summary>
        private static readonly EncryptUtility EncryptMD5 = new(EncryptUtility.Choice.MD5);
        /// <summary>
        /// EHLO is chosen whenever a user name or password is configured or the test is secure,
        /// since AUTH and STARTTLS are extensions a server announces only in an EHLO reply;
        /// otherwise plain HELO is sent.
        /// </summary>
        private bool IsEhlo => Policy.UserName != TestUserName.Invalid || Policy.Password != TestPassword.Invalid || IsSecure;
        private MonitorTestSessionPolicy Policy { get; set; }
        private ILog Log { get; set; }
        private Uri Url { get; set; }
        /// <summary>
        /// Supplies the TimingProvider that wraps each timed step and the SocketsProvider that
        /// creates the TLS stream.
        /// </summary>
        private MonitorContext Context { get; set; }
        /// <summary>
        /// Gets or sets the active metric.
        /// Metric changes may occur during test runs, so use this instead of test results.
        /// </summary>
        protected SmtpMetrics CurrentMetric { get; set; }
        /// <summary>
        /// Read only by IsEhlo; setting it does not by itself start TLS in this class.
        /// </summary>
        private bool IsSecure { get; set; }
        /// <summary>
        /// Allocated once and reused for every read, so each chunk is decoded into a string before
        /// the next read overwrites it.
        /// </summary>
        private byte[] ReceiveBuffer { get; set; }
        /// <summary>
        /// Gets or sets the transmission source.
        /// </summary>
        internal IStream Stream { get; set; }
        /// <summary>
        /// Holds only raw server replies, in arrival order, for the whole session;
        /// MailSyncCommandAuthCramMD5 slices its challenge back out of it.
        /// </summary>
        internal StringBuilder ServerData { get; set; } = new StringBuilder();
        /// <summary>
        /// Interleaved transcript: each caller appends its command text just before
        /// MailSyncCommand, which then appends the reply, so commands and replies alternate.
        /// </summary>
        internal StringBuilder TransactionData { get; set; } = new StringBuilder();

        /// <summary>
        /// Loads runtime instance
        /// with a sockets provider and a value object resolver.
        /// </summary>
        /// <param name="policy">test session policy</param>
        /// <param name="url">tested url</param>
        /// <param name="isSecure">flag indicating whether test is secured or not</param>
        /// <param name="stream">stream for tested url</param>
        /// <param name="context">monitor context</param>
        /// <param name="currentMetric">current metric</param>
        /// <param name="loggerServices">logger services for session</param>
        public SmtpClient(MonitorTestSessionPolicy policy, Uri url, bool isSecure, IStream stream, MonitorContext context, SmtpMetrics currentMetric, ILoggerServices loggerServices)
        {
            Policy = policy;
            Url = url;
            IsSecure = isSecure;
            Stream = stream;
            Context = context;
            CurrentMetric = currentMetric;
            Log = loggerServices.GetLogger(GetType());
            // A reply longer than this buffer is still gathered in full by the continuation-read
            // loop in MailSyncCommand.
            ReceiveBuffer = new byte[policy.ReceiveBufferSize];
        }

        /// <summary>
        /// Reads the server greeting without sending anything (sendData is null) and stores the
        /// elapsed time, including the wait for the 220 line, in MailGreetingTiming.
        /// </summary>
        internal bool SafeMailSyncCommandPreHelo()
        {
            var success = false;
            CurrentMetric.MailGreetingTiming = Context.TimingProvider.TimeExecution(() =>
            {
                try
                {
                    success = MailSyncCommand(null, "cp-smtp.results.error.connection-failure", "cp-smtp.results.error.connection-timeout", ValidResponseCodesPreHeloCommand);
                }
                catch (Exception ex)
                {
                    success = false;
                    CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                    Log.Info("SmtpClient.SafeMailSyncCommandPreHelo", ex);
                }
            });
            return success;
        }

        /// <summary>
        /// Entry point for the first HELO/EHLO after the greeting; passing true selects the plain
        /// error codes and records MailHeloTiming.
        /// </summary>
        internal bool SafeMailSyncCommandHelo()
        {
            return SafeMailSyncCommandHelo(true);
        }

        internal bool SafeMailSyncCommandStartTls()
        {
            // The server certificate is accepted when the policy ignores SSL errors or when
            // validation reported no errors at all.
            var fnRemoteValidationCallback = new RemoteCertificateValidationCallback((sender_, cert_, chain_, sslPolicyErrors_) => Policy.IgnoreSslErrors || sslPolicyErrors_ == SslPolicyErrors.None);
            // Client certificate choice: the first local certificate whose Issuer string appears
            // in the server's acceptable-issuer list, otherwise the first local certificate,
            // otherwise null so none is offered.
            var fnLocalCertSelectionCallback = new LocalCertificateSelectionCallback((sender_, targetHost_, localCerts_, remoteCert_, acceptableIssuers_) =>
            {
                if (acceptableIssuers_ is { Length: > 0 } && localCerts_ is { Count: > 0 })
                {
                    foreach (var localCert in localCerts_)
                    {
                        var issuer = localCert.Issuer;
                        if (Array.IndexOf(acceptableIssuers_, issuer) != -1)
                        {
                            return localCert;
                        }
                    }
                }
                if (localCerts_ is { Count: > 0 })
                {
                    return localCerts_[0];
                }
                return null;
            });
            var success = false;
            // The timed span covers the STARTTLS command, the TLS handshake and the repeated
            // greeting, all stored together in SslTiming.
            CurrentMetric.SslTiming = Context.TimingProvider.TimeExecution(() =>
            {
                try
                {
                    TransactionData.Append(CommandStartTls);
                    success = MailSyncCommand(CommandStartTlsSendBytes, "cp-smtp.results.error.command-failure-start-tls", "cp-smtp.results.error.command-timeout-start-tls", ValidResponseCodesStartTlsCommand);
                    if (success)
                    {
                        // TLS is negotiated only after the server answered 220; the SSL stream
                        // wraps the current plain Stream.
                        var sslStream = Context.SocketsProvider.CreateSslStream(Stream, true, fnRemoteValidationCallback, fnLocalCertSelectionCallback, Policy.DefaultEncryptionPolicy);
                        var x509ClientCertificates = Policy.ClientCertificates;
                        // The host from Url is the TLS target host, so the server certificate must
                        // match it unless IgnoreSslErrors makes the callback accept anyway.
                        sslStream.AuthenticateAsClient(Url.DnsSafeHost, x509ClientCertificates, Policy.DefaultSecureProtocols, Policy.DefaultSecureCheckCertificateRevocation);
                        // Replacing Stream makes every later MailSyncCommand call, including the
                        // greeting below, read and write through TLS.
                        Stream = sslStream;
                        // The client must greet again after STARTTLS; false picks the "-ssl" error
                        // codes and leaves MailHeloTiming untouched.
                        success = SafeMailSyncCommandHelo(false);
                    }
                }
                catch (AuthenticationException aex)
                {
                    // Handshake failures from AuthenticateAsClient get their own error code here.
                    // MailSyncCommand catches its own errors, so these catches mostly see stream
                    // creation and handshake faults.
                    success = false;
                    CurrentMetric.ErrorCode = "common.results.error.secure-authentication-failure";
                    Log.Info("SmtpClient.SafeMailSyncCommandStartTls", aex);
                }
                catch (Exception ex)
                {
                    success = false;
                    CurrentMetric.ErrorCode = "cp-smtp.results.error.ssl-failure";
                    Log.Info("SmtpClient.SafeMailSyncCommandStartTls", ex);
                }
            });
            return success;
        }

        internal bool SafeMailSyncCommandAuth()
        {
            var success = false;
            CurrentMetric.MailAuthenticationTiming = Context.TimingProvider.TimeExecution(() =>
            {
                try
                {
                    // CramMD5 and Login run their own multi-step exchanges; any other
                    // AuthenticationType value falls through to AUTH PLAIN.
                    switch (Policy.AuthenticationType)
                    {
                        case AuthenticationMethodType.CramMD5:
                            {
                                success = MailSyncCommandAuthCramMD5();
                                break;
                            }
                        case AuthenticationMethodType.Login:
                            {
                                success = MailSyncCommandAuthLogin();
                                break;
                            }
                        default:
                            {
                                success = MailSyncCommandAuthPlain();
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    success = false;
                    CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                    Log.Info("SmtpClient.SafeMailSyncCommandAuth", ex);
                }
            });
            return success;
        }

        internal bool SafeMailSyncCommandMailFrom()
        {
            var success = false;
            try
            {
                // SIZE is the character Length of Policy.MailMessage; for a 120-character message
                // the line ends in " SIZE=120\r\n". This step is not timed.
                var mailFromText = string.Format(CultureInfo.InvariantCulture, "MAIL FROM:{0} SIZE={1}\r\n", Policy.MailFrom, Policy.MailMessage.Length);
                TransactionData.Append(mailFromText);
                success = MailSyncCommand(Encoding.UTF8.GetBytes(mailFromText), "cp-smtp.results.error.command-failure-mail-from", "cp-smtp.results.error.command-timeout-mail-from", ValidResponseCodesMailFromCommand);
            }
            catch (Exception ex)
            {
                success = false;
                CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                Log.Info("SmtpClient.SafeMailSyncCommandMailFrom", ex);
            }
            return success;
        }

        internal bool SafeMailSyncCommandRcptTo()
        {
            var success = false;
            try
            {
                // Sends one RCPT TO per recipient and stops at the first rejected one. With an
                // empty MailRecipients list nothing is sent and the method returns false.
                foreach (var mailRecipient in Policy.MailRecipients)
                {
                    var mailRecipientText = string.Format(CultureInfo.InvariantCulture, "RCPT TO:{0}\r\n", mailRecipient);
                    TransactionData.Append(mailRecipientText);
                    success = MailSyncCommand(Encoding.UTF8.GetBytes(mailRecipientText), "cp-smtp.results.error.command-failure-recipients-to", "cp-smtp.results.error.command-timeout-recipients-to", ValidResponseCodesDefault);
                    if (!success)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                Log.Info("SmtpClient.SafeMailSyncCommandRcptTo", ex);
            }
            return success;
        }

        internal bool SafeMailSyncCommandDataMessage()
        {
            var success = false;
            try
            {
                TransactionData.Append(CommandData);
                // DATA must be answered with 354 before the body may be sent.
                success = MailSyncCommand(CommandDataSendBytes, "cp-smtp.results.error.command-failure-data", "cp-smtp.results.error.command-timeout-data", ValidResponseCodesDataCommand);
                if (!success)
                {
                    return false;
                }
                TransactionData.Append(Policy.MailMessage);
                // The body is sent exactly as stored, with no dot-stuffing or terminator added, so
                // Policy.MailMessage must already end with the SMTP end-of-data line before the
                // server sends its 250 reply.
                success = MailSyncCommand(Encoding.UTF8.GetBytes(Policy.MailMessage), "cp-smtp.results.error.command-failure-message", "cp-smtp.results.error.command-timeout-message", ValidResponseCodesMessage);
                if (!success)
                {
                    return false;
                }
                // Recorded only after the server accepted the message, and counts string
                // characters rather than encoded bytes.
                CurrentMetric.MailBytes = Policy.MailMessage.Length;
            }
            catch (Exception ex)
            {
                success = false;
                CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                Log.Info("SmtpClient.SafeMailSyncCommandDataMessage", ex);
            }
            return success;
        }

        internal bool SafeMailSyncCommandQuit()
        {
            var success = false;
            // Expects 221. The duration TimeExecution returns here is not assigned to any metric.
            Context.TimingProvider.TimeExecution(() =>
            {
                try
                {
                    TransactionData.Append(CommandQuit);
                    success = MailSyncCommand(CommandQuitSendBytes, "cp-smtp.results.error.command-failure-quit", "cp-smtp.results.error.command-timeout-quit", ValidResponseCodesQuitCommand);
                }
                catch (Exception ex)
                {
                    success = false;
                    CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                    Log.Info("SmtpClient.SafeMailSyncCommandQuit", ex);
                }
            });
            return success;
        }

        /// <summary>
        /// Builds the keyed digest in HMAC form: EncryptMD5(key XOR opad, followed by
        /// EncryptMD5(key XOR ipad, followed by message)). A key longer than Policy.BlockSize is
        /// first reduced through EncryptMD5, and a shorter one is zero-padded. For a 5-byte
        /// password and a block size of 64, bytes 5 to 63 of the padded key are zero, so those pad
        /// bytes are simply 92 and 54.
        /// </summary>
        private byte[] EncryptCramMD5(byte[] keyData, byte[] messageData)
        {
            var blockSize = Policy.BlockSize;
            if (keyData.Length > blockSize)
            {
                keyData = EncryptMD5.Encrypt(keyData);
            }
            // Without this padding the loop below would index past the end of a short key.
            if (keyData.Length < blockSize)
            {
                var tempKeyData = new byte[blockSize];
                Array.Copy(keyData, tempKeyData, keyData.Length);
                keyData = tempKeyData;
            }
            var opadData = new byte[blockSize];
            var ipadData = new byte[blockSize];
            for (var i = 0; i < blockSize; i++)
            {
                opadData[i] = ((byte)(92 ^ keyData[i]));
                ipadData[i] = ((byte)(54 ^ keyData[i]));
            }
            // Inner block: the ipad bytes followed by the decoded server challenge.
            var combinedBytes = new byte[blockSize + messageData.Length];
            Array.Copy(ipadData, combinedBytes, blockSize);
            Array.Copy(messageData, 0, combinedBytes, blockSize, messageData.Length);
            var md5 = EncryptMD5.Encrypt(combinedBytes);
            // Outer block: the opad bytes followed by the inner digest, sized by whatever length
            // EncryptMD5 returned.
            var combinedBytes2 = new byte[blockSize + md5.Length];
            Array.Copy(opadData, combinedBytes2, blockSize);
            Array.Copy(md5, 0, combinedBytes2, blockSize, md5.Length);
            return EncryptMD5.Encrypt(combinedBytes2);
        }

        /// <summary>
        /// Only SocketError.TimedOut selects the timeout code; any other value, including Success
        /// when a reply merely carried the wrong code, records the failure code.
        /// </summary>
        private void HandleSocketError(SocketError errorCode, string errorCodeFailure, string errorCodeTimeout)
        {
            CurrentMetric.ErrorCode = errorCode == SocketError.TimedOut ? errorCodeTimeout : errorCodeFailure;
        }

        private static bool IsReplyComplete(string serverData)
        {
            // A reply is complete once its last line has arrived: a line that ends with a line
            // break and is not a continuation line such as "250-SIZE".
            if (!serverData.EndsWith('\n'))
            {
                return false;
            }
            // For "250-SIZE 1000\r\n250 OK\r\n" the last line is "250 OK", whose fourth character
            // is a space, so the reply is complete. For "250-SIZE 1000\r\n" that character is '-',
            // so more lines are awaited.
            var lastLine = serverData.TrimEnd('\r', '\n');
            lastLine = lastLine[(lastLine.LastIndexOf('\n') + 1)..];
            // A last line shorter than four characters counts as complete.
            return lastLine.Length < 4 || lastLine[3] != '-';
        }

        /// <summary>
        /// Core exchange for every step: it optionally writes sendData, then reads until a full
        /// reply arrives or the stream yields no data, and succeeds when the reply starts with one
        /// of validResponseCodes. Null sendData only reads; null validResponseCodes can never
        /// succeed. Every exception is caught and mapped to errorCodeTimeout or errorCodeFailure on
        /// CurrentMetric.
        /// </summary>
        private bool MailSyncCommand(byte[] sendData, string errorCodeFailure, string errorCodeTimeout, string[] validResponseCodes, bool isDataConfidential = false)
        {
            var errorCode = SocketError.Success;
            var success = false;
            try
            {
                var validResponseLength = validResponseCodes != null ? validResponseCodes.Length : 0;
                if (sendData != null)
                {
                    var dataSent = Encoding.UTF8.GetString(sendData);
                    if (isDataConfidential)
                    {
                        dataSent = MaskedData;
                    }
                    Log.Info("C: " + dataSent);
                    Stream.Write(sendData, 0, sendData.Length);
                }
                // One token source covers the first read and every continuation read, so
                // Policy.ReceiveTimeout limits the whole reply, measured from here. On
                // cancellation, Wait throws OperationCanceledException, which records the timeout
                // code.
                var receiveCancellationSource = new CancellationTokenSource(Policy.ReceiveTimeout);
                var receiveCancellationToken = receiveCancellationSource.Token;
                var receiveTask = Stream.ReadAsync(ReceiveBuffer, 0, ReceiveBuffer.Length, receiveCancellationToken);
                receiveTask.Wait(receiveCancellationToken);
                var receiveLength = receiveTask.Result;
                // A first read of zero bytes goes to the else branch and records the failure code.
                if (receiveLength is > 0)
                {
                    var serverDataReceived = Encoding.UTF8.GetString(ReceiveBuffer, 0, receiveLength);
                    while (!IsReplyComplete(serverDataReceived))
                    {
                        receiveTask = Stream.ReadAsync(ReceiveBuffer, 0, ReceiveBuffer.Length, receiveCancellationToken);
                        receiveTask.Wait(receiveCancellationToken);
                        // If the stream ends mid-reply, the partial text is still logged, stored
                        // and checked for a code.
                        if (receiveTask.Result <= 0)
                        {
                            break;
                        }
                        serverDataReceived += Encoding.UTF8.GetString(ReceiveBuffer, 0, receiveTask.Result);
                    }
                    Log.Info("S: " + serverDataReceived);
                    ServerData.Append(serverDataReceived);
                    TransactionData.Append(serverDataReceived);
                    for (var i = 0; i < validResponseLength; i++)
                    {
                        if (validResponseCodes != null && serverDataReceived.StartsWith(validResponseCodes[i], StringComparison.Ordinal))
                        {
                            success = true;
                            break;
                        }
                    }
                    if (!success)
                    {
                        // errorCode is still Success here, so a reply with the wrong code records
                        // errorCodeFailure.
                        HandleSocketError(errorCode, errorCodeFailure, errorCodeTimeout);
                    }
                }
                else
                {
                    HandleSocketError(errorCode, errorCodeFailure, errorCodeTimeout);
                }
            }
            catch (OperationCanceledException ex)
            {
                success = false;
                HandleSocketError(SocketError.TimedOut, errorCodeFailure, errorCodeTimeout);
                Log.Info("SmtpClient.MailSyncCommand", ex);
            }
            catch (IOException ex)
            {
                // IOException from the stream is recorded with the timeout code, the same as a
                // cancelled read.
                success = false;
                HandleSocketError(SocketError.TimedOut, errorCodeFailure, errorCodeTimeout);
                Log.Info("SmtpClient.MailSyncCommand", ex);
            }
            catch (Exception ex)
            {
                success = false;
                // Any other exception records the failure code.
                HandleSocketError(SocketError.SocketError, errorCodeFailure, errorCodeTimeout);
                Log.Info("SmtpClient.MailSyncCommand", ex);
            }
            return success;
        }

        /// <summary>
        /// Sends AUTH CRAM-MD5 and takes the challenge from the 334 reply. It answers with base64
        /// of the user name, a space and the lowercase hex digest from EncryptCramMD5 keyed with
        /// the password, and requires 235.
        /// </summary>
        private bool MailSyncCommandAuthCramMD5()
        {
            TransactionData.Append(CommandAuthCramMD5);
            // Remembering ServerData's length before the command lets the reply to it be sliced
            // out afterwards.
            var serverDataLength = ServerData.Length;
            var success = MailSyncCommand(CommandAuthCramMD5SendBytes, "cp-smtp.results.error.command-failure-authentication", "cp-smtp.results.error.command-timeout-authentication", ValidResponseCodesAuthCommand);

            // The challenge is the server's reply to AUTH CRAM-MD5, which MailSyncCommand has
            // already added to ServerData and TransactionData.
            var cramText = ServerData.ToString(serverDataLength, ServerData.Length - serverDataLength);

            if (success)
            {
                // The challenge is the text after the first space, trimmed. If there is no space
                // past index 0, the whole reply goes to FromBase64String, which throws on
                // non-base64 text; SafeMailSyncCommandAuth then reports unknown-failure.
                var blankIndex = cramText.IndexOf(' ');
                if (0 < blankIndex)
                {
                    cramText = cramText[(blankIndex + 1)..].Trim();
                }
                var cipherBytes = Convert.FromBase64String(cramText);
                // An invalid user name or password becomes an empty string, so the exchange still
                // runs with empty credentials.
                var userNameText = Policy.UserName != TestUserName.Invalid ? Policy.UserName.ToString() : string.Empty;
                var passWordText = Policy.Password != TestPassword.Invalid ? Policy.Password.ToString() : string.Empty;
                var passwordBytes = Encoding.UTF8.GetBytes(passWordText);
                var userNameBytes = Encoding.UTF8.GetBytes(userNameText);
                var response = EncryptCramMD5(passwordBytes, cipherBytes);
                // A 16-byte digest gives 32 hex characters; with user name "u" the blob is 1 + 1 +
                // 32 = 34 bytes before base64.
                var hexBytes = Encoding.ASCII.GetBytes(Convert.ToHexString(response).ToLowerInvariant());
                var blobBytes = new byte[userNameBytes.Length + 1 + hexBytes.Length];
                Array.Copy(userNameBytes, blobBytes, userNameBytes.Length);
                blobBytes[userNameBytes.Length] = (byte)' ';
                Array.Copy(hexBytes, 0, blobBytes, userNameBytes.Length + 1, hexBytes.Length);
                var userNamePassWordText = string.Format(CultureInfo.InvariantCulture, "{0}\r\n", Convert.ToBase64String(blobBytes));

                TransactionData.Append(userNamePassWordText);

                // true masks this credential line in the log.
                success = MailSyncCommand(Encoding.UTF8.GetBytes(userNamePassWordText), "cp-smtp.results.error.command-failure-authentication", "cp-smtp.results.error.command-timeout-authentication", ValidResponseCodesAuthCommandFinal, true);
            }
            return success;
        }

        /// <summary>
        /// AUTH LOGIN takes three round trips: the command and the base64 user name must each get
        /// 334, and the base64 password must get 235.
        /// </summary>
        private bool MailSyncCommandAuthLogin()
        {
            TransactionData.Append(CommandAuthLogin);
            var success = MailSyncCommand(CommandAuthLoginSendBytes, "cp-smtp.results.error.command-failure-authentication", "cp-smtp.results.error.command-timeout-authentication", ValidResponseCodesAuthCommand);

            if (success)
            {
                var decodedUserNameText = Policy.UserName != TestUserName.Invalid ? Policy.UserName.ToString() : string.Empty;
                // An empty user name encodes to an empty string, so the line sent is only "\r\n".
                var encodedUserNameText = string.Format(CultureInfo.InvariantCulture, "{0}\r\n", Convert.ToBase64String(Encoding.UTF8.GetBytes(decodedUserNameText)));

                TransactionData.Append(encodedUserNameText);

                success = MailSyncCommand(Encoding.UTF8.GetBytes(encodedUserNameText), "cp-smtp.results.error.command-failure-authentication", "cp-smtp.results.error.command-timeout-authentication", ValidResponseCodesAuthCommand, true);

                if (success)
                {
                    var decodedPasswordText = Policy.Password != TestPassword.Invalid ? Policy.Password.ToString() : string.Empty;
                    var encodedPasswordText = string.Format(CultureInfo.InvariantCulture, "{0}\r\n", Convert.ToBase64String(Encoding.UTF8.GetBytes(decodedPasswordText)));
                    TransactionData.Append(encodedPasswordText);
                    success = MailSyncCommand(Encoding.UTF8.GetBytes(encodedPasswordText), "cp-smtp.results.error.command-failure-authentication", "cp-smtp.results.error.command-timeout-authentication", ValidResponseCodesAuthCommandFinal, true);
                }
            }
            return success;
        }

        /// <summary>
        /// AUTH PLAIN sends everything in one line: base64 of a zero byte, the user name, a zero
        /// byte and the password, with nothing before the first zero. For user "u" and password
        /// "p", the bytes 00 75 00 70 encode to "AHUAcA==". The server must answer 235 directly.
        /// </summary>
        private bool MailSyncCommandAuthPlain()
        {
            var userNameText = Policy.UserName != TestUserName.Invalid ? Policy.UserName.ToString() : string.Empty;
            var passwordText = Policy.Password != TestPassword.Invalid ? Policy.Password.ToString() : string.Empty;
            var userBytes = Encoding.UTF8.GetBytes(userNameText);
            var passBytes = Encoding.UTF8.GetBytes(passwordText);

            string base64String = null;
            using (var bufferStream = new MemoryStream())
            {
                bufferStream.WriteByte(0);
                bufferStream.Write(userBytes, 0, userBytes.Length);
                bufferStream.WriteByte(0);
                bufferStream.Write(passBytes, 0, passBytes.Length);

                base64String = Convert.ToBase64String(bufferStream.ToArray());
                bufferStream.Close();
            }

            var encodedBytes = string.Format(CultureInfo.InvariantCulture, "AUTH PLAIN {0}\r\n", base64String);
            TransactionData.Append(encodedBytes);
            return MailSyncCommand(Encoding.UTF8.GetBytes(encodedBytes), "cp-smtp.results.error.command-failure-authentication", "cp-smtp.results.error.command-timeout-authentication", ValidResponseCodesAuthCommandFinal, true);
        }

        /// <summary>
        /// Sends EHLO or HELO with the host from Url and expects 250. With isPostConnect true it
        /// uses the plain error codes and stores the elapsed time in MailHeloTiming. With false,
        /// after STARTTLS, it uses the "-ssl" codes such as
        /// "cp-smtp.results.error.command-failure-ehlo-ssl" and stores no time, so the step counts
        /// only inside SslTiming.
        /// </summary>
        private bool SafeMailSyncCommandHelo(bool isPostConnect)
        {
            var success = false;
            var timeFrame = Context.TimingProvider.TimeExecution(() =>
            {
                try
                {
                    var heloText = string.Format(CultureInfo.InvariantCulture, "{0} {1}\r\n", IsEhlo ? "EHLO" : "HELO", Url.DnsSafeHost);
                    TransactionData.Append(heloText);
                    var errorCodeTimeout = isPostConnect ? IsEhlo ? "cp-smtp.results.error.command-timeout-ehlo" : "cp-smtp.results.error.command-timeout-helo" : IsEhlo ? "cp-smtp.results.error.command-timeout-ehlo-ssl" : "cp-smtp.results.error.command-timeout-helo-ssl";
                    var errorCodeFailure = isPostConnect ? IsEhlo ? "cp-smtp.results.error.command-failure-ehlo" : "cp-smtp.results.error.command-failure-helo" : IsEhlo ? "cp-smtp.results.error.command-failure-ehlo-ssl" : "cp-smtp.results.error.command-failure-helo-ssl";
                    success = MailSyncCommand(Encoding.UTF8.GetBytes(heloText), errorCodeFailure, errorCodeTimeout, ValidResponseCodesHeloCommand);
                }
                catch (Exception ex)
                {
                    success = false;
                    CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                    Log.Info("SmtpClient.SafeMailSyncCommandHelo", ex);
                }
            });
            if (isPostConnect)
            {
                CurrentMetric.MailHeloTiming = timeFrame;
            }
            return success;
        }
    }
}
