/*
 * Reads a test session's settings from the desired capabilities dictionary and derives the list of
 * secret strings the session should scrub. Each setting is looked up by its key and taken only
 * when the stored value has the expected type, so a missing key or a value of another type leaves
 * the default in place. Everything is read once in the constructor, and callers can only read the
 * properties afterwards. SecretsList is built last because it depends on the credential and token
 * properties set before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
	internal class MonitorTestSessionPolicy
	{
		private const DnsAddressSelectionStrategy DefaultDnsAddressSelectionStrategy = default;
		/// <summary>
		/// SendAndReceiveTimeout and RegexTimeout keep these values, since the constructor reads no
		/// capability for them. RegexTimeout is the limit handed to the scrubber.
		/// </summary>
		private static readonly Milliseconds DefaultSendAndReceiveTimeout = new Milliseconds(30000);
		private static readonly Seconds DefaultMaxStepTime = new Seconds(30L);
		private static readonly Milliseconds DefaultRegexTimeout = new Milliseconds(2000);
		private const string DefaultSentFolder = "Sent Items";
		
		private List<string> _secretsList;

		public IReadOnlyDictionary<string, (TestUserName, TestPassword)> AuthenticationCredentials { get; private set; }

		public IReadOnlyDictionary<string, TestToken> AuthenticationTokens { get; private set; }

		public DnsAddressSelectionStrategy DnsAddressSelectionStrategy { get; private set; }

		public TestId TestId { get; private set; }

		public TestUserName UserName { get; private set; }

		public TestPassword Password { get; private set; }

		public TestUserName ProxyUserName { get; private set; }

		public TestPassword ProxyPassword { get; private set; }

		public Seconds MaxStepTime { get; private set; } = DefaultMaxStepTime;
		
		public Milliseconds SendAndReceiveTimeout { get; private set; } = DefaultSendAndReceiveTimeout;

		public Milliseconds RegexTimeout { get; private set; } = DefaultRegexTimeout;

		public byte[] RequestPostData { get; private set; }

		public string SentFolder { get; private set; } = DefaultSentFolder;

		public IReadOnlyList<string> SecretsList => _secretsList;

		public MonitorTestSessionPolicy(ITestMonitorCapabilities desiredCapabilities)
		{
			var capabilityProperties = desiredCapabilities.Capabilities;

			// Pattern matching with 'is' both checks the type and unwraps the value, so, for
			// example, a TestId stored under the max-step-time key is ignored and MaxStepTime
			// stays at 30 seconds.
			if (capabilityProperties.TryGetValue("common.test.dns-addr-select-strategy", out var capabilityValue) && capabilityValue is DnsAddressSelectionStrategy dnsAddressSelectionStrategyValue)
			{
				DnsAddressSelectionStrategy = dnsAddressSelectionStrategyValue;
			}

			if (capabilityProperties.TryGetValue("common.test.test-id", out capabilityValue) && capabilityValue is TestId testIdValue)
			{
				TestId = testIdValue;
			}

			if (capabilityProperties.TryGetValue("common.test.max-step-time", out capabilityValue) && capabilityValue is Seconds transactionTimeout)
			{
				MaxStepTime = transactionTimeout;
			}

			if (capabilityProperties.TryGetValue("common.test.auth-username", out capabilityValue) && capabilityValue is TestUserName userNameValue)
			{
				UserName = userNameValue;
			}

			if (capabilityProperties.TryGetValue("common.test.auth-password", out capabilityValue) && capabilityValue is TestPassword passwordValue)
			{
				Password = passwordValue;
			}

			if (capabilityProperties.TryGetValue("common.test.send-data-bytes", out capabilityValue))
			{
				if (capabilityValue is byte[] postDataBytes)
				{
					RequestPostData = postDataBytes;
				}
			}

			if (capabilityProperties.TryGetValue("cp-mqtt.sent-folder", out capabilityValue))
			{
				if (capabilityValue is string sentFolder)
				{
					SentFolder = sentFolder;
				}
			}

			if (capabilityProperties.TryGetValue("test.common.auth-credentials", out capabilityValue))
			{
				if (capabilityValue is IReadOnlyDictionary<string, (TestUserName, TestPassword)> authenticationCredentials)
				{
					AuthenticationCredentials = authenticationCredentials;
				}
			}

			if (capabilityProperties.TryGetValue("test.common.auth-tokens", out capabilityValue))
			{
				if (capabilityValue is IReadOnlyDictionary<string, TestToken> authenticationTokens)
				{
					AuthenticationTokens = authenticationTokens;
				}
			}

			if (capabilityProperties.TryGetValue("test.proxy.username", out capabilityValue) && capabilityValue is TestUserName proxyUserNameValue)
			{
				ProxyUserName = proxyUserNameValue;
			}

			if (capabilityProperties.TryGetValue("test.proxy.password", out capabilityValue) && capabilityValue is TestPassword proxyPasswordValue)
			{
				ProxyPassword = proxyPasswordValue;
			}

			// Must run after every property above is assigned, since the secrets are taken from
			// them.
			SetSecretsList();
		}

		/// <summary>
		/// Collects the user name, password, proxy credentials, every credential pair in
		/// AuthenticationCredentials and every token in AuthenticationTokens, skipping values equal
		/// to their type's Invalid. Duplicates are kept, so a user name that appears in several
		/// places is listed several times. The final list is ordered by descending length, so a
		/// secret that contains another shorter secret always comes before it.
		/// </summary>
		private void SetSecretsList()
		{
			var secretsList = new List<string>();

			if (UserName != TestUserName.Invalid)
			{
				AddUsernameSecrets(UserName, secretsList);
			}

			if (Password != TestPassword.Invalid)
			{
				secretsList.Add($"{Password}");
			}

			if (ProxyUserName != TestUserName.Invalid)
			{
				AddUsernameSecrets(ProxyUserName, secretsList);
			}

			if (ProxyPassword != TestPassword.Invalid)
			{
				secretsList.Add($"{ProxyPassword}");
			}

			if (AuthenticationCredentials != null)
			{
				foreach (var kvp in AuthenticationCredentials)
				{
					var (authUser, authPassword) = kvp.Value;

					if (authUser != TestUserName.Invalid)
					{
						AddUsernameSecrets(authUser, secretsList);
					}

					if (authPassword != TestPassword.Invalid)
					{
						secretsList.Add($"{authPassword}");
					}
				}
			}

			if (AuthenticationTokens != null)
			{
				foreach (var kvp in AuthenticationTokens)
				{
					var authToken = kvp.Value;

					if (authToken != TestToken.Invalid)
					{
						secretsList.Add($"{authToken}");
					}
				}
			}

			// Sort the List by length from longest to shortes
			_secretsList = secretsList.OrderByDescending(item => item.Length).ToList();
		}

		private void AddUsernameSecrets(TestUserName username, List<string> secrets)
		{
			var atSign = @"@";
			var userNameSegments = username.ToString().Split(atSign);

			secrets.Add(userNameSegments[0]);

			if (userNameSegments.Length > 1)
			{
				secrets.Add(atSign + userNameSegments[1]);
			}
		}
	}
}
