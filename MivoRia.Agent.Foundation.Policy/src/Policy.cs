/*
 * Base class that fills a subclass's public properties from string settings in a policy dictionary
 * and keeps them in step with later changes. A key is matched when it starts with the section name
 * plus a delimiter. The rest of the key is the property name, the string is converted by the
 * injected converters, and the result is set through reflection. When the dictionary raises change
 * notifications, a non-null value overrides the property and a null value restores the value saved
 * before the first override. Each successful change raises PropertyChanged. Failures go to
 * overridable hooks that do nothing by default.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace MivoRia.Agent.Foundation.Policy {
  public abstract class Policy : Interfaces.IPolicyInternals, INotifyPropertyChanged {
    protected const string PolicyClassName = nameof(Policy);

    protected IPolicyDictionary PolicyDictionary { get; }
    protected ISystemPolicy SystemPolicy { get; }
    /// <summary>
    /// Null when the injected object does not implement the second interface, so callers use
    /// null-conditional or pattern access.
    /// </summary>
    protected Interfaces.ISystemPolicy2 SystemPolicy2 => this.SystemPolicy as Interfaces.ISystemPolicy2;
    protected Interfaces.IPolicyDictionary2 PolicyDictionary2 => this.PolicyDictionary as Interfaces.IPolicyDictionary2;
    protected Interfaces.IPolicyConverterFactory PolicyConverterFactory { get; }

    protected string SectionName { get; }
    protected string SectionPrefix { get; }

    string Interfaces.IPolicyInternals.PolicySectionPrefix => this.SectionPrefix;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Holds the value each property had before its first dynamic override, keyed by property name.
    /// An entry exists only while that override is in force.
    /// </summary>
    protected ConcurrentDictionary<string, object> PreviousPolicyValues { get; } = new ConcurrentDictionary<string, object>();

    protected Policy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary, string sectionNameOverride = null) {
      if (sectionNameOverride != null) {
        // A supplied override is trimmed before validation, so " Network " is checked and used as
        // "Network".
        sectionNameOverride = sectionNameOverride.Trim();
        this.SectionNameParameterValidationChecks(sectionNameOverride);
      }
      this.SystemPolicy = systemPolicy ?? throw new ArgumentNullException(nameof(systemPolicy));
      this.PolicyDictionary = policyDictionary ?? throw new ArgumentNullException(nameof(policyDictionary));
      // Null when the dictionary lacks the second interface; every conversion then fails with the
      // integrity message in TryConvertConfigSettingToPolicyPropertyType.
      this.PolicyConverterFactory = this.PolicyDictionary2?.PolicyConverterFactory;
      // Order matters: the prefix is built from the section name, and population needs the prefix.
      // These virtual calls run before any derived constructor body, so overrides must not rely on
      // fields a subclass sets there.
      this.SectionName = this.MakeSectionName(sectionNameOverride);
      this.SectionPrefix = this.MakeSectionPrefix();
      this.PopulateProperties();
      this.TrySubscribeToPolicyDictionaryChanges();
    }
    protected virtual void PolicyDictionary_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      var policyDictKey = e.PropertyName;
      if (this.DoesPolicyDictionaryKeyMatchThisPolicy(policyDictKey)) {
        var propName = this.ExtractPropertyNameFromPolicyDictionaryKey(policyDictKey);
        if (this.GetPropertyInfo(propName) is { } propInfo) {
          var dynamicOverridePolicyValue = this.PolicyDictionary[policyDictKey];
          var success = false;
          if (dynamicOverridePolicyValue != null) {
            // The original is saved only on the first override, so a second override cannot
            // replace the saved original with the first override's value.
            if (!this.PreviousPolicyValues.ContainsKey(propName)) {
              var (success_, propValueObj) = this.TryGetPropertyValue(propName, propInfo);
              if (success_) PreviousPolicyValues.AddOrUpdate(propName, propValueObj, (key_, oldVal_) => propValueObj);
            }
            success = this.TrySetPolicyOverrideValue(propName, () => dynamicOverridePolicyValue, propInfo);
          } else if (PreviousPolicyValues.TryGetValue(propName, out var previousOverrideValue)) {
            success = this.TrySetPropertyValue(previousOverrideValue, propInfo);
            // The saved original is kept when restoring fails, so a later null can retry the
            // restore.
            if (success) PreviousPolicyValues.TryRemove(propName, out _);
          }
          if (success) this.OnPropertyChanged(propName);
        } else this.HandleUnknownPolicySettingOverride(propName);
      }
    }
    /// <summary>
    /// The results of the individual sets are discarded; failures surface only through the Handle
    /// hooks.
    /// </summary>
    protected virtual void ConvertAndSetPolicyValues(IEnumerable<KeyValuePair<string, string>> policies) {
      foreach (var (policyPropertyName, policyOverrideValue) in policies)
        this.TrySetPolicyOverrideValue(policyPropertyName, () => policyOverrideValue);
    }
    /// <summary>
    /// The match is ordinal, so it is case-sensitive. A key starting with the section name in
    /// different letter case is ignored.
    /// </summary>
    protected virtual bool DoesPolicyDictionaryKeyMatchThisPolicy(string policyDictionaryKey) => policyDictionaryKey.StartsWith(this.SectionPrefix, StringComparison.Ordinal);
    protected virtual string ExtractPropertyNameFromPolicyDictionaryKey(string policyDictionaryKey) => policyDictionaryKey.Substring(this.SectionPrefix.Length);
    /// <summary>
    /// The query is lazy, so the dictionary is read only when ConvertAndSetPolicyValues enumerates
    /// it.
    /// </summary>
    protected virtual IEnumerable<KeyValuePair<string, string>> GetMatchingPolicySettingFromConfig() {
      var configurationPolicies = PolicyDictionary.GetEnumerable();
      var matchingPolicyConfigurations =
        configurationPolicies
          .Select(kvp => new { kvp, key = kvp.Key })
          .Where(e => this.DoesPolicyDictionaryKeyMatchThisPolicy(e.key))
          .Select(e => new KeyValuePair<string, string>(this.ExtractPropertyNameFromPolicyDictionaryKey(e.key), e.kvp.Value));

      return matchingPolicyConfigurations;
    }
    protected virtual PropertyInfo GetPropertyInfo(string propName) {
      var propInfo = this.GetType().GetProperty(propName);
      // Fallback: when no property has the exact name and the name ends with the platform suffix,
      // the suffix is removed and the lookup is retried. A key for "Timeout" plus the suffix
      // therefore sets Timeout.
      if (propInfo == null && this.SystemPolicy2 is { } systemPolicyWithPlatformPolicySuffix && propName.EndsWith(systemPolicyWithPlatformPolicySuffix.PlatformPolicySuffix, StringComparison.Ordinal)) {
        propInfo = this.GetType().GetProperty(propName.Substring(0, propName.Length - systemPolicyWithPlatformPolicySuffix.PlatformPolicySuffix.Length));
      }
      return propInfo;
    }
    /// <summary>
    /// The default hooks swallow failures; subclasses override them to log or throw.
    /// </summary>
    protected virtual void HandlePolicyPropertyGetValueFailure(string propertyName, Exception exception) { }
    protected virtual void HandlePolicyPropertySetValueFailure(string propertyName, Exception exception) { }
    protected virtual void HandlePolicySettingOverrideConversionFailure(string propertyName, string details) { }
    protected virtual void HandleUnknownPolicySettingOverride(string propertyName) { }
    protected virtual string MakeSectionName(string sectionNameOverride) {
      var sectionName = sectionNameOverride ?? this.GetType().Name;
      // The trailing word is removed without regard to case, so "NetworkPolicy" and
      // "Networkpolicy" both give "Network", while "Network" stays as it is.
      return sectionName.EndsWith(PolicyClassName, StringComparison.OrdinalIgnoreCase)
        ? sectionName.Substring(0, sectionName.Length - PolicyClassName.Length)
        : sectionName;
    }
    protected virtual string MakeSectionPrefix() => this.SectionName + SystemPolicy.ConfigurationEntryPolicyValueDelimiter;
    protected virtual void OnPropertyChanged(string propertyName) {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    protected virtual void PopulateProperties() {
      var matchingPolicySettings = this.GetMatchingPolicySettingFromConfig();
      this.ConvertAndSetPolicyValues(matchingPolicySettings);
    }
    protected virtual void SectionNameParameterValidationChecks(string sectionNameOverride) {
      if (string.IsNullOrWhiteSpace(sectionNameOverride))
        throw new ArgumentException("cannot be empty or all-whitespace string", nameof(sectionNameOverride));
      if (char.IsDigit(sectionNameOverride[0]))
        throw new ArgumentException("cannot begin with a numeric digit", nameof(sectionNameOverride));
      // Rejects a name such as "PolicyNet". A trailing "Policy" passes here and is removed later
      // by MakeSectionName.
      if (sectionNameOverride.StartsWith(PolicyClassName, StringComparison.OrdinalIgnoreCase))
        throw new ArgumentException($"cannot be equal to or start with the word '{PolicyClassName}'", nameof(sectionNameOverride));
      var policyWordIndex = sectionNameOverride.IndexOf(PolicyClassName, StringComparison.OrdinalIgnoreCase);
      // The word is rejected only in the middle of the name. For "NetPolicyX" the index is 3 and
      // 3+6=9 is less than 10, so it throws. For "NetPolicy" 3+6=9 equals the length, so it is
      // allowed.
      if (policyWordIndex > 0 && policyWordIndex + PolicyClassName.Length < sectionNameOverride.Length)
        throw new ArgumentException($"cannot contain the word '{PolicyClassName}'", nameof(sectionNameOverride));
      if (!sectionNameOverride.All(ch_ => char.IsLetterOrDigit(ch_)))
        throw new ArgumentException("must be strictly alphanumeric", nameof(sectionNameOverride));
    }
    protected virtual (bool Success, object ConvertedValue, string FailureDetails)
      TryConvertConfigSettingToPolicyPropertyType(string propName, Type propType, string value) {
      var success = true;
      object convertedValue = null;
      string failureDetails = null;

      // Converters are tried in list order, and the first success with a non-null value wins.
      // After a total failure, the details are those from the last converter tried.
      if (PolicyConverterFactory?.CreatePolicyConverters() is {} policyConverters  && policyConverters.Any()) {
        foreach (var converter in policyConverters) {
          try {
            (success, convertedValue, failureDetails) = converter.TryConvert(propName, propType, value);
            // A null result counts as failure, so conversion can never set a property to null.
            if (convertedValue == null)
              success = false;
            if (success) // conversion is a success; stop here
              break;
          }
          catch (Exception ex) {
            failureDetails = $"Policy converter \'{converter.GetType()}\' threw an unexpected exception. " +
                             $"Make sure that the destination property's type is convertible from this {propType} type. " +
                             $"For other custom types, you must implement a corresponding TypeConverter or {nameof(Interfaces.IPolicyConverter)}" +
                             $"Exception details: {propType.Name}{ex.ToString()}";
            success = false;
          }
        }
      } else {
        failureDetails = $"INTERNAL INTEGRITY FAILURE - Policy converters were not supplied. Make sure to add policy converters.";
        success = false;
      }

      return (success, convertedValue, failureDetails);
    }
    /// <summary>
    /// Used only to capture the pre-override value; a getter exception is reported and yields
    /// failure.
    /// </summary>
    protected virtual (bool Success, object PropertyValue) TryGetPropertyValue(string propertyName, PropertyInfo propertyInfo) {
      object propValueObj = null;
      var success = true;
      try {
        propValueObj = propertyInfo.GetValue(this);
      }
      catch (Exception ex) {
        success = false;
        this.HandlePolicyPropertyGetValueFailure(propertyName, ex);
      }
      return (success, propValueObj);
    }
    protected virtual bool TrySetPolicyOverrideValue(string propertyName, Func<string> policyOverrideValueFn, PropertyInfo propInfo = null) {
      // When no PropertyInfo is passed, the property is found by name, including the
      // platform-suffix fallback.
      if (propInfo == null) propInfo = this.GetPropertyInfo(propertyName);
      var success = propInfo != null;
      if (success) {
        var policyConfigPropertyInfo = propInfo;
        // The value function is called only after the property is found.
        var policyOverrideValue = policyOverrideValueFn.Invoke();
        var (Success, ConvertedValue, FailureDetails)
          = this.TryConvertConfigSettingToPolicyPropertyType(propertyName, policyConfigPropertyInfo.PropertyType, policyOverrideValue);
        // Setting is skipped when conversion fails. When setting fails, the set-failure hook and
        // then the conversion-failure hook both run, and FailureDetails may be null.
        success = Success && this.TrySetPropertyValue(ConvertedValue, propInfo);
        if (!success)
          this.HandlePolicySettingOverrideConversionFailure(propertyName, FailureDetails);
      }
      else this.HandleUnknownPolicySettingOverride(propertyName);
      return success;
    }
    protected virtual bool TrySetPropertyValue(object propertyValue, PropertyInfo propertyInfo) {
      var success = true;
      try {
        propertyInfo.SetValue(this, propertyValue);
      }
      catch (Exception ex) {
        success = false;
        this.HandlePolicyPropertySetValueFailure(propertyInfo.Name, ex);
      }
      return success;
    }
    protected virtual void TrySubscribeToPolicyDictionaryChanges() {
      // Live updates happen only when the dictionary implements INotifyPropertyChanged; otherwise
      // values are fixed after construction.
      if (PolicyDictionary is INotifyPropertyChanged polDict)
        polDict.PropertyChanged += this.PolicyDictionary_PropertyChanged;
    }
  }
}
