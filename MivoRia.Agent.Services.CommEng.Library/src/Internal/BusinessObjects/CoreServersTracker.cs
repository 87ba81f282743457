/*
 * Tracks request outcomes against configured core server lists and switches each server family
 * between its primary and fallback servers. At construction, reflection over the core servers
 * policy builds a table from scheme, host and path to server families, and one tracker per family
 * is created with failure and success triggers. TrackRequestFailed and TrackRequestSucceeded look
 * a request URL up in that table and feed the matching trackers' triggers. When a trigger fires,
 * the family's index advances or returns to the primary, and the chosen server is written to the
 * policy dictionary, published to the optional status registry and logged. Policy change events
 * keep the table and trackers in step with edited lists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using MivoRia.Agent.Foundation.Logging;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Internal.Policies;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support;
namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects;

/// <summary>
/// Every array here is indexed by the integer value of CoreServerFamily, so their entries must stay
/// in the same order as the enum's numeric values.
/// </summary>
internal class CoreServersTracker : ICoreServersTracker
{
    /// <summary>
    /// Holds one family's rotation state: the index of the selected server in its list, the highest
    /// valid index, and the triggers whose firing drives rollover and return to the primary.
    /// </summary>
    internal class ServerFamilyTracker
    {
        /// <summary>
        /// Starts at 0, the primary server, and changes only through Interlocked calls.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// Equals the list count minus one, so it is -1 for an empty list and 0 for a single
        /// server; in both cases GetNextServerIndex never moves the index.
        /// </summary>
        private int _maxIndex;

        internal int CurrentIndex => _currentIndex;

        /// <summary>
        /// Null for the Missing family; callers use ?. so requests mapped to it change no state.
        /// </summary>
        internal ITriggerAction FailureTrigger { get; }

        internal CoreServerFamily Family { get; }

        internal int MaxIndex
        {
            get => _maxIndex;
            set => Interlocked.Exchange(ref _maxIndex, value);
        }

        /// <summary>
        /// Key under which the currently selected server is written to the policy dictionary.
        /// </summary>
        internal string PolicyKey { get; }

        internal ITriggerAction SuccessTrigger { get; }



        /// <summary>
        /// The trigger factory gets this tracker as its context object; the trigger event handlers
        /// cast it back from the sender to learn which family fired.
        /// </summary>
        internal ServerFamilyTracker(
            ISystemPolicy systemPolicy, ICoreServersTrackerBoPolicy policy,
            ITriggerActionFactory triggerActionFactory,
            CoreServerFamily family, int maxIndex, string targetPropertyName
            )
        {
            if (family != CoreServerFamily.Missing)
            {
                // The time threshold is multiplied by 1000 before it reaches the factory, so a
                // threshold of 30 is passed as 30000.
                FailureTrigger
                    = triggerActionFactory.Create((ulong) policy.FailureCountThreshold,
                                                    new(1000L * (int) (long) policy.FailureTimeThreshold), this
                                                 );
                SuccessTrigger
                    = triggerActionFactory.Create((ulong) policy.SuccessCountThreshold,
                                                    new(1000L * (int) (long) policy.SuccessTimeThreshold), this
                                                 );
            }
            Family = family;
            MaxIndex = maxIndex;
            PolicyKey = MakePolicyKey(systemPolicy, targetPropertyName);
        }



        /// <summary>
        /// Moves round-robin to the next server and wraps to 0 past the end: with three servers
        /// (MaxIndex 2) successive calls return 1, 2, then 0.
        /// </summary>
        internal int
        GetNextServerIndex()
        {
            // With MaxIndex at 0 or -1 the short-circuit skips the increment, so the index stays
            // put and the caller sees no change.
            if (MaxIndex > 0 && Interlocked.Increment(ref _currentIndex) > MaxIndex)
            {
                ResetToPrimaryServerIndex();
            }
            return _currentIndex;
        }

        internal void
        ResetToPrimaryServerIndex()
            => Interlocked.Exchange(ref _currentIndex, 0);

        /// <summary>
        /// Clears both triggers' progress and returns to the primary; used when the family's server
        /// list is replaced.
        /// </summary>
        internal void
        ResetTracker()
        {
            FailureTrigger?.Reset();
            SuccessTrigger?.Reset();
            ResetToPrimaryServerIndex();
        }

        public override string
        ToString()
            => $"[{nameof(Family)}={Family}, {nameof(CurrentIndex)}={CurrentIndex}, {nameof(MaxIndex)}={MaxIndex}, {nameof(PolicyKey)}=\"{PolicyKey}\", {nameof(FailureTrigger)}={FailureTrigger?.ToString() ?? "(null)"}, {nameof(SuccessTrigger)}={SuccessTrigger?.ToString() ?? "(null)"}]";



        /// <summary>
        /// With the class's list policy name this yields e.g. "CoreServersLists" + delimiter +
        /// "CurrentLogServer".
        /// </summary>
        protected static string
        MakePolicyKey(ISystemPolicy systemPolicy, string propertyName)
            => CoreServersListsPolicyName + systemPolicy.ConfigurationEntryPolicyValueDelimiter + propertyName;
    }



    protected ICancellationToken CancellationToken { get; }

    protected ICoreCommunicationLoggerProvider CoreCommunicationLoggerProvider { get; }

    protected ICoreServersListsPolicy CoreServersListsPolicy { get; }
    protected ICoreServersPolicy CoreServersPolicy { get; }
    protected ICoreServersUrlFormatter CoreServersUrlFormatter { get; }
    protected ICoreServersTrackerBoPolicy TrackerPolicy { get; }
    protected IPolicyDictionary PolicyDictionary { get; }
    protected ISystemPolicy SystemPolicy { get; }
    protected ITriggerActionFactory TriggerActionFactory { get; }


    /// <summary>
    /// Optional; when null, selection publishing and initial status are skipped.
    /// </summary>
    protected ICoreServerOperationalStatusRegistry? OperationalStatusRegistry { get; }


    protected ConcurrentDictionary<string, HashSet<CoreServerFamily>> HostAndPathServerFamilyTable { get; }

    protected bool IsCancellationRequested => CancellationToken.Token.IsCancellationRequested;

    /// <summary>
    /// One tracker per enum value, at the position of that value.
    /// </summary>
    protected IReadOnlyList<ServerFamilyTracker> ServerFamilyTrackers { get; }

    protected const string BaseUrlPropertySuffix = "BaseUrl";
    protected const string ServerFamilyPropertySuffix = "ServerFamily";
    protected const string ServersListPropertySuffix = "ServersList";

    /// <summary>
    /// "ICoreServersListsPolicy" loses "Policy" to give "ICoreServersLists", and [1..] drops the
    /// leading "I", leaving "CoreServersLists".
    /// </summary>
    protected static readonly string CoreServersListsPolicyName
        = nameof(ICoreServersListsPolicy).Replace("Policy", string.Empty)[1..];

    protected static readonly IReadOnlyList<string>
        EmptyList = Array.Empty<string>();

    /// <summary>
    /// Names of the list policy properties holding each family's current server, used to build the
    /// tracker's PolicyKey; the slot at index 0 has no name.
    /// </summary>
    protected static readonly string[] ServersListsCurrentServerPropertyNamesTable
        = [null!, nameof(ICoreServersListsPolicy.CurrentCaptureServer),
                  nameof(ICoreServersListsPolicy3.CurrentDataCenterCaptureServer),
                  nameof(ICoreServersListsPolicy.CurrentLogServer),
                  nameof(ICoreServersListsPolicy.CurrentScheduleServer)
             ];

    /// <summary>
    /// Maps a servers-list property name from a change event to its family; any list property
    /// missing here makes ResetTrackerForServersListsUpdates throw.
    /// </summary>
    protected static readonly IReadOnlyDictionary<string, CoreServerFamily>
        ServersListsPropertyNamesFamilyTable
        = new Dictionary<string, CoreServerFamily>
          {
              { nameof(ICoreServersListsPolicy.CaptureServersList), CoreServerFamily.Capture },
              { nameof(ICoreServersListsPolicy3.DataCenterCaptureServersList), CoreServerFamily.DataCenterCapture },
              { nameof(ICoreServersListsPolicy.LogServersList), CoreServerFamily.Log },
              { nameof(ICoreServersListsPolicy.ScheduleServersList), CoreServerFamily.Schedule },
          };

    /// <summary>
    /// Reads a family's server list from the list policy; the slot at index 0 always yields the
    /// empty list. The DataCenterCapture entry casts to ICoreServersListsPolicy3, so the policy
    /// object must implement that interface.
    /// </summary>
    protected static readonly Func<ICoreServersListsPolicy, IReadOnlyList<string>>[]
        ServersListsFunctors
        = [
              (_policy) => EmptyList,
              (_policy) => _policy.CaptureServersList,
              (_policy) => ((ICoreServersListsPolicy3) _policy).DataCenterCaptureServersList,
              (_policy) => _policy.LogServersList,
              (_policy) => _policy.ScheduleServersList
          ];



    /// <summary>
    /// Trackers and the lookup table must exist before events are subscribed, because the handlers
    /// use both; the status registry is seeded last, once every tracker is at index 0.
    /// </summary>
    public CoreServersTracker(
        ICancellationToken cancellationToken,
        ICoreCommunicationLoggerProvider coreCommunicationLoggerProvider,
        ISystemPolicy          systemPolicy,
        IPolicyDictionary      policyDictionary,
        ICoreServersListsPolicy     coreServersListsPolicy,
        ICoreServersPolicy     coreServersPolicy,
        ICoreServersTrackerBoPolicy     policy,
        ITriggerActionFactory  triggerActionFactory,
        ICoreServersUrlFormatter coreServersUrlFormatter,
        ICoreServerOperationalStatusRegistry? operationalStatusRegistry = null
        )
    {
        CancellationToken         = cancellationToken;
        CoreCommunicationLoggerProvider = coreCommunicationLoggerProvider;
        PolicyDictionary          = policyDictionary;
        CoreServersListsPolicy         = coreServersListsPolicy;
        CoreServersPolicy         = coreServersPolicy;
        TrackerPolicy             = policy;
        SystemPolicy              = systemPolicy;
        TriggerActionFactory      = triggerActionFactory;
        CoreServersUrlFormatter   = coreServersUrlFormatter;
        OperationalStatusRegistry = operationalStatusRegistry;
        ServerFamilyTrackers      = CreateTrackers();
        HostAndPathServerFamilyTable
                                  = CreateFamilyTable();
        RegisterForPolicyUpdates();
        InitializeOperationalStatus();
    }



    /// <summary>
    /// Returns whether the URL addressed a family's currently selected server; this result is
    /// returned even when cancellation is requested, though then no trigger is touched.
    /// </summary>
    public virtual bool
    TrackRequestFailed(Uri failedRequestUrl, string failureDetails, Exception exception)
    {
        ValidateUrlParameter(failedRequestUrl, nameof(failedRequestUrl));

        var  isACoreServerRequest
                = IsACoreServerRequest(failedRequestUrl, out var serverFamilyTrackers);
        // When isACoreServerRequest is true the tracker list is non-null and non-empty, which
        // makes the ! safe to rely on.
        if (!IsCancellationRequested && isACoreServerRequest)
        {
            foreach (var serverFamilyTracker in serverFamilyTrackers!)
            {
                serverFamilyTracker.FailureTrigger?.IncrementValue();
            }
        }

        return isACoreServerRequest;
    }

    /// <summary>
    /// A success clears the failure trigger's count, so only failures without an intervening
    /// success can reach the failure threshold; the success trigger counts toward returning to the
    /// primary.
    /// </summary>
    public virtual bool
    TrackRequestSucceeded(Uri succeededRequestUrl, string successContext)
    {
        ValidateUrlParameter(succeededRequestUrl, nameof(succeededRequestUrl));

        var  isACoreServerRequest
                = IsACoreServerRequest(succeededRequestUrl, out var serverFamilyTrackers);
        if (!IsCancellationRequested && isACoreServerRequest)
        {
            foreach (var serverFamilyTracker in serverFamilyTrackers!)
            {
                serverFamilyTracker.FailureTrigger?.Reset();
                serverFamilyTracker.SuccessTrigger?.IncrementValue();
            }
        }

        return isACoreServerRequest;
    }



    /// <summary>
    /// Reacts only to properties named with the ServersList suffix; other list policy changes are
    /// ignored here.
    /// </summary>
    protected virtual void
    CoreServersListsPolicy_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (!e.PropertyName!.EndsWith(ServersListPropertySuffix, StringComparison.Ordinal)) return;

        ResetTrackerForServersListsUpdates(e.PropertyName);
    }

    protected virtual void
    CoreServersPolicy_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (IsCancellationRequested) return;

        // Only base-URL changes affect the lookup table. The new URL's path is keyed with each
        // server of the family named by the matching ServerFamily property.
        if (!e.PropertyName!.EndsWith(BaseUrlPropertySuffix, StringComparison.Ordinal)) return;

        // The property is looked up by the event's name on the runtime type and must exist and
        // hold a non-null Uri, or the ! accesses fail.
        var propInfo = CoreServersPolicy.GetType().GetProperty(e.PropertyName)!;
        var baseUrl  = (Uri) propInfo.GetValue(CoreServersPolicy)!;

        var family   = GetRelatedServerFamilyPropertyValue(e.PropertyName);
        // Existing keys are kept; each new key gains the family in its set, so entries for the old
        // path stay in the table.
        foreach (var server in ServersListsFunctors[(int) family](CoreServersListsPolicy))
        {
            var host = MakeServerDictionaryKey(CoreServersUrlFormatter.MakeEndpointBaseUrl(server, baseUrl.AbsolutePath));
            AddOrUpdateServerFamilyTableEntry(host, family);
        }
    }

    /// <summary>
    /// Fires once the failure trigger reaches its threshold and advances the family to its next
    /// server.
    /// </summary>
    protected virtual void
    ServerFamilyFailureTrigger_Triggered(object? sender, TriggerActionEventArgs e)
    {
        if (IsCancellationRequested) return;

        // The sender is the trigger, whose context object is the tracker handed to the factory in
        // the tracker constructor.
        var serverFamilyTracker = (ServerFamilyTracker) ((ITriggerAction) sender!).ContextObject!;
        var serversLists        = ServersListsFunctors[(int) serverFamilyTracker.Family](CoreServersListsPolicy);

        ProcessServerFamilyFailureRollover(serverFamilyTracker, serversLists);
    }

    /// <summary>
    /// Fires once the success trigger reaches its threshold and returns the family to its primary
    /// server if it is off it.
    /// </summary>
    protected virtual void
    ServerFamilySuccessTrigger_Triggered(object? sender, TriggerActionEventArgs e)
    {
        if (IsCancellationRequested) return;

        var serverFamilyTracker = (ServerFamilyTracker) ((ITriggerAction) sender!).ContextObject!;
        var serversLists        = ServersListsFunctors[(int)serverFamilyTracker.Family](CoreServersListsPolicy);

        ProcessServerFamilySuccessReset(serverFamilyTracker, serversLists);
    }

    protected static void
    ValidateAbsoluteUrlParameter(Uri url, string parameterName)
    {
        if (!url.IsAbsoluteUri) throw new ArgumentException("must be an absolute URL", parameterName);
    }

    /// <summary>
    /// Throws ArgumentNullException when arg is null; used before the absolute-URL check so that
    /// check never sees null.
    /// </summary>
    protected static void
    ValidateNonNullParameter<T>(T arg, string parameterName) where T : class
    {
        if (arg == null) throw new ArgumentNullException(nameof(arg), parameterName);
    }

    protected static void
    ValidateUrlParameter(Uri url, string parameterName)
    {
        ValidateNonNullParameter(url, parameterName);
        ValidateAbsoluteUrlParameter(url, parameterName);
    }



    /// <summary>
    /// Adds the family to the key's set, creating the set on first use; adding a family already
    /// present leaves the set unchanged.
    /// </summary>
    protected virtual void
    AddOrUpdateServerFamilyTableEntry(string key, CoreServerFamily serverFamily)
    {
        HostAndPathServerFamilyTable.AddOrUpdate(
            key,
            (_) =>
            {
                var serverFamilies
                    = new HashSet<CoreServerFamily>
                      {
                          serverFamily
                      };
                return serverFamilies;
            },
            (_, currentValue) =>
            {
                currentValue.Add(serverFamily);
                return currentValue;
            }
            );
    }

    /// <summary>
    /// Builds the lookup table from the current policies by reflection, so it relies on the naming
    /// convention of BaseUrl and ServerFamily property pairs.
    /// </summary>
    protected virtual ConcurrentDictionary<string, HashSet<CoreServerFamily>>
    CreateFamilyTable()
    {
        // Yields one (family, base path) pair per property ending in BaseUrl; the family comes
        // from the matching ServerFamily property.
        var serverFamilyTable
                  = ((ICoreServersPolicy) CoreServersPolicy)
                            .GetType()
                            .GetProperties()
                            .Select(prop => new { propInfo = prop, propName = prop.Name })
                            .Where(a => a.propName.EndsWith(BaseUrlPropertySuffix, StringComparison.Ordinal))
                            .Select(a => new {
                                prop = a.propInfo,
                                endpointUrl = (Uri) a.propInfo.GetValue(CoreServersPolicy)!
                             })
                            .Select(a => new {
                                prop = a,
                                serverFamily = GetRelatedServerFamilyPropertyValue(a.prop.Name)
                             })
                            .Select(a =>
                                        KeyValuePair.Create(a.serverFamily, a.prop.endpointUrl.AbsolutePath)
                                   )
                  ;

        // Throws when no BaseUrl property exists, since the table would then recognize no request
        // at all.
        if (!serverFamilyTable.Any())
            throw new InvalidOperationException(
                $"INTERNAL INTEGRITY FAILURE! Check if any of the {nameof(ICoreServersListsPolicy)} properties were renamed. The {nameof(CoreServersTracker)} class expects certain property names in that policy object to have specific naming conventions.");

        // Crosses each base path with every server of its family, e.g. servers "a" and "b" with
        // path "/api" give two keys with the same family.
        var serverFamilyTableExpanded
                   = from entry         in serverFamilyTable
                     let serversLists = ServersListsFunctors[(int) entry.Key](CoreServersListsPolicy)
                     from serverHostNameOrAddress in serversLists
                     let hostPathKey = MakeServerDictionaryKey(
                                           CoreServersUrlFormatter.MakeEndpointBaseUrl(
                                               serverHostNameOrAddress,
                                               entry.Value
                                            ) )
                     select KeyValuePair.Create(hostPathKey, entry.Key);

        // Distinct drops repeated (key, family) pairs; grouping by key then collects every family
        // sharing that endpoint into one set.
        var tableWithMultipleServerFamilyValues
                   = from entry in serverFamilyTableExpanded.Distinct()
                     group entry by entry.Key
                     into groupedByHostPathKey
                         select KeyValuePair.Create(groupedByHostPathKey.Key,
                                                    new HashSet<CoreServerFamily>(
                                                        groupedByHostPathKey.Select(element => element.Value)
                                                    ) );

        var lookupTable = new ConcurrentDictionary<string, HashSet<CoreServerFamily>>(tableWithMultipleServerFamilyValues);

        return lookupTable;
    }

    /// <summary>
    /// Builds a family's tracker sized to its current list and hooks its triggers to the rollover
    /// and reset handlers.
    /// </summary>
    protected virtual ServerFamilyTracker
    CreateTracker(CoreServerFamily family)
    {
        var servers              = ServersListsFunctors[(int) family](CoreServersListsPolicy);
        var targetPropertyName   = ServersListsCurrentServerPropertyNamesTable[(int)family];
        var serverFamilyTracker
            = new ServerFamilyTracker(SystemPolicy,
                                       TrackerPolicy,
                                       TriggerActionFactory,
                                       family,
                                       servers.Count - 1,
                                       targetPropertyName);
        // The Missing family has no triggers, so nothing is subscribed for it.
        if (serverFamilyTracker.FailureTrigger != null)
            serverFamilyTracker.FailureTrigger.Triggered += ServerFamilyFailureTrigger_Triggered;
        if (serverFamilyTracker.SuccessTrigger != null)
            serverFamilyTracker.SuccessTrigger.Triggered += ServerFamilySuccessTrigger_Triggered;
        return serverFamilyTracker;
    }

    /// <summary>
    /// Fills each array slot by the enum value cast to int, which assumes the enum's values run
    /// from 0 without gaps.
    /// </summary>
    protected virtual IReadOnlyList<ServerFamilyTracker>
    CreateTrackers()
    {
        var values      = Enum.GetValues<CoreServerFamily>();
        var serverFamilyTrackers = new ServerFamilyTracker[values.Length];
        foreach (var serverFamilyEnumValue in values)
        {
            serverFamilyTrackers[(int) serverFamilyEnumValue] = CreateTracker(serverFamilyEnumValue);
        }
        return serverFamilyTrackers;
    }

    /// <summary>
    /// Derives the family of a base-URL property from its sibling: "LogBaseUrl" loses "BaseUrl" and
    /// gains "ServerFamily" to read "LogServerFamily".
    /// </summary>
    protected virtual CoreServerFamily
    GetRelatedServerFamilyPropertyValue(string coreServersPolicyBaseUrlPropName)
    {
        var serverTypePropName = coreServersPolicyBaseUrlPropName.Replace(BaseUrlPropertySuffix, string.Empty, StringComparison.Ordinal);
        var serverFamilyPropName = serverTypePropName + ServerFamilyPropertySuffix;
        var propInfo           = CoreServersPolicy.GetType().GetProperty(serverFamilyPropName)!;
        return (CoreServerFamily) propInfo.GetValue(CoreServersPolicy)!;
    }

    /// <summary>
    /// Succeeds only when the key is in the table and at least one mapped family currently targets
    /// the request's server; the out list holds just those families' trackers, else null.
    /// </summary>
    protected virtual bool
    IsACoreServerRequest(Uri requestUrl, out List<ServerFamilyTracker>? serverTrackers)
    {
        // The key drops port and query, so a request first matches any port on the host and path,
        // then the per-family test narrows it.
        if (!HostAndPathServerFamilyTable.TryGetValue(
               MakeServerDictionaryKey(requestUrl),
               out var serverFamilies
               ) )
        {
            serverTrackers = null;
            return false;
        }

        serverTrackers = new List<ServerFamilyTracker>();
        foreach (var serverFamilyEnumValue in serverFamilies)
        {
            var serverFamilyTracker = ServerFamilyTrackers[(int) serverFamilyEnumValue];
            var servers             = ServersListsFunctors[(int)serverFamilyEnumValue](CoreServersListsPolicy);
            // Only a request to the family's currently selected server counts. After a rollover,
            // late replies from the previous server are not tracked for that family. The match is
            // a case-insensitive equality test on scheme, host and port.
            var targetServer        = servers[serverFamilyTracker.CurrentIndex];
            var targetServerUrl     = CoreServersUrlFormatter.MakeEndpointBaseUrl(targetServer, requestUrl.AbsolutePath);

            var isCoreServerRequest
                = string.Equals(requestUrl.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped),
                                targetServerUrl.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped),
                                StringComparison.OrdinalIgnoreCase);

            if (isCoreServerRequest)
            {
                serverTrackers.Add(serverFamilyTracker);
            }
        }

        // Reports false with a null list when the endpoint is known but no family currently
        // targets it.
        if (serverTrackers.Count == 0)
        {
            serverTrackers = null;
            return false;
        }

        return true;
    }

    protected virtual string
    MakeServerDictionaryKey(Uri absoluteUrl) => absoluteUrl.Scheme + "://" + absoluteUrl.Host + absoluteUrl.AbsolutePath;

    /// <summary>
    /// Advances a family to its next server after repeated failures and records the new selection;
    /// an empty list throws ArgumentOutOfRangeException.
    /// </summary>
    protected virtual void
    ProcessServerFamilyFailureRollover(ServerFamilyTracker tracker, IReadOnlyList<string> serversList)
    {
        if (tracker == null) throw new ArgumentNullException(nameof(tracker));
        if (serversList == null) throw new ArgumentNullException(nameof(serversList));
        if (!serversList.Any()) throw new ArgumentOutOfRangeException(nameof(serversList), "Must contain at least one entry");

        var previousIndex = tracker.CurrentIndex;
        var currentIndex  = tracker.GetNextServerIndex();
        // An unchanged index, as with a single-server list, means there is no other server to
        // switch to, so nothing is written, published or logged.
        if (currentIndex != previousIndex)
        {
            UpdatePolicyDictionary(tracker.PolicyKey, serversList[currentIndex]);
            PublishSelection(tracker.Family, serversList, currentIndex);
            LogCoreServerChanged(
                tracker.Family,
                $"consecutive request failures: {TrackerPolicy.FailureCountThreshold} within" +
                $" {(long) TrackerPolicy.FailureTimeThreshold} seconds.",
                serversList[previousIndex],
                serversList[currentIndex]);
        }
    }

    /// <summary>
    /// Returns a family to its primary after enough successes; when already on the primary it does
    /// nothing.
    /// </summary>
    protected virtual void
    ProcessServerFamilySuccessReset(ServerFamilyTracker tracker, IReadOnlyList<string> serversList)
    {
        if (tracker.CurrentIndex != 0)
        {
            // Captured before the reset so the log can name the server being left.
            var currentIndex = tracker.CurrentIndex;
            tracker.ResetToPrimaryServerIndex();
            UpdatePolicyDictionary(tracker.PolicyKey, serversList[tracker.CurrentIndex]);
            PublishSelection(tracker.Family, serversList, tracker.CurrentIndex);
            LogCoreServerChanged(
                tracker.Family,
                $"consecutive request successes: {TrackerPolicy.SuccessCountThreshold} within" +
                $" {(long) TrackerPolicy.SuccessTimeThreshold} seconds.",
                serversList[currentIndex],
                serversList[tracker.CurrentIndex]);
        }
    }

    /// <summary>
    /// Both policies are cast to INotifyPropertyChanged; a policy object without that interface
    /// makes the cast throw during construction.
    /// </summary>
    protected virtual void
    RegisterForPolicyUpdates()
    {
        var pc = (INotifyPropertyChanged) CoreServersListsPolicy;
        pc.PropertyChanged += CoreServersListsPolicy_PropertyChanged;
        var pc2 = (INotifyPropertyChanged) CoreServersPolicy;
        pc2.PropertyChanged += CoreServersPolicy_PropertyChanged;
    }

    /// <summary>
    /// Applies an edited server list: resizes the tracker, merges fresh table entries, restarts the
    /// tracker and records the primary of the new list.
    /// </summary>
    protected virtual void
    ResetTrackerForServersListsUpdates(string coreServersListsPolicyPropertyName)
    {
        if (IsCancellationRequested) return;

        // A servers-list property without a table entry throws rather than guessing a family.
        if (!ServersListsPropertyNamesFamilyTable.TryGetValue(coreServersListsPolicyPropertyName,
                                                                out var serverFamily
                                                                ) )
        {
            throw new InvalidOperationException(
                $"INTERNAL INTEGRITY FAILURE! The {nameof(ServersListsPropertyNamesFamilyTable)} does not contain a {nameof(CoreServerFamily)} entry for the {nameof(ICoreServersListsPolicy)} property \"{coreServersListsPolicyPropertyName}\". This means the table is out-of-sync with possible updates made to {nameof(ICoreServersListsPolicy)} policy object or the {nameof(CoreServerFamily)} enumeration type."
                );
        }

        var  serverFamilyTracker = ServerFamilyTrackers[(int) serverFamily];
        var serversLists        = ServersListsFunctors[(int)serverFamily](CoreServersListsPolicy);

        // Set before the reset so later rollovers wrap at the new length.
        serverFamilyTracker.MaxIndex = serversLists.Count - 1;

        // A full rebuild from current policies is merged into the live table; keys no longer
        // produced stay in it.
        foreach (var entry in CreateFamilyTable())
            foreach (var family in entry.Value)
                AddOrUpdateServerFamilyTableEntry(entry.Key, family);

        serverFamilyTracker.ResetTracker();

        // After ResetTracker the index is 0, so the primary server of the new list is written and
        // published. An empty list has no server to write or publish.
        if (serversLists.Count > 0)
        {
            UpdatePolicyDictionary(serverFamilyTracker.PolicyKey, serversLists[serverFamilyTracker.CurrentIndex]);
            PublishSelection(serverFamily, serversLists, serverFamilyTracker.CurrentIndex);
        }
        LogCoreServerChanged(serverFamily, "the configured server list changed");
    }

    protected virtual void
    UpdatePolicyDictionary(string policyKey, string currentServer)
    {
        // The dictionary must also implement IPolicyDictionaryMutable or the cast throws; the
        // write replaces any earlier value under the key.
        var policyDict = (IPolicyDictionaryMutable) PolicyDictionary;
        policyDict[policyKey] = currentServer;
    }

    /// <summary>
    /// Seeds the registry with each family's selection, the primary at construction, skipping
    /// Missing and families with empty lists.
    /// </summary>
    private void
    InitializeOperationalStatus()
    {
        if (OperationalStatusRegistry == null) return;

        foreach (var family in Enum.GetValues<CoreServerFamily>())
        {
            if (family == CoreServerFamily.Missing)
            {
                continue;
            }

            var serverFamilyTracker = ServerFamilyTrackers[(int) family];
            var servers = ServersListsFunctors[(int) family](CoreServersListsPolicy);
            if (servers.Count > 0)
                OperationalStatusRegistry.InitializeSelection(family, servers, serverFamilyTracker.CurrentIndex,
                                                            DateTime.UtcNow, TimeSpan.Zero);
        }
    }

    /// <summary>
    /// Records the new selection with the current UTC time when a registry was supplied.
    /// </summary>
    private void
    PublishSelection(CoreServerFamily family, IReadOnlyList<string> servers, int selectedIndex)
    {
        OperationalStatusRegistry?.RecordSelection(family, servers, selectedIndex, DateTime.UtcNow);
    }

    /// <summary>
    /// Logs a warning naming the reason and the previous and new servers; nothing is logged when no
    /// logger is returned for the family.
    /// </summary>
    private void
    LogCoreServerChanged(CoreServerFamily family, string reason, string previousUrl, string newUrl)
    {
        this.CoreCommunicationLoggerProvider.GetLogger(family, false)?.Warning(
            "Core server changed: {Reason}.",
            LogProperties.Create(new Dictionary<string, object?>
                                 {
                                     ["PreviousUrl"] = previousUrl,
                                     ["Url"] = newUrl
                                 } ),
            reason);
    }

    /// <summary>
    /// Variant without server URLs, used when a list is replaced and there may be no previous
    /// server to name.
    /// </summary>
    private void
    LogCoreServerChanged(CoreServerFamily family, string reason)
    {
        this.CoreCommunicationLoggerProvider.GetLogger(family, false)?.Warning("Core server changed: {Reason}.", reason);
    }
}
