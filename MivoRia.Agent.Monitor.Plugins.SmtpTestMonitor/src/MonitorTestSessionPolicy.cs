/*
 * Builds the settings for one SMTP test session from a capability dictionary. When message bytes
 * are supplied, it also prepares the message body and derives the envelope sender and recipients
 * from it. The constructor passes the dictionary to SetCapabilities, which copies each known key
 * into a property only when its value has the expected type, so absent or mistyped entries keep
 * the property initializer defaults. The message bytes are handled last: ParseRequestPostData
 * decodes them, PrepareMessageData terminates them, ExtractMailHeaders cuts off the header block
 * and ExtractMailFromAndRecipients reads the From, To, CC and BCC lines.
 */
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using TestId = MivoRia.Agent.Domain.ValueTypes.Tests.TestId;
using TestPassword = MivoRia.Agent.Domain.ValueTypes.Tests.TestPassword;
using TestUserName = MivoRia.Agent.Domain.ValueTypes.Tests.TestUserName;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
    /// <summary>
    /// Every setter is private and is reached only from SetCapabilities and the message parsing it
    /// starts, so values are fixed once construction finishes.
    /// </summary>
    internal class MonitorTestSessionPolicy
    {
        public X509Certificate2Collection ClientCertificates { get; private set; }

        public EncryptionPolicy DefaultEncryptionPolicy { get; private set; }

        public bool DefaultSecureCheckCertificateRevocation { get; private set; } = true;

        public SslProtocols DefaultSecureProtocols { get; private set; } = SslProtocols.None;

        /// <summary>
        /// Time limit passed to EmailUtility.IsValidAddress for each address check; no capability
        /// key changes it, so it stays at DefaultRegexTimeout.
        /// </summary>
        public Milliseconds EmailRegexTimeout { get; private set; } = DefaultRegexTimeout;

        public bool IgnoreSslErrors { get; private set; }

        /// <summary>
        /// No capability key sets this, so it keeps the SMTP port value.
        /// </summary>
        public InternetPort DefaultPort { get; private set; } = InternetPort.Smtp;

        public DnsAddressSelectionStrategy DnsAddressSelectionStrategy { get; private set; }

        public int ReceiveBufferSize { get; private set; } = DefaultReceiveBufferSize;

        public int ReceiveTimeout { get; private set; } = DefaultReceiveTimeout;

        public int SendTimeout { get; private set; } = DefaultSendTimeout;

        public int BlockSize { get; private set; } = DefaultBlockSize;

        /// <summary>
        /// Stays null unless the message data yields at least one valid recipient; then it holds
        /// the first From address, or DefaultMailFrom, wrapped in angle brackets.
        /// </summary>
        public string MailFrom { get; private set; }

        public TestUserName UserName { get; private set; }

        public TestPassword Password { get; private set; }

        /// <summary>
        /// Recipients from To, CC and BCC lines in header order, without case-insensitive
        /// duplicates, each wrapped in angle brackets; null when there is no message data or no
        /// valid recipient.
        /// </summary>
        public List<string> MailRecipients { get; private set; }

        /// <summary>
        /// Set whenever the message bytes are not blank, even if no recipients are found.
        /// </summary>
        public string MailMessage { get; private set; }

        public TestId TestId { get; private set; } = TestId.Invalid;

        public AuthenticationMethodType AuthenticationType { get; private set; }

        /// <summary>
        /// Zero unless the cp-smtp.overall-timeout capability supplies an int.
        /// </summary>
        public int TimeoutTimeMSecOverride { get; private set; }

        /// <summary>
        /// Property initializers have already applied their defaults before this body runs, so
        /// SetCapabilities only overrides the keys that are supplied.
        /// </summary>
        public MonitorTestSessionPolicy(ITestMonitorCapabilities desiredCapabilities)
        {
            SetCapabilities(desiredCapabilities.Capabilities);
        }

        private string NormalizeEmail(string emailAddress)
        {
            if (emailAddress.StartsWith(OpeningAngularBracket, StringComparison.InvariantCultureIgnoreCase)
                && emailAddress.EndsWith(ClosingAngularBracket, StringComparison.InvariantCultureIgnoreCase))
            {
                return emailAddress;
            }

            var builder = new StringBuilder();

            builder.Append(OpeningAngularBracket);
            builder.Append(emailAddress);
            builder.Append(ClosingAngularBracket);

            return builder.ToString();
        }

        private void ExtractMailFromAndRecipients(string messageHeaders)
        {
            string mailFrom = null;
            List<string> recipients = null;

            Dictionary<string, bool> uniqueRecipients = null;

            // Returning here leaves MailFrom and MailRecipients null.
            if (string.IsNullOrEmpty(messageHeaders))
            {
                return;
            }

            // Retrieve mail from address. Note that can be only one address "From". If more than one, take aside the first one.
            //
            var fromLines = messageHeaders.Split('\n');
            // Splitting on '\n' leaves a trailing '\r' on each CRLF line; the '.' in the capture
            // group matches it and the Trim calls remove it.
            foreach (var headerLine in fromLines)
            {
                // Only the first matching From line is used; later From lines fall through to the
                // recipient regex, which does not match them, so they are skipped.
                if (mailFrom is null)
                {
                    // Look for FROM.
                    //
                    var match = RegexMailFrom.Match(headerLine);
                    if (match.Success)
                    {
                        mailFrom = match.Groups[2].ToString().Trim();
                        continue;
                    }
                }

                // Look for To,CC,BCC
                //
                var matchRecipient = RegexRecipient.Match(headerLine);
                if (!matchRecipient.Success)
                {
                    continue;
                }

                recipients ??= [];
                uniqueRecipients ??= [];

                var emails = matchRecipient.Groups[2].ToString().Trim().Split(';');
                foreach (var email in emails)
                {
                    var emailTrimmed = email.Trim();
                    if (!IsValidAddress(emailTrimmed))
                    {
                        continue;
                    }

                    var emailId = emailTrimmed.ToLowerInvariant();

                    if (uniqueRecipients.ContainsKey(emailId))
                    {
                        continue;
                    }

                    recipients.Add(emailTrimmed);
                    uniqueRecipients.Add(emailId, true);
                }
            }

            // Check for mail-from.
            //
            if (null == mailFrom)
            {
                // The From address is not passed through IsValidAddress, whether it comes from the
                // headers or from this default.
                mailFrom = DefaultMailFrom;
            }

            // Without a valid recipient neither property is set, so a From header on its own never
            // fills MailFrom.
            if (recipients == null || recipients.Count == 0)
            {
                return;
            }

            MailFrom = NormalizeEmail(mailFrom);
            MailRecipients = recipients.Select(emailId => emailId = NormalizeEmail(emailId)).ToList();
        }

        private string ExtractMailHeaders(string messageData)
        {
            // The first CRLF CRLF ends the header block; when there is none, or it sits at
            // position 0, the whole text is treated as headers.
            var pos = messageData.IndexOf("\r\n\r\n");
            if (0 >= pos)
            {
                return messageData;
            }

            return messageData.Substring(0, pos);
        }

        private bool IsValidAddress(string emailAddress)
        {
            try
            {
                return EmailUtility.IsValidAddress(emailAddress, EmailRegexTimeout);
            }
            catch (RegexMatchTimeoutException e)
            {
                // A regex timeout ends the plugin run as a fatal error instead of just rejecting
                // the address; other exceptions pass through unchanged.
                throw new FatalPluginMonitorException(
                    "Mivoria SMTP Monitor",
                    $"Email address ({emailAddress}) validation timed-out.",
                    e);
            }
        }

        private void ParseRequestPostData(string requestPostData)
        {
            // Blank or whitespace-only data leaves MailMessage, MailFrom and MailRecipients null.
            if (string.IsNullOrWhiteSpace(requestPostData))
            {
                return;
            }

            // Format that.
            //
            var messageData = PrepareMessageData(requestPostData);
            MailMessage = messageData;

            // Ok, extract recipiends.
            //
            var mailHeaders = ExtractMailHeaders(messageData);

            // Headers are read from the prepared text, so they are parsed after the trim and
            // termination steps.
            ExtractMailFromAndRecipients(mailHeaders);
        }

        private string PrepareMessageData(string messageData)
        {
            var builder = new StringBuilder();

            // Trimming drops leading blank lines and any trailing CRLF before the terminator check
            // below.
            messageData = messageData.Trim();

            builder.Append(messageData);

            // Content Termination must end with <CRLF>.<CRLF>
            //
            if (messageData.LastIndexOf("\r\n.") != messageData.Length - 3)
            {
                builder.Append("\r\n.\r\n");
            }
            else
            {
                builder.Append("\r\n");
            }

            return builder.ToString();
        }

        private void SetCapabilities(IReadOnlyDictionary<string, object> capabilities)
        {
            // Each key applies only when it is present and holds exactly the expected type;
            // otherwise the property keeps its initializer value and nothing is reported.
            if (capabilities.TryGetValue("common.test.test-id", out var capValue) && capValue is TestId testId)
            {
                TestId = testId;
            }

            if (capabilities.TryGetValue("common.test.auth-certificates", out capValue) && capValue is X509Certificate2Collection clientCertificates)
            {
                ClientCertificates = clientCertificates;
            }

            if (capabilities.TryGetValue("common.test.dns-addr-select-strategy", out capValue) && capValue is DnsAddressSelectionStrategy dnsAddressSelectionStrategy)
            {
                DnsAddressSelectionStrategy = dnsAddressSelectionStrategy;
            }

            if (capabilities.TryGetValue("common.test.network-check-cert-revocation", out capValue) && capValue is bool secureCheckCertificateRevocation)
            {
                DefaultSecureCheckCertificateRevocation = secureCheckCertificateRevocation;
            }

            if (capabilities.TryGetValue("common.test.network-encryption-policy", out capValue) && capValue is EncryptionPolicy encryptionPolicy)
            {
                DefaultEncryptionPolicy = encryptionPolicy;
            }

            if (capabilities.TryGetValue("common.test.network-secure-protocols", out capValue) && capValue is SslProtocols secureProtocols)
            {
                DefaultSecureProtocols = secureProtocols;
            }

            if (capabilities.TryGetValue("common.test.auth-username", out capValue) && capValue is TestUserName testUserName)
            {
                UserName = testUserName;
            }

            if (capabilities.TryGetValue("common.test.auth-password", out capValue) && capValue is TestPassword password)
            {
                Password = password;
            }

            if (capabilities.TryGetValue("common.test.flag.ignore-ssl-errors", out capValue) && capValue is bool ignoreSslErrors)
            {
                IgnoreSslErrors = ignoreSslErrors;
            }

            if (capabilities.TryGetValue("test.common.authentication-method", out capValue) && capValue is System.Net.AuthenticationSchemes scheme)
            {
                // The integer value of the scheme is the lookup key; a value with no entry in the
                // table makes the indexer throw KeyNotFoundException.
                AuthenticationType = AuthSchemesMappingTable[(int)scheme];
            }

            if (capabilities.TryGetValue("cp-smtp.overall-timeout", out capValue) && capValue is int timeoutTimeMSecOverride)
            {
                TimeoutTimeMSecOverride = timeoutTimeMSecOverride;
            }

            if (capabilities.TryGetValue("cp-smtp.receive-buffer-size", out capValue) && capValue is int receiveBufferSize)
            {
                ReceiveBufferSize = receiveBufferSize;
            }

            if (capabilities.TryGetValue("cp-smtp.receive-timeout", out capValue) && capValue is int receiveTimeout)
            {
                ReceiveTimeout = receiveTimeout;
            }

            if (capabilities.TryGetValue("cp-smtp.send-timeout", out capValue) && capValue is int sendTimeout)
            {
                SendTimeout = sendTimeout;
            }

            if (capabilities.TryGetValue("cp-smtp.block-size", out capValue) && capValue is int blockSize)
            {
                BlockSize = blockSize;
            }

            // Parse test specific capabilities
            //
            if (capabilities.TryGetValue("common.test.send-data-bytes", out capValue)
                && capValue is byte[] msgBytesValue)
            {
                var requestPostDataBytes = msgBytesValue;
                // The message bytes are decoded as UTF-8 and parsed after every other key, using
                // the EmailRegexTimeout already set by its initializer.
                ParseRequestPostData(Encoding.UTF8.GetString(requestPostDataBytes));
            }

        }

        private const int DefaultBlockSize = 64;
        private const string DefaultMailFrom = "noreply@mailer.example";
        private const int DefaultReceiveBufferSize = 4096;
        private const int DefaultReceiveTimeout = 30000;
        private const int DefaultSendTimeout = 5000;
        private const AuthenticationMethodType DefaultAuthenticationType = AuthenticationMethodType.NoAuthentication;
        private const bool DefaultIgnoreSslErrorsSetting = false;

        private const EncryptionPolicy DefaultEncryptionPolicySetting = EncryptionPolicy.RequireEncryption;
        private const int DefaultTimeoutTimeMSecOverride = 0;
        private const string OpeningAngularBracket = "<";
        private const string ClosingAngularBracket = ">";
        private const bool DefaultSecureCheckCertificateRevocationSetting = true;
        private const SslProtocols DefaultSecureProtocolsSetting = SslProtocols.None;
        private const DnsAddressSelectionStrategy DefaultDnsAddressSelectionStrategy = DnsAddressSelectionStrategy.SelectFirst;

        /// <summary>
        /// Initial value of EmailRegexTimeout, in milliseconds.
        /// </summary>
        private static readonly Milliseconds DefaultRegexTimeout = new Milliseconds(3000);
        /// <summary>
        /// Both patterns need a non-space character after the colon, so an empty 'From:' or 'To:'
        /// header does not match; group 2 holds the header value.
        /// </summary>
        private static readonly Regex RegexMailFrom = new Regex("^(from):\\s*(\\S.*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex RegexRecipient = new Regex("^(to|cc|bcc):\\s*(\\S.*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Keys are the integer values of System.Net.AuthenticationSchemes, obtained by the cast in
        /// SetCapabilities.
        /// </summary>
        private static readonly IReadOnlyDictionary<int, AuthenticationMethodType> AuthSchemesMappingTable = new Dictionary<int, AuthenticationMethodType>()
        {
            {   0, AuthenticationMethodType.NoAuthentication },
            {   8, AuthenticationMethodType.Basic            },
            {   1, AuthenticationMethodType.Digest           },
            {   4, AuthenticationMethodType.Ntlm             },
            {   2, AuthenticationMethodType.Negotiate        },
            { 104, AuthenticationMethodType.Kerberos         },
            { 106, AuthenticationMethodType.IWA              },
            { 108, AuthenticationMethodType.WindowsAnonymous },
            { 110, AuthenticationMethodType.TmgForms         }
        };
    }
}
