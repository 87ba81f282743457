/*
 * Holds the capture, data-center capture, log and schedule server hosts, each as a current host
 * and a host list, plus a switch that freezes live changes. Starting values come from the nested
 * Default constants. Configuration strings are converted by property name: the list properties,
 * found once by reflection, are parsed from comma-separated text, and everything else goes to the
 * base conversion. While DisableDynamicUpdates is true, change notifications from the dictionary
 * go to a no-op hook instead of the base handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies;

internal class CoreServersListsPolicy : Policy, ICoreServersListsPolicy3
{
    internal const string DefaultAutoInstallPublisherServerHost = "autopubstage.vendor.example";
    internal const string DefaultCaptureServerHost = "imgstage.vendor.example";
    internal const string DefaultDataCenterCaptureServerHost = "imgstage.vendor.example";
    internal const string DefaultInstantTestResultsServerHost = "inststage.vendor.example";
    internal const string DefaultLogServerHost = "st_log.vendor.example";
    internal const string DefaultScheduleServerHost = "st_sched.vendor.example";

    private static class Default
    {
        public const string CurrentCaptureServer = DefaultCaptureServerHost;
        public const string CurrentDataCenterCaptureServer = DefaultDataCenterCaptureServerHost;
        public const string CurrentLogServer = DefaultLogServerHost;
        public const string CurrentScheduleServer = DefaultScheduleServerHost;
        public const bool DisableDynamicUpdates = false;

        public static readonly string[] CaptureServersList = { DefaultCaptureServerHost };
        public static readonly string[] DataCenterCaptureServersList = { DefaultCaptureServerHost };
        public static readonly string[] LogServersList = { DefaultLogServerHost };
        public static readonly string[] ScheduleServersList = { DefaultScheduleServerHost };
    }

    private static readonly char[] CsvListItemsDelimiter = { ',' };
    /// <summary>
    /// Built once at type initialization. It contains the four public list properties declared on
    /// this class: CaptureServersList, LogServersList, ScheduleServersList and
    /// DataCenterCaptureServersList.
    /// </summary>
    private static readonly ISet<string> ListPropertyNamesSet = GetPolicyListPropertyNamesSet();

    public IReadOnlyList<string> CaptureServersList { get; private set; } = Default.CaptureServersList;
    public string CurrentCaptureServer { get; private set; } = Default.CurrentCaptureServer;
    public string CurrentLogServer { get; private set; } = Default.CurrentLogServer;
    public string CurrentScheduleServer { get; private set; } = Default.CurrentScheduleServer;
    public IReadOnlyList<string> LogServersList { get; private set; } = Default.LogServersList;
    public IReadOnlyList<string> ScheduleServersList { get; private set; } = Default.ScheduleServersList;

    public bool DisableDynamicUpdates { get; private set; } = Default.DisableDynamicUpdates;
    public string CurrentDataCenterCaptureServer { get; private set; } = Default.CurrentDataCenterCaptureServer;
    public IReadOnlyList<string> DataCenterCaptureServersList { get; private set; } = Default.DataCenterCaptureServersList;

    public CoreServersListsPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
        : base(systemPolicy, policyDictionary) { }

    protected static ISet<string> GetPolicyListPropertyNamesSet()
    {
        var definedPropertiesInfo = typeof(CoreServersListsPolicy).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
        // A new property gets comma parsing only if its name ends in "List" (case-sensitive) and
        // its type is exactly IReadOnlyList<string>.
        var listPropertyNames = definedPropertiesInfo
            .Where(propInfo => propInfo.Name.EndsWith("List", StringComparison.Ordinal) && propInfo.PropertyType == typeof(IReadOnlyList<string>)).Select(propInfo => propInfo.Name);
        return new HashSet<string>(listPropertyNames);
    }

    protected override void PolicyDictionary_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The flag is read on every notification, so once it is true, later changes never reach
        // the base handler, including one that would turn the flag off.
        if (!DisableDynamicUpdates)
            base.PolicyDictionary_PropertyChanged(sender, e);
        else
            HandleDynamicPolicyUpdatesDisabled(e.PropertyName);
    }

    protected override (bool Success, object ConvertedValue, string FailureDetails) TryConvertConfigSettingToPolicyPropertyType(string propName, Type propType, string value)
    {
        if (ListPropertyNamesSet.Contains(propName))
            return TryConvertConfigSettingToStringList(propName, propType, value);

        return base.TryConvertConfigSettingToPolicyPropertyType(propName, propType, value);
    }

    protected virtual (bool convertedOk, object result, string conversionInfo) TryConvertConfigSettingToStringList(string propName, Type propType, string value)
    {
        // For example, " a.example , ,b.example" gives ["a.example", "b.example"]. Null, empty or
        // comma-only input gives an empty array, reported as a failed conversion with no details.
        var stringList = (value ?? string.Empty)
            .Split(CsvListItemsDelimiter, StringSplitOptions.RemoveEmptyEntries)
            .Select(entry_ => entry_.Trim())
            .Where(entry_ => !string.IsNullOrEmpty(entry_))
            .ToArray();

        return (stringList.Any(), stringList, null);
    }

    /// <summary>
    /// Does nothing here, so blocked updates are dropped silently unless a derived class overrides
    /// it.
    /// </summary>
    protected virtual void HandleDynamicPolicyUpdatesDisabled(string ignoredPolicyPropertyName) { }
}
