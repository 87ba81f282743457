#region Using Directives

using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

#endregion

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
	/// <summary>
	/// Class that encapsulates the loose captured values.
	/// </summary>
	internal class MonitorTestSessionPolicy
	{
		#region Constants

		/// <summary>
		/// Default enum values are used unless a capability supplies a value of the exact type.
		/// </summary>
		private const DnsAddressSelectionStrategy DefaultDnsAddressSelectionStrategy = default(DnsAddressSelectionStrategy);

		/// <summary>
		/// Encryption is required unless the network-encryption-policy capability says otherwise.
		/// </summary>
		private const EncryptionPolicy DefaultEncryptionPolicySetting = EncryptionPolicy.RequireEncryption;

		private const bool DefaultSecureCheckCertificateRevocationSetting = true;
		/// <summary>
		/// Zero leaves the separate receive and send timeouts in effect.
		/// </summary>
		private const int DefaultTimeoutTimeMSecOverride = 0;
		private const int DefaultReceiveBufferSize = 4096;
		/// <summary>
		/// Timeouts are in milliseconds: 30 seconds to receive, 5 seconds to send.
		/// </summary>
		private const int DefaultReceiveTimeout = 30000;
		private const int DefaultSendTimeout = 5000;

		private const string OpeningAngularBracket = "<";
		private const string ClosingAngularBracket = ">";

		private const bool DefaultIgnoreSslErrorsSetting = false;
		/// <summary>
		/// These protocols are used unless the network-secure-protocols capability holds an
		/// SslProtocols value.
		/// </summary>
		private const SslProtocols DefaultSecureProtocolsSetting = SslProtocols.Tls11 | SslProtocols.Tls12;
		private const AuthenticationMethodType DefaultAuthenticationType = default(AuthenticationMethodType);
		private const int DefaultBlockSize = 64;

		#endregion Constants

		#region Public Properties

		/// <summary>
		/// Gets a collection of client certificates used for authentication.
		/// </summary>
		public X509Certificate2Collection ClientCertificates { get; private set; }

		/// <summary>
		/// Gets the default checking of certificate revocation flag.
		/// </summary>
		public bool DefaultSecureCheckCertificateRevocation { get; private set; } = DefaultSecureCheckCertificateRevocationSetting;

		/// <summary>
		/// Gets the default encryption policy flags.
		/// </summary>
		public EncryptionPolicy DefaultEncryptionPolicy { get; private set; } = DefaultEncryptionPolicySetting;

		/// <summary>
		/// Gets the default secure protocols flags.
		/// </summary>
		public SslProtocols DefaultSecureProtocols { get; private set; } = DefaultSecureProtocolsSetting;

		/// <summary>
		/// Gets the default policy flag that determines whether SSL errors are ignored.
		/// </summary>
		public bool IgnoreSslErrors { get; private set; } = DefaultIgnoreSslErrorsSetting;

		/// <summary>
		/// Gets the DNS address selection strategy policy.
		/// </summary>
		public DnsAddressSelectionStrategy DnsAddressSelectionStrategy { get; private set; } = DefaultDnsAddressSelectionStrategy;

		/// <summary>
		/// Gets the default port used to establish connections if no port if defined.
		/// </summary>
		public InternetPort DefaultPort { get; private set; } = InternetPort.Smtp;

		/// <summary>
		/// Gets the SMTP Mail-From.
		/// </summary>
		public string MailFrom { get; private set; }

		/// <summary>
		/// Gets the SMTP Auth-UserName.
		/// </summary>
		public TestUserName UserName { get; private set; }

		/// <summary>
		/// Gets the SMTP Auth-Password.
		/// </summary>
		public TestPassword Password { get; private set; }

		/// <summary>
		/// Gets the SMTP Mail-RcptTo.
		/// </summary>
		public List<string> MailRecipients { get; private set; }

		/// <summary>
		/// Gets the SMTP Mail message.
		/// </summary>
		public string MailMessage { get; private set; }

		/// <summary>
		/// Gets the SMTP Auth-Type.
		/// </summary>
		public AuthenticationMethodType AuthenticationType { get; private set; }

		/// <summary>
		/// Gets the SMTP Timeout Override in ms.
		/// </summary>
		public int TimeoutTimeMSecOverride { get; private set; }

		/// <summary>
		/// Gets the block size for network IO operations.
		/// </summary>
		public int ReceiveBufferSize { get; private set; } = DefaultReceiveBufferSize;

		/// <summary>
		/// Gets the default receive timeout in ms.
		/// </summary>
		public int ReceiveTimeout { get; private set; } = DefaultReceiveTimeout;

		/// <summary>
		/// Gets the default send timeout in ms.
		/// </summary>
		public int SendTimeout { get; private set; } = DefaultSendTimeout;

		/// <summary>
		/// Gets the block size for network IO operations.
		/// </summary>
		public int BlockSize { get; private set; } = DefaultBlockSize;

		#endregion Public Properties

		#region Constructor

		/// <summary>
		/// Constructs a new instance of class
		///  <see cref="MonitorTestSessionPolicy"/>.
		/// </summary>
		public MonitorTestSessionPolicy(ITestMonitorCapabilities desiredCapabilities)
		{
			// Every capability is optional. A missing key, or a value of another boxed type,
			// leaves the default in place. For example, cp-smtp.auth-type must be a boxed byte,
			// and an int there is ignored.
			IReadOnlyDictionary<string, object> capabilities = desiredCapabilities.Capabilities;

			if(capabilities.TryGetValue("common.test.auth-certificates", out var valueHolder))
			{
				// The `as` cast sets null when the value is not a certificate collection.
				ClientCertificates = (valueHolder as X509Certificate2Collection);
			}

			if(capabilities.TryGetValue("common.test.dns-addr-select-strategy", out valueHolder))
			{
				if(valueHolder is DnsAddressSelectionStrategy dnsProviderParameter)
				{
					DnsAddressSelectionStrategy = dnsProviderParameter;
				}
			}

			if(capabilities.TryGetValue("common.test.network-check-cert-revocation", out valueHolder))
			{
				if(valueHolder is bool parameter)
				{
					DefaultSecureCheckCertificateRevocation = parameter;
				}
			}

			if(capabilities.TryGetValue("common.test.network-encryption-policy", out valueHolder))
			{
				if(valueHolder is EncryptionPolicy parameter)
				{
					DefaultEncryptionPolicy = parameter;
				}
			}

			if(capabilities.TryGetValue("common.test.network-secure-protocols", out valueHolder))
			{
				if(valueHolder is SslProtocols parameter)
				{
					DefaultSecureProtocols = parameter;
				}
			}

			// When absent, user name and password keep their default values, and HasAuthentication
			// compares these against Invalid.
			if(capabilities.TryGetValue("common.test.auth-username", out valueHolder))
			{
				if(valueHolder is TestUserName userName)
				{
					UserName = userName;
				}
			}

			if(capabilities.TryGetValue("common.test.auth-password", out valueHolder))
			{
				if(valueHolder is TestPassword password)
				{
					Password = password;
				}
			}

			if(capabilities.TryGetValue("common.test.flag.ignore-ssl-errors", out valueHolder))
			{
				if(valueHolder is bool parameter)
				{
					IgnoreSslErrors = parameter;
				}
			}

			if(capabilities.TryGetValue("cp-smtp.mail-message", out valueHolder))
			{
				if(valueHolder is string message)
				{
					MailMessage = message;
				}
			}

			if(capabilities.TryGetValue("cp-smtp.mail-from", out valueHolder))
			{
				if(valueHolder is string emailUri)
				{
					// The sender is wrapped in angle brackets, so name@host becomes <name@host>.
					MailFrom = NormalizeEmail(emailUri);
				}
			}

			if(capabilities.TryGetValue("cp-smtp.mail-recipients", out valueHolder))
			{
				if(valueHolder is List<string> recipients)
				{
					// Each recipient is normalized, and order and duplicates are kept. A null
					// entry throws inside NormalizeEmail. Without this key the list stays null,
					// and no mail transaction is sent.
					MailRecipients = recipients.Select(emailId => emailId = NormalizeEmail(emailId)).ToList();
				}
			}

			if(capabilities.TryGetValue("cp-smtp.auth-type", out valueHolder))
			{
				if(valueHolder is byte authenticationType)
				{
					// The byte is cast to the enum without a range check, so any byte value is
					// accepted.
					AuthenticationType = (AuthenticationMethodType)authenticationType;
				}
			}

			// A positive value replaces both the receive and send timeouts when connecting.
			if(capabilities.TryGetValue("cp-smtp.overall-timeout", out valueHolder))
			{
				if(valueHolder is int timeout)
				{
					TimeoutTimeMSecOverride = timeout;
				}
			}

			if(capabilities.TryGetValue("cp-smtp.receive-buffer-size", out valueHolder))
			{
				if(valueHolder is int timeout)
				{
					ReceiveBufferSize = timeout;
				}
			}

			if(capabilities.TryGetValue("cp-smtp.receive-timeout", out valueHolder))
			{
				if(valueHolder is int timeout)
				{
					ReceiveTimeout = timeout;
				}
			}

			if(capabilities.TryGetValue("cp-smtp.send-timeout", out valueHolder))
			{
				if(valueHolder is int timeout)
				{
					SendTimeout = timeout;
				}
			}

			if(capabilities.TryGetValue("cp-smtp.block-size", out valueHolder))
			{
				if(valueHolder is int blockSize)
				{
					BlockSize = blockSize;
				}
			}
		}

		#endregion Constructor
		#region Helper Methods

		/// <summary>
		/// This corrects email uri in case that the angular brackets are missing.
		/// </summary>
		/// <param name="emailAddress">emailAddress</param>
		/// <returns>corrected emailAddress</returns>
		private string NormalizeEmail(string emailAddress)
		{
			var sb = new StringBuilder();
			// Brackets are added unless both ends already have them. For example, name@host
			// becomes <name@host>, while <name@host becomes <<name@host>. A null address throws.
			if(!(emailAddress.StartsWith(OpeningAngularBracket, StringComparison.InvariantCultureIgnoreCase)
					 && emailAddress.EndsWith(ClosingAngularBracket, StringComparison.InvariantCultureIgnoreCase)))
			{
				sb.Append(OpeningAngularBracket);
				sb.Append(emailAddress);
				sb.Append(ClosingAngularBracket);

				return sb.ToString();
			}

			return emailAddress;
		}

		#endregion Helper Methods
	}
}
