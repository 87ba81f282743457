/*
 * Copies a proxy username and password from a key store into a shared policy dictionary. The
 * constructor builds both lookup keys from a fixed prefix and the system policy's delimiter.
 * RequestProxyConfigData opens a store, looks up each key, and writes any found, non-blank value
 * into the dictionary. Cancellation and key store errors go to overridable hooks that do nothing
 * by default.
 */
using System;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Services.Library.KeyStore.Exceptions;
using MivoRia.Agent.Services.Library.KeyStore.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy
{
    internal class KeyStoreConfigPolicySource : IProxyConfigPolicySource
    {
        /// <summary>
        /// These are static, so each construction overwrites them for every instance with keys
        /// built from the latest delimiter.
        /// </summary>
        internal static string ProxyConfigPropertyPrefix { get; private set; }
        internal static string ProxyUsernameKey { get; private set; }
        internal static string ProxyPasswordKey { get; private set; }
        protected ICancellationToken CancellationToken { get; }
        protected IKeyStoreFactory KeyStoreFactory { get; }
        protected IPolicyDictionary PolicyDictionary { get; }

        public KeyStoreConfigPolicySource(IKeyStoreFactory keyStoreFactory, IPolicyDictionary policyDictionary, ISystemPolicy systemPolicy, ICancellationToken cancellationToken)
        {
            if (systemPolicy == null)
                throw new ArgumentNullException(nameof(systemPolicy));

            KeyStoreFactory = keyStoreFactory ?? throw new ArgumentNullException(nameof(keyStoreFactory));
            PolicyDictionary = policyDictionary ?? throw new ArgumentNullException(nameof(policyDictionary));
            CancellationToken = cancellationToken ?? throw new ArgumentNullException(nameof(cancellationToken));

            // Replace strips "Policy" and leaves "ProxyConfig"; with a delimiter of ":" the keys
            // become "ProxyConfig:Username" and "ProxyConfig:Password".
            ProxyConfigPropertyPrefix = "ProxyConfigPolicy".Replace("Policy", string.Empty) + systemPolicy.ConfigurationEntryPolicyValueDelimiter;
            ProxyUsernameKey = ProxyConfigPropertyPrefix + "Username";
            ProxyPasswordKey = ProxyConfigPropertyPrefix + "Password";
        }

        public void RequestProxyConfigData()
        {
            try
            {
                // The token is checked only here, before the store is opened.
                CancellationToken.Token.ThrowIfCancellationRequested();

                using (var keyStore = KeyStoreFactory.Create())
                {
                    // This ArgumentNullException is not caught below, so it reaches the caller.
                    if (keyStore == null)
                        throw new ArgumentNullException(nameof(keyStore));

                    string value;
                    // A missing key leaves its dictionary entry as it was; the username is written
                    // before the password is looked up.
                    if (keyStore.TryGetValue(ProxyUsernameKey, out value))
                        UpdatePolicyDictionary(ProxyUsernameKey, value);
                    if (keyStore.TryGetValue(ProxyPasswordKey, out value))
                        UpdatePolicyDictionary(ProxyPasswordKey, value);
                }
            }
            catch (OperationCanceledException exception)
            {
                // Cancellation goes to the hook rather than being rethrown, so by default the
                // request simply ends.
                HandleTaskCanceledException("KeyStoreConfigPolicySource: Cancellation requested", exception);
            }
            catch (KeyStoreException exception)
            {
                HandleKeyStoreException("KeyStoreException: " + exception.Message, exception);
            }
        }

        /// <summary>
        /// The exception for a blank value is not caught by RequestProxyConfigData, so a blank
        /// username also stops the password lookup.
        /// </summary>
        protected void UpdatePolicyDictionary(string key, string value)
        {
            if (value.IsEmptyOrWhiteSpace())
            {
                throw new InvalidOperationException("There must be a value in the policy dictionary.");
            }

            // The cast throws InvalidCastException unless the injected dictionary also implements
            // the mutable interface.
            var policyDictionary = (IPolicyDictionaryMutable)PolicyDictionary;
            policyDictionary[key] = value;
        }

        /// <summary>
        /// These are empty hooks for subclasses, so by default both caught exception types are
        /// swallowed.
        /// </summary>
        protected virtual void HandleTaskCanceledException(string message, OperationCanceledException exception)
        { }

        protected virtual void HandleKeyStoreException(string message, KeyStoreException exception)
        { }
    }
}
