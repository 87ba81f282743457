/*
 * Builds a flat, thread-safe table of string policy settings at construction, then serves reads
 * and change-notifying writes from it. The constructor asks the source factory for its sources in
 * order, reads each one's configuration, and keeps only entries for the active configuration
 * environment. It merges them so that, by default, a later source overwrites an earlier one for
 * the same key. A source that throws InvalidDataException is passed to a virtual hook and skipped,
 * and the other sources still load. The mutable indexer adds, replaces or removes entries and
 * raises PropertyChanged only when a value really changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Collections.Concurrent;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using MivoRia.Agent.Foundation.Platform;

namespace MivoRia.Agent.Foundation.Policy.Internal
{
    internal class PolicyDictionary : IPolicyDictionary2, IPolicyDictionaryMutable, INotifyPropertyChanged
    {
        /// <summary>
        /// Filled once by CreatePolicySources during construction, and later changed only through
        /// the mutable indexer; ConcurrentDictionary lets reads and writes from several threads
        /// overlap.
        /// </summary>
        private ConcurrentDictionary<string, string> _ActivePolicyTable { get; }
        public IPolicyConverterFactory PolicyConverterFactory { get; }


        public event PropertyChangedEventHandler PropertyChanged;
        public string this[string key]
        {
            get
            {
                // ConcurrentDictionary rejects null keys, so a null key is looked up as the empty
                // string; an absent key yields null instead of throwing.
                if (_ActivePolicyTable.TryGetValue(key ?? string.Empty, out var value))
                    return value;
                else
                    return null;
            }
        }
        public IEnumerable<KeyValuePair<string, string>> GetEnumerable()
        {
            // Enumerates the live concurrent table, which does not throw if entries change during
            // the enumeration.
            return _ActivePolicyTable.AsEnumerable();
        }


        string IPolicyDictionaryMutable.this[string key]
        {
            get => this[key];

            set
            {
                // Null, empty or whitespace keys are ignored silently and raise no event.
                if (string.IsNullOrWhiteSpace(key))
                    return;

                // The ordinal comparison treats two nulls as equal, so setting null on a missing
                // key, or the same text again, changes nothing and raises no event.
                if (string.Compare(this[key], value, StringComparison.Ordinal) != 0)
                {
                    // A non-null value adds or replaces the entry, and null removes it. For
                    // example, with "Timeout"="5", setting "10" replaces it, while setting null
                    // deletes the key; either way one PropertyChanged is raised for that key.
                    if (value != null)
                        _ActivePolicyTable.AddOrUpdate(key, value, (key_, oldVal_) => value);
                    else
                        _ActivePolicyTable.Remove(key, out _);

                    OnPropertyChanged(key);
                }
            }
        }
        IEnumerable<KeyValuePair<string, string>> IPolicyDictionaryMutable.GetEnumerable() =>
            _ActivePolicyTable.AsEnumerable();


        public PolicyDictionary(ISystemPolicy systemPolicy,
                                 IPolicyConverterFactory policyConverterFactory,
                                 IPolicySourceFactory policySourceFactory
                                )
        {
            // The converter factory is checked first, so when both arguments are null the
            // exception names policyConverterFactory.
            PolicyConverterFactory = policyConverterFactory ?? throw new ArgumentNullException(nameof(policyConverterFactory));
            if (systemPolicy == null) throw new ArgumentNullException(nameof(systemPolicy));
            // The table must exist before CreatePolicySources runs, because that method writes
            // straight into it.
            _ActivePolicyTable = new ConcurrentDictionary<string, string>();
            // The returned source list is discarded, so the filled table is the only lasting
            // result of loading.
            _ = CreatePolicySources(systemPolicy, policySourceFactory);
        }


        protected virtual IReadOnlyList<IPolicySource> CreatePolicySources(ISystemPolicy systemPolicy, IPolicySourceFactory policySourceFactory)
        {
            var policySources = policySourceFactory.CreatePolicySources();

            foreach (var policySource in policySources)
            {
                try
                {
                    // Environment-prefixed keys are resolved here, before merging. Merging
                    // therefore sees plain keys, with any active-environment override already
                    // applied within this source.
                    var policyConfigurationInput = FilterConfigurationInputToActiveEnvironment(systemPolicy,
                                                                                                policySource.GetPolicyConfiguration());
                    // The source's type name is passed only to the overwrite hook to identify the
                    // source.
                    var nameOfPolicySource = policySource.GetType().Name;

                    foreach (var policyEntry in policyConfigurationInput)
                    {
                        var key = policyEntry.Key;
                        var newValue = policyEntry.Value;
                        // For a key that an earlier source already set, the overwrite hook picks
                        // the stored value. For example, source A gives "Timeout"="5" and source B
                        // gives "Timeout"="10"; with the default hook, the table ends with "10".
                        _ = _ActivePolicyTable.AddOrUpdate(key,
                                                            newValue,
                                                            (key_, oldVal_) => OverwritingPolicyConfigValue(nameOfPolicySource,
                                                                                                             key_,
                                                                                                             oldVal_,
                                                                                                             newValue));
                    }
                }
                catch (InvalidDataException invalidDataEx)
                {
                    // The message text has the form "InvalidDataException: <message>,". Because
                    // GetPolicyConfiguration throws before any entry is added, a failing source
                    // contributes nothing.
                    HandleInvalidDataExceptionFromPolicySource(policySource.GetType().Name,
                                                                invalidDataEx.GetType().Name + ": " + invalidDataEx.Message + ",",
                                                                invalidDataEx.InnerException);
                }
            }

            return policySources;
        }



        /// <summary>
        /// Given the setup of valid source values, filter out values that
        /// are not for the active environment.
        /// </summary>
        protected virtual IDictionary<string, string> FilterConfigurationInputToActiveEnvironment(
            ISystemPolicy systemPolicy,
            IReadOnlyDictionary<string, string> configurationSettings)
        {
            // A null configuration from a source yields an empty dictionary, not null, so the
            // caller's loop can run safely.
            IDictionary<string, string> filteredConfigInput = null;

            if (configurationSettings != null)
            {
                var envDelimiter = systemPolicy.ConfigurationEnvironmentDelimiter;
                // With the delimiter "|" and the active environment "PROD", the prefix being
                // matched is "PROD|". The match is ordinal and case-sensitive.
                var activeEnvKey = systemPolicy.ActiveConfigurationEnvironment + envDelimiter;

                // Keeps keys that have no delimiter, and keys that start with the active prefix
                // (with the prefix stripped); any other delimited key is dropped. The stable sort
                // puts prefixed entries last, and Last() then lets them win. For example,
                // {"Timeout":"5", "PROD|Timeout":"10", "DEV|Timeout":"20"} becomes
                // {"Timeout":"10"}. Result keys are trimmed.
                filteredConfigInput = configurationSettings.Cast<KeyValuePair<string, string>>()
                                                .Select(entry => new { entry, key = entry.Key.Trim()})
                                                .Select(e => new {e,  hasNoPrefix = !e.entry.Key.Contains(envDelimiter)})
                                                .Select(e => new {e, hasActivePrefix = e.e.entry.Key.StartsWith(activeEnvKey, StringComparison.Ordinal)})
                                                .Where(e => e.e.hasNoPrefix || e.hasActivePrefix)
                                                .OrderBy(e => e.hasActivePrefix)
                                                .Select(e => new KeyValuePair<string, string>(e.hasActivePrefix ? e.e.e.entry.Key.Substring(activeEnvKey.Length) : e.e.e.entry.Key,
                                                                                                e.e.e.entry.Value))
                                                .GroupBy(entry_ => entry_.Key.Trim())
                                                .ToDictionary(group_ => group_.Key,
                                                                group_ => group_.Last().Value);
            }
            else
                filteredConfigInput = new Dictionary<string, string>();

            return filteredConfigInput;
        }
        protected virtual void OnPropertyChanged(string key)
        {
            // The event's property name is the policy key that was set or removed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(key));
        }
        protected virtual string OverwritingPolicyConfigValue(string policySourceName,
                                                               string key,
                                                               string prevValue,
                                                               string newValue)
        {
            // By default the incoming value wins, so the last source in factory order decides each
            // key. An override can keep prevValue or log the conflict instead.
            return newValue;
        }
        /// <summary>
        /// The default does nothing, so a failing source is skipped without any trace.
        /// </summary>
        protected virtual void HandleInvalidDataExceptionFromPolicySource(string policySourceName,
                                                                           string msg,
                                                                           Exception innerEx)
        { }
    }
}
