/*
 * Gets proxy settings from the legacy agent over the messaging gateway and writes them into the
 * agent's policy dictionary under its own key names. A request goes out through
 * `RequestProxyConfigData`, and the gateway callback passes the reply to
 * `DoProxyConfigContentAvailable`. A reply with a status message counts as a failure and schedules
 * a timed retry, while a good reply is decoded and passed through `ProcessNetworkSettingsJson` to
 * `UpdatePolicies`. `_countRetries` is shared between the reply path and the retry timer, and a
 * success resets it. The static key names are reassigned by every constructor call. The empty
 * `Handle*` methods are virtual hooks that subclasses can override to react to each outcome.
 */
using System;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using System.Collections.Generic;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using Interfaces = MivoRia.Agent.Foundation.Policy.Interfaces;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy.Legacy
{
    internal class LegacyJsonProxyConfigPolicySource : IProxyConfigPolicySource
    {
        /// <summary>
        /// Like the other static key properties below, this stays null until an instance has been
        /// constructed, and a later construction overwrites it for all readers.
        /// </summary>
        internal static string ProxyConfigPropertyPrefix {
            get;
            private set;
        }

        internal static string SettingsUseProxyKey {
            get;
            private set;
        }

        internal static string SettingsUseWpad {
            get;
            private set;
        }

        internal static string SettingsUsePacKey {
            get;
            private set;
        }

        internal static string SettingsUseFixedKey {
            get;
            private set;
        }

        internal static string SettingsPacUrlKey {
            get;
            private set;
        }

        internal static string SettingsFixedProxyTableKey {
            get;
            private set;
        }

        internal static string SettingsBypassLocalKey {
            get;
            private set;
        }

        internal static string SettingsBypassListKey {
            get;
            private set;
        }

        internal static string SettingsUsernameKey {
            get;
            private set;
        }

        internal static string SettingsPasswordKey {
            get;
            private set;
        }

        private const string PasswordConfigFileKey = "password";
        private const string UsernameConfigFileKey = "username";
        private const string PortConfigFileKey = "port";

        /// <summary>
        /// Maps each key from the legacy JSON to the matching policy dictionary key.
        /// </summary>
        private readonly IReadOnlyDictionary<string, string> _proxyConfigMapping;

        protected IDynamicResponseMessagingGateway DynamicResponseMessagingGateway {
            get;
        }

        protected IPolicyDictionary PolicyDictionary {
            get;
        }

        protected ICancellationToken CancellationToken {
            get;
        }

        protected IRequestContentMessageFactory RequestContentMessageFactory {
            get;
        }

        protected IJsonProxyConfigPolicySourcePolicy Policy {
            get;
        }

        /// <summary>
        /// Counts consecutive failed replies; the bad-response path compares it with `MaxRetries`.
        /// </summary>
        private int _countRetries = 0;

        public LegacyJsonProxyConfigPolicySource(
            ISystemPolicy systemPolicy,
            ICancellationToken cancellationToken,
            IDynamicResponseMessagingGateway dynamicResponseMessagingGateway,
            IPolicyDictionary policyDictionary,
            IRequestContentMessageFactory requestContentMessageFactory,
            IJsonProxyConfigPolicySourcePolicy policy
        ) {
            CancellationToken = cancellationToken;
            DynamicResponseMessagingGateway = dynamicResponseMessagingGateway;
            PolicyDictionary = policyDictionary;
            RequestContentMessageFactory = requestContentMessageFactory;
            Policy = policy;

            // `nameof` gives "ProxyConfigPolicy", and removing "Policy" leaves "ProxyConfig". With
            // a delimiter of ":", for example, the prefix would be "ProxyConfig:" and the
            // use-proxy key "ProxyConfig:UseProxy".
            ProxyConfigPropertyPrefix = $"{nameof(ProxyConfigPolicy).Replace("Policy", string.Empty)}{systemPolicy.ConfigurationEntryPolicyValueDelimiter}";

            SettingsUseProxyKey = $"{ProxyConfigPropertyPrefix}UseProxy";
            SettingsUseWpad = $"{ProxyConfigPropertyPrefix}UseWpad";
            SettingsUsePacKey = $"{ProxyConfigPropertyPrefix}UsePac";
            SettingsUseFixedKey = $"{ProxyConfigPropertyPrefix}UseFixed";
            SettingsPacUrlKey = $"{ProxyConfigPropertyPrefix}PacUrl";
            SettingsFixedProxyTableKey = $"{ProxyConfigPropertyPrefix}FixedProxyTable";
            SettingsBypassLocalKey = $"{ProxyConfigPropertyPrefix}BypassLocal";
            SettingsBypassListKey = $"{ProxyConfigPropertyPrefix}BypassList";
            SettingsUsernameKey = $"{ProxyConfigPropertyPrefix}Username";
            SettingsPasswordKey = $"{ProxyConfigPropertyPrefix}Password";

            // "port" has no entry here, so during mapping it reaches the unrecognized-key hook.
            // Its value is then appended to the fixed proxy address in a separate step.
            _proxyConfigMapping = new Dictionary<string, string>
            {
                {"use_proxy", SettingsUseProxyKey},
                {"use_wpad", SettingsUseWpad},
                {"use_pac", SettingsUsePacKey},
                {"use_fixed", SettingsUseFixedKey},
                {"pac_url", SettingsPacUrlKey},
                {"ip_address", SettingsFixedProxyTableKey},
                {"bypass_local", SettingsBypassLocalKey},
                {"bypass_list", SettingsBypassListKey},
                {UsernameConfigFileKey, SettingsUsernameKey},
                {PasswordConfigFileKey, SettingsPasswordKey}
            };
        }

        public virtual void RequestProxyConfigData() {
            // When disabled, no request is sent and no retry is scheduled.
            if (!Policy.IsEnabled)
            {
                HandlePolicySourceDisabled();
                return;
            }

            try {
                // Checks for cancellation before building the request, so a cancelled token ends
                // in the cancellation hook rather than a delivery.
                CancellationToken.Token.ThrowIfCancellationRequested();

                // The request carries only the configured endpoint URL; its other two arguments
                // are null.
                var request = RequestContentMessageFactory.Create(
                                new[] { Policy.LegacyAgentProxyEndpointUrl }, null, null);
                DynamicResponseMessagingGateway.DeliverMessage<IContentAvailableMessage>(request, (contentAvailable) => {
                    DoProxyConfigContentAvailable(contentAvailable.Content, contentAvailable.StatusMessage);
                });
            } catch (IndexOutOfRangeException e) {
                HandleTooManyProxyConfigRetries(e.Message);
                return;
            } catch (OperationCanceledException e) {
                HandleCancellation("Operation cancelled while requesting proxy config data", e);
                return;
            } catch (Exception e) {
                HandleOtherException("Unexpected exception occurred when Requesting proxy config data", e);
                return;
            }
        }

        protected virtual IDictionary<string, string>[] DeserializeNetworkConfigJsonToSettingsCollection(string json) {
            IDictionary<string, string>[] configData = null;
            try
            {
                // The reply must be a JSON array of flat string-to-string objects. Malformed JSON
                // goes to the bad-JSON hook, while other Json.NET exceptions are not caught here
                // and reach the caller.
                configData = JsonConvert.DeserializeObject<Dictionary<string, string>[]>(json);
            }
            catch (JsonReaderException exception) {
                HandleReceivedBadProxyConfigJsonFromLegacyAgent(exception.Message);
            }
            // Returns an empty array after a read error, or when the JSON is the literal `null`.
            // Callers can therefore test `Length` without checking for null.
            return configData ?? (configData = new Dictionary<string, string>[0]);
        }

        protected virtual void DoProxyConfigContentAvailable(byte[] content, string statusMessage){
            // A non-null status means the request failed: the content is ignored and the retry
            // logic decides what happens next.
            if(statusMessage != null) {
                HandleLegacyAgentProxyConfigBadResponse(statusMessage, _countRetries);
                return;
            }
            // Resetting here gives a later failure the full retry budget again.
            _countRetries = 0;

            var json = Encoding.UTF8.GetString(content);
            ProcessNetworkSettingsJson(json);
        }

        protected virtual void HandleCancellation(string msg, Exception e) {
        }

        protected virtual void HandleOtherException(string msg, Exception e) {
        }

        protected virtual void HandlePolicySourceDisabled() {
        }

        protected virtual void HandleTooManyProxyConfigRetries(string msg) {
        }

        protected virtual void HandleLegacyAgentProxyConfigBadResponse(string status, int countRetried){
            // With `MaxRetries` 5, failures 1 to 5 each schedule a retry as the counter goes from
            // 0 to 5. The sixth consecutive failure reaches the else branch.
            if(_countRetries < Policy.MaxRetries) {
                _countRetries++;
                // The source cancels itself once `RetryDelay` has passed. The callback registered
                // below fires at that moment and acts as the retry timer.
                var cts = new CancellationTokenSource((int)Policy.RetryDelay);
                cts.Token.Register(() => {
                    // The retry is skipped if the service-wide token was cancelled while the timer
                    // was running.
                    if (CancellationToken.Token.IsCancellationRequested)
                        return;
                    RequestProxyConfigData();
                });
            }
            else {
                // This message goes directly to HandleTooManyProxyConfigRetries.
                HandleTooManyProxyConfigRetries($"number of proxy config retries exceeded {Policy.MaxRetries} tries!");
            }
        }

        protected virtual void HandleReceivedBadProxyConfigJsonFromLegacyAgent(string exceptionMsg) {
        }

        protected virtual void HandleEncounteredUnrecognizedNetworkSettingsKey(string key) {
        }

        protected virtual void HandleEncounteredNullPolicyDictionaryKey(string key){
        }

        protected virtual void HandleBase64UnencodeDecoderFallbackException(string message, string key, string input)
        {
        }

        protected virtual void HandleBase64UnencodeFormatException(string message, string key, string input)
        {
        }

        /// <summary>
        /// Only the first object in the array is used, and any further objects are ignored.
        /// </summary>
        protected virtual void ProcessNetworkSettingsJson(String json){
            var settingsCollection = DeserializeNetworkConfigJsonToSettingsCollection(json);

            if(settingsCollection.Length == 0)
                return;

            var settingsDict = settingsCollection[0];

            // Credentials are decoded from Base64 in place before mapping, so the policy
            // dictionary gets the decoded text. A value that fails to decode keeps its original
            // form.
            TryUnencodeBase64ValueInPolicySettingsDictionary(settingsDict, UsernameConfigFileKey);
            TryUnencodeBase64ValueInPolicySettingsDictionary(settingsDict, PasswordConfigFileKey);

            var mappedPolicySettings = new Dictionary<string, string>();
            string legacyKey, currentKey;
            foreach(var keyValuePair in settingsDict){
                // A known key whose target is null goes to the null-key hook, which is passed that
                // null; keys not in the mapping go to the unrecognized-key hook.
                if(_proxyConfigMapping.TryGetValue(keyValuePair.Key, out legacyKey)){
                    if(legacyKey != null){
                        mappedPolicySettings[legacyKey] = keyValuePair.Value;
                        continue;
                    }
                    HandleEncounteredNullPolicyDictionaryKey(legacyKey);
                    continue;
                }
                HandleEncounteredUnrecognizedNetworkSettingsKey(keyValuePair.Key);
            }

            if(mappedPolicySettings.TryGetValue(SettingsFixedProxyTableKey, out currentKey) &&
                !string.IsNullOrWhiteSpace(currentKey) &&

                settingsDict.TryGetValue(PortConfigFileKey, out legacyKey) &&
                !string.IsNullOrWhiteSpace(legacyKey)
            ) {
                mappedPolicySettings[SettingsFixedProxyTableKey] = currentKey + ":" + legacyKey;
            }

            UpdatePolicies(mappedPolicySettings);
        }

        protected virtual void UpdatePolicies(IReadOnlyDictionary<string, string> mappedPolicySettings) {
            // The injected dictionary must also implement the mutable interface; otherwise this
            // cast throws InvalidCastException.
            var settings = (MivoRia.Agent.Foundation.Policy.Interfaces.IPolicyDictionaryMutable)PolicyDictionary;
            foreach(var keyValuePair in mappedPolicySettings) {
                // Cancellation is checked before each write. Once the token is cancelled, no
                // further entries are written and the hook is called once for each remaining
                // entry.
                try {
                    CancellationToken.Token.ThrowIfCancellationRequested();
                    settings[keyValuePair.Key] = keyValuePair.Value;
                } catch (OperationCanceledException e) {
                    HandleCancellation("dynamic config processing aborted during policy dictionary update", e);
                }
            }
        }

        /// <summary>
        /// Missing keys and null values are left untouched. After either exception the entry still
        /// holds its encoded value.
        /// </summary>
        private void TryUnencodeBase64ValueInPolicySettingsDictionary(IDictionary<string, string> settingsDict, string key)
        {
            // Declared outside the try block so the catch blocks can pass the raw input to their
            // hooks.
            var value = (string)null;
            try
            {
                if (settingsDict.TryGetValue(key, out value) && value != null)
                {
                    settingsDict[key] = Encoding.UTF8.GetString(Convert.FromBase64String(value));
                }
            }
            catch (FormatException exception)
            {
                HandleBase64UnencodeFormatException(exception.Message, key, value);
            }
            catch (DecoderFallbackException exception)
            {
                HandleBase64UnencodeDecoderFallbackException(exception.Message, key, value);
            }
        }
    }
}
