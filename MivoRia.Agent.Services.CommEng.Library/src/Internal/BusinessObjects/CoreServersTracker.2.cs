using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Logging;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Internal.Policies;
using MivoRia.Agent.Services.CommEng.Library.Internal.Tracing.CoreCommunication;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects
{
 internal partial class CoreServersTracker : ICoreServersTracker
 {
 protected const string BaseUrlPropertySuffix = "BaseUrl";
 protected const string ServerFamilyPropertySuffix = "ServerFamily";
 protected const string ServersListPropertySuffix = "ServersList";
 /// <summary>
 /// Strips "Policy" from the interface name, then drops the first character, the leading "I". For
 /// ICoreServersListsPolicy this gives "CoreServersLists", which prefixes every policy key.
 /// </summary>
 protected static readonly string CoreServersListsPolicyName = typeof(ICoreServersListsPolicy).Name.Replace("Policy", string.Empty).Substring(1);
 protected static readonly IReadOnlyList<string> EmptyList = new string[0];
 /// <summary>
 /// Indexed by (int)CoreServerFamily, so the order must match the enum values. Slot 0 is null
 /// because family 0 gets no triggers and never rolls over.
 /// </summary>
 protected static readonly string[] ServersListsCurrentServerPropertyNamesTable =
 {
 null,
 nameof(ICoreServersListsPolicy.CurrentCaptureServer),
 nameof(ICoreServersListsPolicy3.CurrentDataCenterCaptureServer),
 nameof(ICoreServersListsPolicy.CurrentLogServer),
 nameof(ICoreServersListsPolicy.CurrentScheduleServer)
 };
 protected static readonly IReadOnlyDictionary<string, CoreServerFamily> ServersListsPropertyNamesFamilyTable = new Dictionary<string, CoreServerFamily>
 {
 {nameof(ICoreServersListsPolicy.CaptureServersList), CoreServerFamily.Capture},
 {nameof(ICoreServersListsPolicy3.DataCenterCaptureServersList), CoreServerFamily.DataCenterCapture},
 {nameof(ICoreServersListsPolicy.LogServersList), CoreServerFamily.Log},
 {nameof(ICoreServersListsPolicy.ScheduleServersList), CoreServerFamily.Schedule}
 };
 /// <summary>
 /// Also indexed by (int)CoreServerFamily, in the same order as the table above. Family 0 maps to
 /// an empty list, so indexing into its list throws.
 /// </summary>
 protected static readonly Func<ICoreServersListsPolicy, IReadOnlyList<string>>[] ServersListsFunctors =
 {
 _policy => EmptyList,
 _policy => _policy.CaptureServersList,
 _policy => ((ICoreServersListsPolicy3) _policy).DataCenterCaptureServersList,
 _policy => _policy.LogServersList,
 _policy => _policy.ScheduleServersList
 };

 protected ICancellationToken CancellationToken { get; }
 protected ICoreCommunicationLoggerProvider CoreCommunicationLoggerProvider { get; }
 protected ICoreServersListsPolicy CoreServersListsPolicy { get; }
 protected ICoreServersPolicy CoreServersPolicy { get; }
 protected ICoreServersUrlFormatter CoreServersUrlFormatter { get; }
 protected ICoreServersTrackerBoPolicy TrackerPolicy { get; }
 protected IPolicyDictionary PolicyDictionary { get; }
 protected ISystemPolicy SystemPolicy { get; }
 protected ITriggerActionFactory TriggerActionFactory { get; }

 protected ConcurrentDictionary<string, HashSet<CoreServerFamily>> HostAndPathServerFamilyTable { get; }

 /// Gets a boolean value indicating if the cancellation process has started for this object.
 protected bool IsCancellationRequested => CancellationToken.Token.IsCancellationRequested;

 /// <summary>
 /// Array position equals (int)family, filled by CreateTrackers, so lookups by family cast are
 /// direct.
 /// </summary>
 protected IReadOnlyList<ServerFamilyTracker> ServerFamilyTrackers { get; }

 public CoreServersTracker(ICancellationToken cancellationToken, ICoreCommunicationLoggerProvider coreCommunicationLoggerProvider,
 ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary, ICoreServersListsPolicy coreServersListsPolicy, ICoreServersPolicy coreServersPolicy,
 ICoreServersTrackerBoPolicy policy, ITriggerActionFactory triggerActionFactory, ICoreServersUrlFormatter coreServersUrlFormatter)
 {
 CancellationToken = cancellationToken;
 CoreCommunicationLoggerProvider = coreCommunicationLoggerProvider;
 PolicyDictionary = policyDictionary;
 CoreServersListsPolicy = coreServersListsPolicy;
 CoreServersPolicy = coreServersPolicy;
 TrackerPolicy = policy;
 SystemPolicy = systemPolicy;
 TriggerActionFactory = triggerActionFactory;
 CoreServersUrlFormatter = coreServersUrlFormatter;

 // Trackers must exist before the family table is built and before policy events can arrive, since
 // both handlers index into ServerFamilyTrackers.
 ServerFamilyTrackers = CreateTrackers();
 HostAndPathServerFamilyTable = CreateFamilyTable();
 RegisterForPolicyUpdates();
 }

 public virtual bool TrackRequestFailed(Uri failedRequestUrl, string failureDetails, Exception exception)
 {
 ValidateUrlParameter(failedRequestUrl, nameof(failedRequestUrl));

 // Returns true only when the URL is on the server currently in use for at least one family.
 // Requests to inactive servers in the list are not counted.
 var isACoreServerRequest = IsACoreServerRequest(failedRequestUrl, out var serverTrackers);
 if (!IsCancellationRequested && isACoreServerRequest)
 foreach (var tracker in serverTrackers)
 // Triggering trackers may have been disabled by Threshold policy values.
 tracker.FailureTrigger?.IncrementValue();

 return isACoreServerRequest;
 }

 public virtual bool TrackRequestSucceeded(Uri succeededRequestUrl, string successContext)
 {
 ValidateUrlParameter(succeededRequestUrl, nameof(succeededRequestUrl));

 // A success clears the failure count before counting toward the switch back to primary, so
 // failures must be consecutive to cause a rollover.
 var isACoreServerRequest = IsACoreServerRequest(succeededRequestUrl, out var serverTrackers);
 if (!IsCancellationRequested && isACoreServerRequest)
 foreach (var tracker in serverTrackers)
 {
 // Triggering trackers may have been disabled by Threshold policy values.
 tracker.FailureTrigger?.Reset();
 tracker.SuccessTrigger?.IncrementValue();
 }

 return isACoreServerRequest;
 }

 protected virtual void CoreServersListsPolicy_PropertyChanged(object sender, PropertyChangedEventArgs e)
 {
 // Any property ending in "ServersList" must have an entry in
 // ServersListsPropertyNamesFamilyTable, or the reset below throws.
 if (!e.PropertyName.EndsWith(ServersListPropertySuffix, StringComparison.Ordinal))
 return; // Policy property isn't one (or doesn't end) with "ServersList".

 ResetTrackerForServersListsUpdates(e.PropertyName);
 }

 protected virtual void CoreServersPolicy_PropertyChanged(object sender, PropertyChangedEventArgs e)
 {
 if (IsCancellationRequested)
 return; // Object is cancelling. We don't want to remove any entries.

 if (!e.PropertyName.EndsWith(BaseUrlPropertySuffix, StringComparison.Ordinal))
 return; // Policy property isn't one (or doesn't end) with "BaseUrl".

 // Entries are only added or extended here, never removed, so a changed BaseUrl leaves the old key
 // mapped as well. The new URL's path is keyed with each server of the family.
 var propInfo = CoreServersPolicy.GetType().GetProperty(e.PropertyName); // Impossible to be null.
 var url = (Uri) propInfo.GetValue(CoreServersPolicy);
 var family = GetRelatedServerFamilyPropertyValue(e.PropertyName);

 foreach (var server in ServersListsFunctors[(int) family](CoreServersListsPolicy))
 AddOrUpdateServerFamilyTableEntry(MakeServerDictionaryKey(CoreServersUrlFormatter.MakeEndpointBaseUrl(server, url.AbsolutePath)), family);
 }

 protected virtual void ServerFamilyFailureTrigger_Triggered(object sender, TriggerActionEventArgs e)
 {
 if (IsCancellationRequested)
 return;

 var tracker = (ServerFamilyTracker) ((ITriggerAction) sender).ContextObject;
 // The list is read fresh from policy at trigger time, so it reflects any list update made since
 // the tracker was created.
 var serversList = ServersListsFunctors[(int) tracker.Family](CoreServersListsPolicy);
 ProcessServerFamilyFailureRollover(tracker, serversList);
 }

 protected virtual void ServerFamilySuccessTrigger_Triggered(object sender, TriggerActionEventArgs e)
 {
 if (IsCancellationRequested)
 return;

 var tracker = (ServerFamilyTracker) ((ITriggerAction) sender).ContextObject;
 var serversList = ServersListsFunctors[(int) tracker.Family](CoreServersListsPolicy);
 ProcessServerFamilySuccessReset(tracker, serversList);
 }

 /// Validates an argument parameter to ensure value contains an absolute URL.
 /// Instance to a Uri derived object to validate.
 /// Name of the parameter that contains the value.
 /// Thrown when argument parameter value contains a relative URL.
 protected void ValidateAbsoluteUrlParameter(Uri url, string parameterName)
 {
 if (!url.IsAbsoluteUri)
 throw new ArgumentException("must be an absolute URL", parameterName);
 }

 /// Validates an argument parameter to ensure the reference value is not null.
 /// Generic argument type to check.
 /// Instance of a generic type to validate.
 /// Name of the parameter that contains the value.
 /// Thrown when argument parameter value is null.
 protected void ValidateNonNullParameter<T>(T arg, string parameterName) where T : class
 {
 if (arg == null)
 throw new ArgumentNullException(parameterName);
 }

 /// Validates an argument parameter that contains a URL value.
 /// Instance of a Uri object to validate.
 /// Name of the parameter that contains the Uri object.
 /// Thrown when argument parameter value is null
 /// or contains a relative URL.
 protected void ValidateUrlParameter(Uri url, string parameterName)
 {
 ValidateNonNullParameter(url, parameterName);
 ValidateAbsoluteUrlParameter(url, parameterName);
 }

 /// <summary>
 /// The update delegate mutates the existing HashSet in place. HashSet is not thread-safe, so
 /// concurrent updates and lookups on one key share it unguarded.
 /// </summary>
 protected virtual void AddOrUpdateServerFamilyTableEntry(string key, CoreServerFamily serverFamily)
 =>
 HostAndPathServerFamilyTable.AddOrUpdate(key, _ =>
 {
 var hashSet = new HashSet<CoreServerFamily>();
 hashSet.Add(serverFamily);
 return hashSet;
 }, (x, currentValue) =>
 {
 currentValue.Add(serverFamily);
 return currentValue;
 });

 protected virtual ConcurrentDictionary<string, HashSet<CoreServerFamily>> CreateFamilyTable()
 {
 // For each policy property that ends with "BaseUrl" create a table entry.
 var serversBaseUrlPropertiesAndServerFamily = CoreServersPolicy.GetType().GetProperties()
 .Select(prop => new
 {
 prop,
 propName = prop.Name
 })
 .Where(a => a.propName.EndsWith(BaseUrlPropertySuffix, StringComparison.Ordinal))
 .Select(a => new
 {
 a,
 endpointUrl = (Uri) a.prop.GetValue(CoreServersPolicy)
 })
 .Select(a => new
 {
 a,
 serverFamily = GetRelatedServerFamilyPropertyValue(a.a.propName)
 })
 .Select(a => KeyValuePair.Create(a.serverFamily, a.a.endpointUrl.AbsolutePath)); // Path only as KeyValuePair.Value

 // Our table should not be empty.
 if (!serversBaseUrlPropertiesAndServerFamily.Any())
 throw new InvalidOperationException(
 "INTERNAL INTEGRITY FAILURE! Check if any" +
 $" of the {nameof(ICoreServersListsPolicy)} properties were renamed." +
 " The CoreServersTracker class expects certain property names in that policy object to have" +
 " specific naming conventions.");

 // Create composite entry for every string in policy server lists associated to a specific server family.
 var hostAndPathKeyFamilyKeyValuePairCombos
 = serversBaseUrlPropertiesAndServerFamily.Select(entry => new
 {
 entry,
 serversLists = ServersListsFunctors[(int) entry.Key](CoreServersListsPolicy)
 })
 .SelectMany(a => a.serversLists, (a, serverHostNameOrAddress)
 => new
 {
 a,
 serverHostNameOrAddress
 })
 .Select(a => new
 {
 a,
 hostPathKey = MakeServerDictionaryKey(
 CoreServersUrlFormatter.MakeEndpointBaseUrl(a.serverHostNameOrAddress,
 // Append the server URL relative base so all path entries are supported
 a.a.entry.Value))
 })
 .Select(a => KeyValuePair.Create(a.hostPathKey, a.a.a.entry.Key))
 ; // The key of the KeyValuePair is a host&path key, and the value of the KeyValuePair is a CoreServerFamily value.

 // Distinct drops repeated (key, family) pairs. Grouping then merges different families sharing
 // one host and path into a single set.
 var groupedHostPathKeyFamilyKeyValuePairCombos
 = hostAndPathKeyFamilyKeyValuePairCombos
 .Distinct() // pattern below supports adding different families to a host&path dictionary key
 .GroupBy(entry => entry.Key)
 .Select(groupedByHostPathKey => KeyValuePair.Create(
 groupedByHostPathKey.Key, // <- host&path dictionary key (e.g. https://host.domain.com + /xxx/yyy/zzz)
 new HashSet<CoreServerFamily>(groupedByHostPathKey.Select(element => element.Value)))); // CoreServerFamily for dic value

 // Servers are keyed with each family's base path appended. So the same host serving Log and
 // Capture under different paths gives separate keys.
 return new ConcurrentDictionary<string, HashSet<CoreServerFamily>>(
 groupedHostPathKeyFamilyKeyValuePairCombos
 );
 }

 /// Creates a tracker for a CoreServerFamily value.
 /// A new ServerFamilyTracker instance.
 protected virtual ServerFamilyTracker CreateTracker(CoreServerFamily family)
 {
 // maxIndex is list count minus one, so a single-server list gives 0 and an empty list gives -1.
 var coreServersListValues = ServersListsFunctors[(int) family](CoreServersListsPolicy);
 var propName = ServersListsCurrentServerPropertyNamesTable[(int) family];
 var tracker = new ServerFamilyTracker(SystemPolicy, TrackerPolicy, TriggerActionFactory, family,
 maxIndex: coreServersListValues.Count - 1, targetPropertyName: propName);

 if (tracker.FailureTrigger != null)
 tracker.FailureTrigger.Triggered += ServerFamilyFailureTrigger_Triggered;

 if (tracker.SuccessTrigger != null)
 tracker.SuccessTrigger.Triggered += ServerFamilySuccessTrigger_Triggered;

 return tracker;
 }

 protected virtual IReadOnlyList<ServerFamilyTracker> CreateTrackers()
 {
 var allFamilies = (CoreServerFamily[]) Enum.GetValues(typeof(CoreServerFamily));
 var trackers = new ServerFamilyTracker[allFamilies.Length];
 // The array slot is the enum's integer value. This assumes the values run 0..N-1 without gaps.
 foreach (var family in allFamilies) trackers[(int) family] = CreateTracker(family);

 return trackers;
 }

 /// <summary>
 /// Maps "XBaseUrl" to the value of the "XServerFamily" property on CoreServersPolicy. The return
 /// cast throws if that property is missing.
 /// </summary>
 protected virtual CoreServerFamily GetRelatedServerFamilyPropertyValue(string coreServersPolicyBaseUrlPropName)
 {
 // e.g.:
 // "CaptureServersList" => "CaptureBaseUrl" => "Capture"
 // "CaptureServersList" => "CaptureBaseUrl" => "CaptureServerFamily"
 // "DataCenterCaptureServersList" => "DataCenterCaptureBaseUrl" => "DataCenterCapture"
 // "DataCenterCaptureServersList" => "DataCenterCaptureBaseUrl" => "DataCenterCaptureServerFamily"
 var familyPropertyBase = coreServersPolicyBaseUrlPropName.Replace(BaseUrlPropertySuffix, string.Empty, StringComparison.Ordinal);
 // e.g. "LogBaseUrl" becomes "Log" and then "LogServerFamily".
 var familyPropertyName = familyPropertyBase + ServerFamilyPropertySuffix;
 var propInfo = CoreServersPolicy.GetType().GetProperty(familyPropertyName);
 return (CoreServerFamily) propInfo.GetValue(CoreServersPolicy);
 }

 protected virtual bool IsACoreServerRequest(Uri requestUrl, out List<ServerFamilyTracker> serverTrackers)
 {
 if ( ! HostAndPathServerFamilyTable.TryGetValue(MakeServerDictionaryKey(requestUrl), out var serverFamilies))
 {
 serverTrackers = null;
 return false;
 }

 serverTrackers = new List<ServerFamilyTracker>();
 foreach (var serverFamily in serverFamilies)
 {
 var serverTracker = ServerFamilyTrackers[(int) serverFamily];
 var serversList = ServersListsFunctors[(int) serverFamily](CoreServersListsPolicy);
 // CurrentIndex can exceed the list if the list shrank before MaxIndex was reset, which makes this
 // index throw.
 var currentCoreServerBaseUrl = serversList[serverTracker.CurrentIndex];
 var currentServerUrl = CoreServersUrlFormatter.MakeEndpointBaseUrl(currentCoreServerBaseUrl, requestUrl.AbsolutePath);
 var ownsRequestUrl = string.Equals(requestUrl.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped),
 currentServerUrl.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped), StringComparison.OrdinalIgnoreCase);
 if (ownsRequestUrl) serverTrackers.Add(serverTracker);
 }

 if (serverTrackers.Count == 0)
 {
 serverTrackers = null;
 return false;
 }

 return true;
 }

 /// <summary>
 /// Port, query and fragment are left out, so different ports on one host share a key.
 /// </summary>
 protected virtual string MakeServerDictionaryKey(Uri absoluteUrl)
 => absoluteUrl.Scheme + "://" + absoluteUrl.Host + absoluteUrl.AbsolutePath;

 protected virtual void ProcessServerFamilyFailureRollover(ServerFamilyTracker tracker, IReadOnlyList<string> serversList)
 {
 if (tracker == null) throw new ArgumentNullException("tracker");
 if (serversList == null) throw new ArgumentNullException("serversList");
 if (!serversList.Any()) throw new ArgumentOutOfRangeException(nameof(serversList), "Must contain at least one entry");

 // Get the current index, send to tracker for incrementation, then get the new value.
 var prevIndex = tracker.CurrentIndex;
 // With a single server, or none (MaxIndex ≤ 0), the index stays put and nothing is written or
 // logged. Otherwise it wraps: with 3 servers, 0→1→2→0.
 var newIndex = tracker.GetNextServerIndex();

 // Only send a message if the index has changed.
 if (newIndex == prevIndex)
 return;

 // Update policy dictionary with new server value to affect all applicable Flows.
 UpdatePolicyDictionary(tracker.PolicyKey, serversList[newIndex]);

 LogCoreServerChanged(
 tracker.Family,
 $"consecutive request failures: {TrackerPolicy.FailureCountThreshold} within" +
 $" {(long) TrackerPolicy.FailureTimeThreshold} seconds.",
 serversList[prevIndex], serversList[newIndex]);
 }

 protected virtual void ProcessServerFamilySuccessReset(ServerFamilyTracker tracker, IReadOnlyList<string> serversList)
 {
 // Only a non-primary index causes a switch back. At index 0 the success trigger has no effect.
 if (tracker.CurrentIndex != 0) // i.e. Are we using a Core Sever other than the *primary*?
 {
 var prevIndex = tracker.CurrentIndex;

 // We are using a second or later Core Server in the list.
 // Reset the primary server for request processing success or failure.
 tracker.ResetToPrimaryServerIndex();

 // Update policy dictionary with new server value to affect all applicable Flows.
 UpdatePolicyDictionary(tracker.PolicyKey, serversList[tracker.CurrentIndex]);

 LogCoreServerChanged(
 tracker.Family,
 $"consecutive request successes: {TrackerPolicy.SuccessCountThreshold} within" +
 $" {(long) TrackerPolicy.SuccessTimeThreshold} seconds.",
 serversList[prevIndex], serversList[tracker.CurrentIndex]);
 }
 }

 protected virtual void RegisterForPolicyUpdates()
 {
 // The policies must implement INotifyPropertyChanged, or these casts throw during construction.
 var coreServersListsPolicyNotifier = (INotifyPropertyChanged) CoreServersListsPolicy;
 coreServersListsPolicyNotifier.PropertyChanged += CoreServersListsPolicy_PropertyChanged;

 var coreServersPolicyNotifier = (INotifyPropertyChanged) CoreServersPolicy;
 coreServersPolicyNotifier.PropertyChanged += CoreServersPolicy_PropertyChanged;
 }

 protected virtual void ResetTrackerForServersListsUpdates(string coreServersListsPolicyPropertyName)
 {
 if (IsCancellationRequested)
 return; // Object is cancelling. We don't want to remove any entries.

 if ( ! ServersListsPropertyNamesFamilyTable
 .TryGetValue(coreServersListsPolicyPropertyName, out var family))
 throw new InvalidOperationException(
 "INTERNAL INTEGRITY FAILURE! The" +
 $" {nameof(ServersListsPropertyNamesFamilyTable)} does not contain a {nameof(CoreServerFamily)}" +
 $" entry for the {nameof(ICoreServersListsPolicy)} property" +
 $" \"{coreServersListsPolicyPropertyName}\". This means the table is out-of-sync with possible" +
 $" updates made to {nameof(ICoreServersListsPolicy)} policy object or the {nameof(CoreServerFamily)}" +
 " enumeration type.");

 var tracker = ServerFamilyTrackers[(int) family];
 var serversList = ServersListsFunctors[(int) family](CoreServersListsPolicy);

 // MaxIndex is set before the reset so later rollovers respect the new list length.
 tracker.MaxIndex = serversList.Count - 1;

 foreach (var entry in CreateFamilyTable())
 foreach (var entryFamily in entry.Value)
 AddOrUpdateServerFamilyTableEntry(entry.Key, entryFamily);

 tracker.ResetTracker();

 // Update policy dictionary with new server value to affect all applicable Flows. An empty list
 // has no server to write.
 if (serversList.Count > 0)
 UpdatePolicyDictionary(tracker.PolicyKey, serversList[tracker.CurrentIndex]);

 // This always resets to index 0 and logs, even when the active server did not change.
 LogCoreServerChanged(
 family,
 "the configured server list changed"
 );
 }

 protected virtual void UpdatePolicyDictionary(string policyKey, string currentServer)
 {
 // Writing here puts the current server into the shared policy dictionary under the family's key,
 // so it takes effect outside this tracker.
 var mutablePolicyDic = (IPolicyDictionaryMutable) PolicyDictionary;
 mutablePolicyDic[policyKey] = currentServer;
 }

 private void LogCoreServerChanged(CoreServerFamily family, string reason, string previousUrl, string newUrl)
 => CoreCommunicationLoggerProvider.GetLogger(family, isPeerToPeer: false)?.Warning(
 "Core server changed: {Reason}.",
 LogProperties.Create(new Dictionary<string, object>
 {
 ["PreviousUrl"] = previousUrl,
 ["Url"] = newUrl
 }),
 reason);

 private void LogCoreServerChanged(CoreServerFamily family, string reason)
 => CoreCommunicationLoggerProvider.GetLogger(family, isPeerToPeer: false)?.Warning(
 "Core server changed: {Reason}.",
 reason);
 }
}
