/*
 * Keeps one server family's place in its servers list: an index that failure rollovers move
 * forward and wrap, and that success resets or list changes set back to zero. It also holds the
 * count-within-time triggers that start those moves. The outer tracker reads CurrentIndex to
 * choose the current server and writes that server under PolicyKey. Index writes go through
 * Interlocked.
 */
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.CommEng.Library.Internal.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects
{
 internal partial class CoreServersTracker
 {
 internal class ServerFamilyTracker
 {
 private int _currentIndex;
 private int _maxIndex;

 internal int CurrentIndex => _currentIndex;
 internal ITriggerAction FailureTrigger { get; }
 internal CoreServerFamily Family { get; }

 internal int MaxIndex
 {
 get => _maxIndex;
 set => Interlocked.Exchange(ref _maxIndex, value);
 }

 internal string PolicyKey { get; }
 internal ITriggerAction SuccessTrigger { get; }

 internal ServerFamilyTracker(ISystemPolicy systemPolicy, ICoreServersTrackerBoPolicy policy, ITriggerActionFactory triggerActionFactory, CoreServerFamily family, int maxIndex, string targetPropertyName)
 {
 // Setup triggers only for non-zero *family* values.
 if ((uint) family > 0)
 {
 // The thresholds are in seconds, and multiplying by 1000L gives milliseconds, so 30 becomes
 // 30000.
 FailureTrigger = triggerActionFactory.Create(policy.FailureCountThreshold, new Milliseconds((int) policy.FailureTimeThreshold * 1000L), this);
 SuccessTrigger = triggerActionFactory.Create(policy.SuccessCountThreshold, new Milliseconds((int) policy.SuccessTimeThreshold * 1000L), this);
 }

 Family = family;
 MaxIndex = maxIndex;
 PolicyKey = MakePolicyKey(systemPolicy, targetPropertyName);
 }

 internal int GetNextServerIndex()
 {
 // With MaxIndex 0 or below, the index never moves. With MaxIndex 2, index 2 increments to 3,
 // which exceeds 2 and wraps to 0.
 if (MaxIndex > 0 && Interlocked.Increment(ref _currentIndex) > MaxIndex)
 ResetToPrimaryServerIndex();

 return _currentIndex;
 }

 internal void ResetToPrimaryServerIndex()
 => Interlocked.Exchange(ref _currentIndex, 0);

 internal void ResetTracker()
 {
 FailureTrigger?.Reset();
 SuccessTrigger?.Reset();
 ResetToPrimaryServerIndex();
 }

 public override string ToString()
 => $"[{nameof(Family)}={Family}, {nameof(CurrentIndex)}={CurrentIndex}, {nameof(MaxIndex)}={MaxIndex}, {nameof(PolicyKey)}=\"{PolicyKey}\", {nameof(FailureTrigger)}={FailureTrigger?.ToString() ?? "(null)"}, {nameof(SuccessTrigger)}={SuccessTrigger?.ToString() ?? "(null)"}]";

 protected string MakePolicyKey(ISystemPolicy systemPolicy, string propertyName) => CoreServersListsPolicyName + systemPolicy.ConfigurationEntryPolicyValueDelimiter + propertyName;
 }
 }
}
