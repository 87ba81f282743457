/*
 * Runs one SMTP conversation over an IStream for a monitor test, with one method per protocol
 * step. Each step returns whether it succeeded and writes a failure code and timings into the
 * shared SmtpMetrics. Every step goes through MailSyncCommand, which sends a command, reads the
 * whole reply, appends the reply to ServerData and TransactionData, and checks its leading code
 * against the step's accepted codes. Each command consumes one reply, so calls have to follow the
 * conversation: greeting first, then EHLO or HELO, STARTTLS and authentication where used, then
 * MAIL FROM, RCPT TO, DATA and QUIT.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Core.Utility;
using System;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
    internal class SmtpClient
    {
        #region Constants

        /// <summary>
        /// Each fixed command keeps two forms, both ending in the CRLF that SMTP lines need. The
        /// string form is appended to TransactionData. The byte form is encoded once as UTF-8 and
        /// written to the stream.
        /// </summary>
        private const string CommandAuthCramMD5 = "AUTH CRAM-MD5\r\n";
        private static readonly byte[] CommandAuthCramMD5SendBytes = Encoding.UTF8.GetBytes(CommandAuthCramMD5);

        private const string CommandAuthLogin = "AUTH LOGIN\r\n";
        private static readonly byte[] CommandAuthLoginSendBytes = Encoding.UTF8.GetBytes(CommandAuthLogin);

        private const string CommandData = "DATA\r\n";
        private static readonly byte[] CommandDataSendBytes = Encoding.UTF8.GetBytes(CommandData);


        private const string CommandQuit = "QUIT\r\n";
        private static readonly byte[] CommandQuitSendBytes = Encoding.UTF8.GetBytes(CommandQuit);


        private const string CommandStartTls = "STARTTLS\r\n";
        private static readonly byte[] CommandStartTlsSendBytes = Encoding.UTF8.GetBytes(CommandStartTls);

        /// <summary>
        /// Replaces credential text in log lines and in the recorded transaction, for AUTH PLAIN
        /// and for the AUTH LOGIN password line.
        /// </summary>
        private const string MaskedData = "********";

        // response codes
        private static readonly string[] ValidResponseCodesPreHeloCommand = new string[] { "220" };
        /// <summary>
        /// Each step accepts a single code, matched as a prefix of the whole reply. 334 asks for
        /// the next authentication line, 235 confirms authentication, 354 invites the message body,
        /// 250 accepts a command and 221 acknowledges QUIT.
        /// </summary>
        private static readonly string[] ValidResponseCodesAuthCommand = new string[] { "334" };
        private static readonly string[] ValidResponseCodesAuthCommandFinal = new string[] { "235" };
        private static readonly string[] ValidResponseCodesDataCommand = new string[] { "354" };
        private static readonly string[] ValidResponseCodesDefault = new string[] { "250" };
        private static readonly string[] ValidResponseCodesHeloCommand = new string[] { "250" };
        private static readonly string[] ValidResponseCodesMailFromCommand = new string[] { "250" };
        private static readonly string[] ValidResponseCodesMessage = new string[] { "250" };
        private static readonly string[] ValidResponseCodesStartTlsCommand = new string[] { "220" };
        private static readonly string[] ValidResponseCodesQuitCommand = new string[] { "221" };

        /// <summary>
        /// The same hasher serves three uses: shortening long CRAM-MD5 keys, the inner hash and the
        /// outer hash.
        /// </summary>
        private static readonly EncryptUtility EncryptMD5 = new EncryptUtility(EncryptUtility.Choice.md5);

        #endregion

        #region Properties

        /// <summary>
        /// EHLO is sent when a user name or password is configured or the connection is secure;
        /// otherwise HELO is sent. The value is computed on each read, so it reflects the policy
        /// and IsSecure at the moment of the call.
        /// </summary>
        private bool IsEhlo => Policy.UserName != TestUserName.Invalid || Policy.Password != TestPassword.Invalid || IsSecure;

        private MonitorTestSessionPolicy Policy { get; set; }

        private ILog Log { get; set; }

        private Uri Url { get; set; }

        private MonitorContext Context { get; set; }

        /// <summary>
        /// Every step writes its error code and timings into this object. A later failure
        /// overwrites the code left by an earlier one.
        /// </summary>
        protected SmtpMetrics CurrentMetric { get; set; }

        private bool IsSecure { get; set; }

        private byte[] ReceiveBuffer { get; set; }

        /// <summary>
        /// Starts as the connection stream. SafeMailSyncCommandStartTls swaps in the SSL stream
        /// after a 220 reply, so all later reads and writes go through TLS.
        /// </summary>
        internal IStream Stream { get; set; }

        /// <summary>
        /// Holds only the server's replies, in arrival order. The CRAM-MD5 step slices its
        /// challenge off the end of this builder.
        /// </summary>
        internal StringBuilder ServerData { get; set; } = new StringBuilder();

        /// <summary>
        /// Holds both sides of the conversation in order. Each step appends its command before
        /// sending, and MailSyncCommand appends the reply. The AUTH PLAIN line and the AUTH LOGIN
        /// password are masked.
        /// </summary>
        internal StringBuilder TransactionData { get; set; } = new StringBuilder();

        #endregion

        #region Construction

        public SmtpClient(MonitorTestSessionPolicy policy, Uri url, bool isSecure, IStream stream, MonitorContext context, SmtpMetrics currentMetric, ILog log)
        {
            Policy = policy;
            Url = url;
            IsSecure = isSecure;
            Stream = stream;
            Context = context;
            CurrentMetric = currentMetric;
            Log = log;
            // A single read fills at most this many bytes. A reply longer than the buffer is
            // read in several parts until its final line arrives.
            ReceiveBuffer = new byte[policy.ReceiveBufferSize];
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Reads the server's greeting without sending anything, because MailSyncCommand skips the
        /// write when the data is null. Success needs a reply starting with 220. Failures get
        /// connection codes rather than command codes, and the elapsed time becomes
        /// MailGreetingTiming. Any exception escaping the read is recorded as an unknown failure
        /// and is not rethrown.
        /// </summary>
        internal bool SafeMailSyncCommandPreHelo()
        {
            bool success_ = false;
            CurrentMetric.MailGreetingTiming = Context.TimingProvider.TimeExecution(() =>
            {
                try
                {
                    success_ = MailSyncCommand(null, "cp-smtp.results.error.connection-failure", "cp-smtp.results.error.connection-timeout", ValidResponseCodesPreHeloCommand);
                }
                catch (Exception exception_)
                {
                    success_ = false;
                    CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                    Log.Info($"{nameof(SmtpClient)}.{nameof(SafeMailSyncCommandPreHelo)}", exception_);
                }
            });
            return success_;
        }

        /// <summary>
        /// Counts as the post-connect greeting, so its time goes into MailHeloTiming and the
        /// non-SSL error codes apply.
        /// </summary>
        internal bool SafeMailSyncCommandHelo()
        {
            return SafeMailSyncCommandHelo(true);
        }

        /// <summary>
        /// Sends STARTTLS and, on a 220 reply, wraps Stream in an SSL stream and authenticates as a
        /// client. It then sends EHLO or HELO again over the encrypted stream. The whole sequence,
        /// including that second greeting, is timed into SslTiming.
        /// </summary>
        internal bool SafeMailSyncCommandStartTls()
        {
            RemoteCertificateValidationCallback fnRemoteValidationCallback = (sender_, cert_, chain_, sslPolicyErrors_) =>
            {
                // A server certificate with chain or name errors is accepted only when the policy
                // says to ignore SSL errors.
                return Policy.IgnoreSslErrors ? true : (sslPolicyErrors_ == SslPolicyErrors.None ? true : false);
            };

            // Chooses a client certificate in order: the first one whose Issuer text exactly
            // equals an acceptable issuer named by the server, else the first offered certificate,
            // else null so that none is sent.
            LocalCertificateSelectionCallback fnLocalCertSelectionCallback = (sender_, targetHost_, localCerts_, remoteCert_, acceptableIssuers_) =>
            {
                if (acceptableIssuers_ != null && acceptableIssuers_.Length != 0 && localCerts_ != null && localCerts_.Count > 0)
                {
                    foreach (X509Certificate certification in localCerts_)
                    {
                        string issuer = certification.Issuer;
                        if (Array.IndexOf(acceptableIssuers_, issuer) != -1)
                        {
                            return certification;
                        }
                    }
                }

                return localCerts_ != null && localCerts_.Count > 0 ? localCerts_[0] : null;
            };

            bool success_ = false;
            CurrentMetric.SslTiming = Context.TimingProvider.TimeExecution(() =>
            {
                try
                {
                    TransactionData.Append(CommandStartTls);
                    success_ = MailSyncCommand(CommandStartTlsSendBytes, "cp-smtp.results.error.command-failure-start-tls", "cp-smtp.results.error.command-timeout-start-tls", ValidResponseCodesStartTlsCommand);
                    if (success_)
                    {
                        ISslStream sslStream_ = Context.SocketsProvider.CreateSslStream(Stream, true, fnRemoteValidationCallback, fnLocalCertSelectionCallback, Policy.DefaultEncryptionPolicy);
                        X509Certificate2Collection clientCertificates_ = Policy.ClientCertificates;
                        // Url.DnsSafeHost is the name the server certificate is checked against
                        // during the handshake. The two callbacks above decide server trust and
                        // the client certificate.
                        sslStream_.AuthenticateAsClient(Url.DnsSafeHost, clientCertificates_, Policy.DefaultSecureProtocols, Policy.DefaultSecureCheckCertificateRevocation);
                        // Swapping Stream before the second greeting sends that greeting and every
                        // later command through TLS.
                        Stream = sslStream_;
                        // Passing false leaves MailHeloTiming from the first greeting in place and
                        // selects the -ssl error codes.
                        success_ = SafeMailSyncCommandHelo(false);
                    }
                }
                catch (AuthenticationException exception_)
                {
                    // MailSyncCommand and the greeting catch their own errors, so exceptions that
                    // reach here come mainly from creating or authenticating the SSL stream. A
                    // failed handshake gets its own code; anything else is reported as an SSL
                    // failure.
                    success_ = false;
                    CurrentMetric.ErrorCode = "common.results.error.secure-authentication-failure";
                    Log.Info($"{nameof(SmtpClient)}.{nameof(SafeMailSyncCommandStartTls)}", exception_);
                }
                catch (Exception exception_)
                {
                    success_ = false;
                    CurrentMetric.ErrorCode = "cp-smtp.results.error.ssl-failure";
                    Log.Info($"{nameof(SmtpClient)}.{nameof(SafeMailSyncCommandStartTls)}", exception_);
                }
            });
            return success_;
        }

        /// <summary>
        /// Runs the configured authentication exchange and times it into MailAuthenticationTiming.
        /// Plain and any unlisted method both use AUTH PLAIN. An exception such as an undecodable
        /// challenge becomes an unknown failure.
        /// </summary>
        internal bool SafeMailSyncCommandAuth()
        {
            bool success_ = false;
            CurrentMetric.MailAuthenticationTiming = Context.TimingProvider.TimeExecution(() =>
            {
                try
                {
                    switch (Policy.AuthenticationType)
                    {
                        case AuthenticationMethodType.CramMD5:
                            success_ = MailSyncCommandAuthCramMD5();
                            break;
                        case AuthenticationMethodType.Login:
                            success_ = MailSyncCommandAuthLogin();
                            break;
                        case AuthenticationMethodType.Plain:
                        default:
                            success_ = MailSyncCommandAuthPlain();
                            break;
                    }
                }
                catch (Exception exception_)
                {
                    success_ = false;
                    CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                    Log.Info($"{nameof(SmtpClient)}.{nameof(SafeMailSyncCommandAuth)}", exception_);
                }
            });
            return success_;
        }

        /// <summary>
        /// Announces the sender. Unlike the greeting and authentication steps, this step is not
        /// timed.
        /// </summary>
        internal bool SafeMailSyncCommandMailFrom()
        {
            bool success_ = false;
            try
            {
                // SIZE is MailMessage.Length and MailFrom is inserted exactly as stored. For
                // example, MailFrom "<sender>" and a 120-character message give "MAIL
                // FROM:<sender> SIZE=120".
                string command_ = string.Format(CultureInfo.InvariantCulture, "MAIL FROM:{0} SIZE={1}\r\n", Policy.MailFrom, Policy.MailMessage.Length);
                TransactionData.Append(command_);
                success_ = MailSyncCommand(Encoding.UTF8.GetBytes(command_), "cp-smtp.results.error.command-failure-mail-from", "cp-smtp.results.error.command-timeout-mail-from", ValidResponseCodesMailFromCommand);
            }
            catch (Exception exception_)
            {
                success_ = false;
                CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                Log.Info($"{nameof(SmtpClient)}.{nameof(SafeMailSyncCommandMailFrom)}", exception_);
            }
            return success_;
        }

        /// <summary>
        /// Sends one RCPT TO per recipient in policy order, each expecting 250.
        /// </summary>
        internal bool SafeMailSyncCommandRcptTo()
        {
            bool success_ = false;
            try
            {
                // The loop stops at the first rejected recipient, so any rejection fails the
                // step. With no recipients the method returns false.
                foreach (string recipient_ in Policy.MailRecipients)
                {
                    string command_ = string.Format(CultureInfo.InvariantCulture, "RCPT TO:{0}\r\n", recipient_);
                    TransactionData.Append(command_);
                    success_ = MailSyncCommand(Encoding.UTF8.GetBytes(command_), "cp-smtp.results.error.command-failure-recipients-to", "cp-smtp.results.error.command-timeout-recipients-to", ValidResponseCodesDefault);
                    if (!success_)
                    {
                        break;
                    }
                }
            }
            catch (Exception exception_)
            {
                success_ = false;
                CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                Log.Info($"{nameof(SmtpClient)}.{nameof(SafeMailSyncCommandRcptTo)}", exception_);
            }
            return success_;
        }

        /// <summary>
        /// Takes two round trips: DATA must get 354 before the message is sent, and the message
        /// must then get 250.
        /// </summary>
        internal bool SafeMailSyncCommandDataMessage()
        {
            bool success_ = false;
            try
            {
                TransactionData.Append(CommandData);
                success_ = MailSyncCommand(CommandDataSendBytes, "cp-smtp.results.error.command-failure-data", "cp-smtp.results.error.command-timeout-data", ValidResponseCodesDataCommand);
                if (!success_)
                {
                    return false;
                }

                TransactionData.Append(Policy.MailMessage);
                // The message is written exactly as stored, with nothing appended. It must
                // therefore carry its own end-of-data line, or the server has no reason to reply.
                success_ = MailSyncCommand(Encoding.UTF8.GetBytes(Policy.MailMessage), "cp-smtp.results.error.command-failure-message", "cp-smtp.results.error.command-timeout-message", ValidResponseCodesMessage);
                if (!success_)
                {
                    return false;
                }
                // Set only after both replies are accepted, so MailBytes stays null when any part
                // of this step fails.
                CurrentMetric.MailBytes = Policy.MailMessage.Length;
            }
            catch (Exception exception_)
            {
                success_ = false;
                CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                Log.Info($"{nameof(SmtpClient)}.{nameof(SafeMailSyncCommandDataMessage)}", exception_);
            }
            return success_;
        }

        /// <summary>
        /// Ends the session and expects 221. The exchange runs inside TimeExecution, and only the
        /// success flag is returned to the caller.
        /// </summary>
        internal bool SafeMailSyncCommandQuit()
        {
            bool success_ = false;

            Context.TimingProvider.TimeExecution(() =>
            {
                try
                {
                    TransactionData.Append(CommandQuit);
                    success_ = MailSyncCommand(CommandQuitSendBytes, "cp-smtp.results.error.command-failure-quit", "cp-smtp.results.error.command-timeout-quit", ValidResponseCodesQuitCommand);
                }
                catch (Exception exception_)
                {
                    success_ = false;
                    CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                    Log.Info($"{nameof(SmtpClient)}.{nameof(SafeMailSyncCommandQuit)}", exception_);
                }
            });

            return success_;
        }

        #endregion

        #region Help methods

        /// <summary>
        /// Computes a keyed MD5 hash of messageData, with keyData as the key, in the HMAC form. A
        /// key longer than Policy.BlockSize is hashed first, and a shorter key is zero-padded to
        /// BlockSize. The result is MD5(key XOR 0x5C + MD5(key XOR 0x36 + message)). With BlockSize
        /// 64 and a 10-byte password, the key becomes the password plus 54 zero bytes. The inner
        /// hash then covers 64 bytes plus the challenge, and the outer hash covers 64 bytes plus
        /// the inner digest.
        /// </summary>
        private byte[] EncryptCramMD5(byte[] keyData, byte[] messageData)
        {
            int blockSize_ = Policy.BlockSize;

            // Key data must be within block size
            if (keyData.Length > blockSize_)
            {
                // The hashed key then goes through the padding step below when it is shorter than
                // a block.
                keyData = EncryptMD5.Encrypt(keyData);
            }

            // Make sure its with the block size
            if (keyData.Length < blockSize_)
            {
                // New arrays start zero-filled, so copying the key in leaves zero bytes after it.
                byte[] tempKeyData_ = new byte[blockSize_];
                Array.Copy(keyData, tempKeyData_, keyData.Length);
                keyData = tempKeyData_;
            }

            // Prepare the inner block/ipad
            byte[] opad = new byte[blockSize_];
            byte[] ipad = new byte[blockSize_];
            // The two steps above leave keyData at least blockSize_ long, so every index read here
            // exists.
            for (int index_ = 0; index_ < blockSize_; index_++)
            {
                opad[index_] = (byte)(0x5C ^ keyData[index_]);
                ipad[index_] = (byte)(0x36 ^ keyData[index_]);
            }

            // The inner input is the ipad block followed by the challenge bytes.
            byte[] encryptData1 = new byte[blockSize_ + messageData.Length];
            Array.Copy(ipad, encryptData1, blockSize_);
            Array.Copy(messageData, 0, encryptData1, blockSize_, messageData.Length);
            byte[] encryptData2 = EncryptMD5.Encrypt(encryptData1);
            // The outer input is the opad block followed by the inner digest, and its hash is the
            // returned result.
            byte[] destinationArray = new byte[blockSize_ + encryptData2.Length];
            Array.Copy(opad, destinationArray, blockSize_);
            Array.Copy(encryptData2, 0, destinationArray, blockSize_, encryptData2.Length);

            // return encrypted data
            return EncryptMD5.Encrypt(destinationArray);
        }

        /// <summary>
        /// Only SocketError.TimedOut selects the timeout code. Every other value, including Success
        /// for a rejected or empty reply, selects the failure code.
        /// </summary>
        private void HandleSocketError(SocketError errorCode, string errorCodeFailure, string errorCodeTimeout)
        {
            CurrentMetric.ErrorCode = errorCode == SocketError.TimedOut ? errorCodeTimeout : errorCodeFailure;
        }

        /// <summary>
        /// A reply is complete once its last line has arrived: a line that ends with a line break
        /// and is not a continuation line such as "250-SIZE".
        /// </summary>
        private static bool IsReplyComplete(string receivedData)
        {
            // A reply cut off mid-line cannot be complete. Example: "250-SIZE 1000\r\n250 OK\r\n"
            // trims to the last line "250 OK", whose fourth character is a space, so the reply is
            // complete. "250-SIZE 1000\r\n" alone ends on a hyphen line, so it is not.
            if (!receivedData.EndsWith('\n'))
            {
                return false;
            }
            string lastLine_ = receivedData.TrimEnd('\r', '\n');
            // LastIndexOf returns -1 for a single-line reply, so adding 1 starts at index 0 and
            // keeps the whole text.
            lastLine_ = lastLine_.Substring(lastLine_.LastIndexOf('\n') + 1);
            // Lines shorter than four characters have no position 3 to test, so they count as
            // final.
            return lastLine_.Length < 4 || lastLine_[3] != '-';
        }

        /// <summary>
        /// Returns true only when the reply text starts with one of validResponseCodes; a null or
        /// empty list never succeeds. On failure it sets ErrorCode: the timeout code after an
        /// IOException, the failure code otherwise. It catches every exception itself.
        /// isDataConfidential masks only the log line, while callers choose what goes into
        /// TransactionData.
        /// </summary>
        private bool MailSyncCommand(byte[] sendData, string errorCodeFailure, string errorCodeTimeout, string[] validResponseCodes, bool isDataConfidential = false)
        {
            // Stays Success on the normal path, so a rejected or empty reply maps to the failure
            // code and not the timeout code.
            SocketError errorCode_ = SocketError.Success;
            bool success_ = false;

            try
            {
                int validResponseCodesCount_ = validResponseCodes != null ? validResponseCodes.Length : 0;
                // Null sendData means read only, as for the greeting that the server sends
                // unprompted.
                if (sendData != null)
                {
                    string sendDataString_ = Encoding.UTF8.GetString(sendData);
                    if (isDataConfidential)
                    {
                        sendDataString_ = MaskedData;
                    }

                    Log.Info($"Sending command to SMTP server: {sendDataString_}");
                    Stream.Write(sendData, 0, sendData.Length);
                }

                // Reads until the reply's final line arrives and judges the reply by its first
                // bytes. For multi-line replies such as EHLO, the code is taken from the first
                // line only.
                int byteCountReceived_ = Stream.Read(ReceiveBuffer, 0, ReceiveBuffer.Length);
                // A first read that yields no bytes gives no reply to judge and is reported with
                // the failure code.
                if (byteCountReceived_ > 0)
                {
                    string receivedData_ = Encoding.UTF8.GetString(ReceiveBuffer, 0, byteCountReceived_);
                    while (!IsReplyComplete(receivedData_))
                    {
                        int moreByteCount_ = Stream.Read(ReceiveBuffer, 0, ReceiveBuffer.Length);
                        // If the stream ends before the final line, the partial reply is still
                        // logged, recorded and checked.
                        if (moreByteCount_ <= 0)
                        {
                            break;
                        }
                        receivedData_ += Encoding.UTF8.GetString(ReceiveBuffer, 0, moreByteCount_);
                    }
                    Log.Info($"Response received from SMTP server: {receivedData_}");
                    // Replies go into both builders before the code check, so rejected replies are
                    // kept as well.
                    ServerData.Append(receivedData_);
                    TransactionData.Append(receivedData_);
                    for (int index_ = 0; index_ < validResponseCodesCount_; index_++)
                    {
                        // An ordinal prefix match on the whole reply: "250-SIZE 1000..." passes
                        // for 250, while a reply starting with 5 fails.
                        if (receivedData_.StartsWith(validResponseCodes[index_], StringComparison.Ordinal))
                        {
                            success_ = true;
                            break;
                        }
                    }

                    if (!success_)
                    {
                        HandleSocketError(errorCode_, errorCodeFailure, errorCodeTimeout);
                    }
                }
                else
                {
                    HandleSocketError(errorCode_, errorCodeFailure, errorCodeTimeout);
                }
            }
            catch (IOException exception_)
            {
                // Any IOException is treated as a timeout.
                success_ = false;
                HandleSocketError(SocketError.TimedOut, errorCodeFailure, errorCodeTimeout);

                Log.Info($"{nameof(SmtpClient)}.{nameof(MailSyncCommand)}", exception_);
            }
            catch (Exception exception_)
            {
                success_ = false;
                // Any other exception maps to the failure code.
                HandleSocketError(SocketError.SocketError, errorCodeFailure, errorCodeTimeout);

                Log.Info($"{nameof(SmtpClient)}.{nameof(MailSyncCommand)}", exception_);
            }
            return success_;
        }

        /// <summary>
        /// Sends AUTH CRAM-MD5 and expects 334 with a base64 challenge. It answers with the user
        /// name and the lowercase hex keyed hash of the challenge, using the password as key, then
        /// expects 235. The answer line is masked in the log but recorded in TransactionData as
        /// sent.
        /// </summary>
        private bool MailSyncCommandAuthCramMD5()
        {
            TransactionData.Append(CommandAuthCramMD5);

            // Marks where this command's reply starts in ServerData, so only that reply is taken
            // as the challenge.
            int serverDataLength_ = ServerData.Length;

            bool success_ = MailSyncCommand(CommandAuthCramMD5SendBytes, "cp-smtp.results.error.command-failure-authentication", "cp-smtp.results.error.command-timeout-authentication", ValidResponseCodesAuthCommand);
            // The challenge is the server's reply to AUTH CRAM-MD5, which MailSyncCommand has
            // already added to ServerData and TransactionData.
            string responseString_ = ServerData.ToString(serverDataLength_, ServerData.Length - serverDataLength_);
            if (success_)
            {
                // Drops the reply code and its space, so "334 <base64>\r\n" becomes "<base64>". A
                // reply with no space after position 0 is decoded as it is.
                int position_ = responseString_.IndexOf(' ');
                if (0 < position_)
                {
                    responseString_ = responseString_.Substring(position_ + 1).Trim();
                }
                // Text that is not valid base64 throws here, and SafeMailSyncCommandAuth records
                // it as an unknown failure.
                byte[] receivedBytes = Convert.FromBase64String(responseString_);

                // An unset user name or password is sent as an empty string.
                string userNameString = Policy.UserName != TestUserName.Invalid ? Policy.UserName.ToString() : string.Empty;
                string passwordString = Policy.Password != TestPassword.Invalid ? Policy.Password.ToString() : string.Empty;
                byte[] passwordStringBytes_ = Encoding.UTF8.GetBytes(passwordString);
                byte[] userNameBytes = Encoding.UTF8.GetBytes(userNameString);
                // The password is the key and the decoded challenge is the message.
                byte[] result = EncryptCramMD5(passwordStringBytes_, receivedBytes);
                // Sends the user name, a space and the digest in lowercase hex, base64-encoded together.
                byte[] hexBytes = Encoding.ASCII.GetBytes(Convert.ToHexString(result).ToLowerInvariant());
                // The layout is the user name bytes, one space, then the hex text. User "bob" with
                // an N-character hex string gives 3 + 1 + N bytes before base64.
                byte[] arrayToSend = new byte[userNameBytes.Length + 1 + hexBytes.Length];
                Array.Copy(userNameBytes, arrayToSend, userNameBytes.Length);
                arrayToSend[userNameBytes.Length] = (byte)' ';
                Array.Copy(hexBytes, 0, arrayToSend, userNameBytes.Length + 1, hexBytes.Length);
                string command_ = string.Format(CultureInfo.InvariantCulture, "{0}\r\n", Convert.ToBase64String(arrayToSend));
                TransactionData.Append(command_);
                // Passing true masks this line in the log. A reply of 235 confirms the login.
                success_ = MailSyncCommand(Encoding.UTF8.GetBytes(command_), "cp-smtp.results.error.command-failure-authentication", "cp-smtp.results.error.command-timeout-authentication", ValidResponseCodesAuthCommandFinal, true);
            }
            return success_;
        }

        /// <summary>
        /// Takes three round trips: AUTH LOGIN and then the base64 user name must each get 334, and
        /// the base64 password must get 235. Any rejection returns at once, without sending the
        /// next line.
        /// </summary>
        private bool MailSyncCommandAuthLogin()
        {
            TransactionData.Append(CommandAuthLogin);

            bool success_ = MailSyncCommand(CommandAuthLoginSendBytes, "cp-smtp.results.error.command-failure-authentication", "cp-smtp.results.error.command-timeout-authentication", ValidResponseCodesAuthCommand);
            if (!success_)
            {
                return success_;
            }

            string userNameString = Policy.UserName != TestUserName.Invalid ? Policy.UserName.ToString() : string.Empty;
            string commandUser_ = string.Format(CultureInfo.InvariantCulture, "{0}\r\n", Convert.ToBase64String(Encoding.UTF8.GetBytes(userNameString)));
            TransactionData.Append(commandUser_);

            success_ = MailSyncCommand(Encoding.UTF8.GetBytes(commandUser_), "cp-smtp.results.error.command-failure-authentication", "cp-smtp.results.error.command-timeout-authentication", ValidResponseCodesAuthCommand);
            if (!success_)
            {
                return success_;
            }

            string passwordString = Policy.Password != TestPassword.Invalid ? Policy.Password.ToString() : string.Empty;
            string commandPassword_ = string.Format(CultureInfo.InvariantCulture, "{0}\r\n", Convert.ToBase64String(Encoding.UTF8.GetBytes(passwordString)));
            // Only the mask goes into TransactionData; the real password is sent below and is
            // masked in the log too.
            TransactionData.Append(MaskedData + "\r\n");

            success_ = MailSyncCommand(Encoding.UTF8.GetBytes(commandPassword_), "cp-smtp.results.error.command-failure-authentication", "cp-smtp.results.error.command-timeout-authentication", ValidResponseCodesAuthCommandFinal, true);

            return success_;
        }

        /// <summary>
        /// Sends the credentials on the same line as AUTH PLAIN, so a single reply of 235 decides
        /// the result. The decoded payload is a zero byte, the user name, a zero byte and the
        /// password, which leaves the part before the first zero empty. User "bob" with password
        /// "pw" gives 1 + 3 + 1 + 2 = 7 bytes before base64.
        /// </summary>
        private bool MailSyncCommandAuthPlain()
        {
            string userNameString = Policy.UserName != TestUserName.Invalid ? Policy.UserName.ToString() : string.Empty;
            string passwordString = Policy.Password != TestPassword.Invalid ? Policy.Password.ToString() : string.Empty;
            byte[] userNameStringBytes_ = Encoding.UTF8.GetBytes(userNameString);
            byte[] passwordStringBytes_ = Encoding.UTF8.GetBytes(passwordString);
            string encodedCredentials_ = null;
            using (MemoryStream stream_ = new MemoryStream())
            {
                stream_.WriteByte(0X00);
                stream_.Write(userNameStringBytes_, 0, userNameStringBytes_.Length);
                stream_.WriteByte(0X00);
                stream_.Write(passwordStringBytes_, 0, passwordStringBytes_.Length);
                encodedCredentials_ = Convert.ToBase64String(stream_.ToArray());
                stream_.Close();
            }
            string command_ = string.Format(CultureInfo.InvariantCulture, "AUTH PLAIN {0}\r\n", encodedCredentials_);
            // The recorded line carries the mask in place of the credentials, and the sent line is
            // masked in the log.
            TransactionData.Append(string.Format(CultureInfo.InvariantCulture, "AUTH PLAIN {0}\r\n", MaskedData));
            return MailSyncCommand(Encoding.UTF8.GetBytes(command_), "cp-smtp.results.error.command-failure-authentication", "cp-smtp.results.error.command-timeout-authentication", ValidResponseCodesAuthCommandFinal, true);
        }

        /// <summary>
        /// Sends EHLO or HELO with the URL's host and expects 250. isPostConnect selects the plain
        /// or the -ssl error codes and decides whether the time is kept in MailHeloTiming. The
        /// greeting after STARTTLS passes false, so its time is counted only within SslTiming.
        /// </summary>
        private bool SafeMailSyncCommandHelo(bool isPostConnect)
        {
            bool success_ = false;
            TimeFrame timing_ = Context.TimingProvider.TimeExecution(() =>
            {
                try
                {
                    string command_ = string.Format(CultureInfo.InvariantCulture, "{0} {1}\r\n", IsEhlo ? "EHLO" : "HELO", Url.DnsSafeHost);
                    TransactionData.Append(command_);
                    // There are four code pairs: before or after STARTTLS, each with EHLO or HELO.
                    // For example, an EHLO timeout after STARTTLS records
                    // command-timeout-ehlo-ssl.
                    string errorCodeTimeout_ = isPostConnect ? (IsEhlo ? "cp-smtp.results.error.command-timeout-ehlo" : "cp-smtp.results.error.command-timeout-helo") : (IsEhlo ? "cp-smtp.results.error.command-timeout-ehlo-ssl" : "cp-smtp.results.error.command-timeout-helo-ssl");
                    string errorCodeFailure_ = isPostConnect ? (IsEhlo ? "cp-smtp.results.error.command-failure-ehlo" : "cp-smtp.results.error.command-failure-helo") : (IsEhlo ? "cp-smtp.results.error.command-failure-ehlo-ssl" : "cp-smtp.results.error.command-failure-helo-ssl");
                    success_ = MailSyncCommand(Encoding.UTF8.GetBytes(command_), errorCodeFailure_, errorCodeTimeout_, ValidResponseCodesHeloCommand);
                }
                catch (Exception exception_)
                {
                    success_ = false;
                    CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                    Log.Info($"{nameof(SmtpClient)}.{nameof(SafeMailSyncCommandHelo)}", exception_);
                }
            });
            if (isPostConnect)
            {
                CurrentMetric.MailHeloTiming = timing_;
            }
            return success_;
        }

        #endregion
    }
}
