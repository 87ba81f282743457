/*
 * Tracks one application check for one breakdown value as a rolling list of per-minute
 * observations, and decides whether the check's threshold is crossed. Add pulls in a value:
 * UpdateApplicationCheck first loads the current FeederApplicationCheck definition from the feeder
 * job, then AggregateValue folds the value into the newest observation or prepends a new one, and
 * CheckTriggers trims old observations, compares the count, sum or average against the threshold
 * and sends trigger or improvement notifications. _counter and _totalValue are running sums kept
 * in step with the list, and changes to them go through _lockObject. Binary Write/Read, Randomize,
 * Clone/Equals and the HTML monitor output cover persistence, test data and inspection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Regex;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    public class ApplicationCheckBreakdown : BaseVersionedData, ICloneable, IEquatable<ApplicationCheckBreakdown>, IMonitorHeaderContentFooterPivoted, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "ApplicationCheckBreakdown";
        public const string RandomizeVersionKey = "ApplicationCheckBreakdown.Version";
        public const string RandomizeBreakdownKey = "ApplicationCheckBreakdown.Breakdown";
        public const string RandomizeCountValuesKey = "ApplicationCheckBreakdown.CountValues";
        public const string RandomizeInitialTriggerTimeKey = "ApplicationCheckBreakdown.InitialTriggerTime";
        public const string RandomizeLastNotificationTimeKey = "ApplicationCheckBreakdown.LastNotificationTime";
        /// <summary>
        /// Cap on list entries: AggregateValue refuses a new entry once this many exist. With
        /// aggregation on there is at most one entry per minute, so 1440 entries span a day.
        /// </summary>
        private const int MaxListValues = 1440;
        /// <summary>
        /// Parameters handed to RandomizeUtility together with the caller's dictionary by
        /// Randomize; each carries one of the keys above.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeBreakdown = new EnglishStringRandomizeParameter(RandomizeBreakdownKey, 0, 10);
        private static readonly RandomizeParameter RandomizeCountValues = new RandomizeParameter(RandomizeCountValuesKey, 0, 10);
        private static readonly RandomizeParameter RandomizeInitialTriggerTime = new RandomizeParameter(RandomizeInitialTriggerTimeKey, 1, 100);
        private static readonly RandomizeParameter RandomizeLastNotificationTime = new RandomizeParameter(RandomizeLastNotificationTimeKey, 1, 100);
        /// <summary>
        /// DateTime.MinValue means no trigger is active. IsTriggered sets it on the first crossing,
        /// and CheckTriggers and Clear reset it when the check stops triggering.
        /// </summary>
        private DateTime _initialTriggerTime;
        /// <summary>
        /// Set to the time of a trigger notification and reset to MinValue by an improvement
        /// notification; HasEnoughTimeElapsedToNotify uses it to space reminders.
        /// </summary>
        private DateTime _lastNotificationTime;
        /// <summary>
        /// Newest observation first (AddFirst), oldest at Last; CleanOldObservations trims from the
        /// Last end.
        /// </summary>
        private LinkedList<ApplicationCheckObservation> _listValues;
        private string _breakdown;
        private bool _isReadyToBeRemoved;
        /// <summary>
        /// Time of the last full evaluation in CheckTriggers, used to throttle evaluations to
        /// CheckTriggerFrequencyMinutes.
        /// </summary>
        private DateTime _lastCheckTime;
        /// <summary>
        /// Newest feeder feed time already seen; the check definition is reloaded only when the
        /// feeder reports a later feed.
        /// </summary>
        private DateTime _lastFeederTime;
        private FeederApplicationCheck _applicationCheck;
        /// <summary>
        /// Number of raw values across all observations (the sum of their counters), not the number
        /// of list entries.
        /// </summary>
        private int _counter;
        private double _totalValue;
        private string _checkName;

        /// <summary>
        /// Also true before any trigger has ever happened, since the trigger time starts at
        /// MinValue.
        /// </summary>
        public bool HasImproved => _initialTriggerTime == DateTime.MinValue;

        public bool IsDefaultBreakdown => string.IsNullOrEmpty(_breakdown);

        public bool IsReadyToBeRemoved => _isReadyToBeRemoved;

        public DateTime InitialTriggerTime => _initialTriggerTime;

        /// <summary>
        /// Mean of all raw values, or 0 with none; e.g. counter 4 and total 3 give 0.75.
        /// </summary>
        public double Average => _counter > 0 ? _totalValue / _counter : 0;

        public double TotalValue => _totalValue;

        public FeederApplicationCheck FeederApplicationCheck => _applicationCheck;

        public int Counter => _counter;

        /// <summary>
        /// Counter minus the integer part of the total; e.g. 10 values summing to 7 give 3.
        /// </summary>
        public int Failures => _counter - (int)_totalValue;

        /// <summary>
        /// Counts list entries; with aggregation several raw values share one entry, so this can be
        /// smaller than Counter.
        /// </summary>
        public int CountValues
        {
            get
            {
                lock (_lockObject)
                {
                    return _listValues.Count;
                }
            }
        }

        public string BreakdownName
        {
            get => _breakdown ?? string.Empty;
            // The setter passes a limit of 255 and the Trim option to ConfigParameter.SetMember.
            private set => ConfigParameter.SetMember(ref _breakdown, value, 255, RandomizeBreakdownKey, ConfigParameter.SetMemberOptions.Trim);
        }

        public string CheckName
        {
            get => _checkName;
            internal set => _checkName = value;
        }

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Null names leave BreakdownName empty, so IsDefaultBreakdown is true.
        /// </summary>
        public ApplicationCheckBreakdown() : this(null, null)
        {
        }

        /// <summary>
        /// Initialised per instance, so every constructor, including the copy constructor, gets its
        /// own lock.
        /// </summary>
        private object _lockObject = new object();

        public ApplicationCheckBreakdown(string checkName, string breakdown)
        {
            _checkName = checkName;
            BreakdownName = breakdown;
            _listValues = new LinkedList<ApplicationCheckObservation>();
        }

        /// <summary>
        /// Observations are deep-copied, but the FeederApplicationCheck reference is shared.
        /// _lastFeederTime stays at MinValue, so the copy's first UpdateApplicationCheck reloads
        /// the definition.
        /// </summary>
        public ApplicationCheckBreakdown(ApplicationCheckBreakdown other)
        {
            _breakdown = other._breakdown;
            _initialTriggerTime = other._initialTriggerTime;
            _listValues = new LinkedList<ApplicationCheckObservation>(other._listValues.Select(observation => new ApplicationCheckObservation(observation)));
            _lastNotificationTime = other._lastNotificationTime;
            _isReadyToBeRemoved = other._isReadyToBeRemoved;
            _lastCheckTime = other._lastCheckTime;
            _applicationCheck = other._applicationCheck;
            _counter = other._counter;
            _totalValue = other._totalValue;
            _checkName = other._checkName;
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Clone (this)
        /// </summary>
        public object Clone()
        {
            return new ApplicationCheckBreakdown(this);
        }

        /// <summary>
        /// Only the breakdown name, the two timestamps and the observations are written after the
        /// base data; counter and total are rebuilt by Read. The field order must match Read
        /// exactly.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            BinaryFileUtility.WriteVarString1(writer, _breakdown);
            lock (_lockObject)
            {
                BinaryFileUtility.WriteDateTime(writer, _initialTriggerTime);
                BinaryFileUtility.WriteDateTime(writer, _lastNotificationTime);
                BinaryFileUtility.WriteCollection2(writer, _listValues);
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Clear empties the list and zeroes the sums so the rebuild below starts from nothing;
            // the trigger time it resets is read back right after.
            Clear();
            BinaryFileUtility.ReadVarString1(reader, ref _breakdown);
            BinaryFileUtility.ReadDateTime(reader, ref _initialTriggerTime);
            BinaryFileUtility.ReadDateTime(reader, ref _lastNotificationTime);
            BinaryFileUtility.ReadCollection2(reader, _listValues);
            BinaryFileUtility.ReadEndOfRecord(reader);

            // Rebuilds the running sums from the loaded observations; e.g. entries (counter 3,
            // value 2) and (counter 1, value 1) give _counter 4 and _totalValue 3.
            foreach (var observation in _listValues)
            {
                var counter = observation.Counter;
                var value = observation.Value;
                _counter += counter;
                _totalValue += value;
            }
        }

        /// <summary>
        /// Compares only the persisted fields; counter and total follow from the observations, and
        /// observation order matters.
        /// </summary>
        public bool Equals(ApplicationCheckBreakdown other)
        {
            bool result = base.Equals(other)
                          && string.Equals(_breakdown, other._breakdown)
                          && _initialTriggerTime.Equals(other._initialTriggerTime)
                          && _lastNotificationTime.Equals(other._lastNotificationTime)
                          && (CountValues.Equals(other.CountValues));

            // Walks both lists in step and stops at the first pair that differs.
            if (result)
            {
                using var otherEnumerator = other._listValues.GetEnumerator();
                foreach (var observation in _listValues)
                {
                    if (!otherEnumerator.MoveNext())
                        result = false;
                    else
                        result = observation.Equals(otherEnumerator.Current);

                    if (!result)
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// The random observations are fed through AggregateValue rather than assigned, so the
        /// list, counter and total stay consistent and the aggregation and size rules apply.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            BreakdownName = RandomizeUtility.RandomString(parameters, RandomizeBreakdown);
            _initialTriggerTime = RandomizeUtility.RandomDateTime(parameters, RandomizeInitialTriggerTime);
            _lastNotificationTime = RandomizeUtility.RandomDateTime(parameters, RandomizeLastNotificationTime);
            List<ApplicationCheckObservation> values = null;
            RandomizeUtility.RandomizeList(ref values, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountValues), true);
            var valueCount = (values?.Count ?? 0);
            // Sorted with the observations' own ordering before being aggregated one by one.
            if (valueCount > 1)
                values.Sort();
            // AggregateValue reads DoObservationAggregation once the list has entries, so a
            // definition must exist first.
            if (_applicationCheck == null)
                _applicationCheck = RandomizeUtility.RandomizeObject<FeederApplicationCheck>(parameters);
            for (var i = 0; i < valueCount; i++)
            {
                var observation = values[i];
                AggregateValue(observation.Timestamp, observation.Value);
            }
        }

        /// <summary>
        /// Opens the table and emits the header row; the column order matches the cells written by
        /// GetMonitorContentPivoted.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html.Table().Tr()
                .Th("Feeder-Check-Id")
                .Th("Check-Name")
                .Th("Breakdown-Name")
                .Th("Initial-Trigger-Time (UTC)")
                .Th("Last-Notification-Time (UTC)")
                .Th("Count-Values")
                .Th("Counter")
                .Th("Total")
                .TrEnd();

            return html.ToString();
        }

        /// <summary>
        /// One table row per breakdown: links to the feeder check by Id and to the check and
        /// breakdown views, shows "&lt;default&gt;" for an empty breakdown and leaves unset times
        /// blank.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var html = new HtmlWriter();
            lock (_lockObject)
            {
                html.Tr()
                    .Td(_applicationCheck == null ? null : MonitorQuerySingleton.GetMonitorAnchor(FeederApplicationCheckJob.Instance, (long)_applicationCheck.Id, null))
                    .Td(MonitorQuerySingleton.GetMonitorAnchor(ApplicationCheckJob.Instance, "c=" + UrlUtility.UrlEncodeData(_checkName), _checkName))
                    .Td(MonitorQuerySingleton.GetMonitorAnchor(ApplicationCheckJob.Instance, $"c={UrlUtility.UrlEncodeData(_checkName)}|b={UrlUtility.UrlEncodeData(_breakdown)}", string.IsNullOrEmpty(_breakdown) ? "<default>" : _breakdown))
                    .Td(_initialTriggerTime == DateTime.MinValue ? null : DateTimeUtility.GetString(_initialTriggerTime, DateTimeUtility.Format.DateTimeMillisecond))
                    .Td(_lastNotificationTime == DateTime.MinValue ? null : DateTimeUtility.GetString(_lastNotificationTime, DateTimeUtility.Format.DateTimeMillisecond))
                    .Td(CountValues)
                    .Td(_counter)
                    .Td(_totalValue)
                    .TrEnd();
            }

            return html.ToString();
        }

        /// <summary>
        /// Key/value detail view; unlike the pivoted row it shows the raw breakdown name, and it
        /// appends a pivoted table of the observations when any exist.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();

            lock (_lockObject)
            {
                html.TableKeyValueRecord("Feeder-Check-Id", _applicationCheck == null ? null : MonitorQuerySingleton.GetMonitorAnchor(FeederApplicationCheckJob.Instance, (long)_applicationCheck.Id, null));
                html.TableKeyValueRecord("Check-Name", MonitorQuerySingleton.GetMonitorAnchor(ApplicationCheckJob.Instance, "c=" + UrlUtility.UrlEncodeData(_checkName), _checkName));
                html.TableKeyValueRecord("Breakdown-Name", MonitorQuerySingleton.GetMonitorAnchor(ApplicationCheckJob.Instance, $"c={UrlUtility.UrlEncodeData(_checkName)}|b={UrlUtility.UrlEncodeData(_breakdown)}", _breakdown));
                html.TableKeyValueRecord("Initial-Trigger-Time (UTC)", _initialTriggerTime == DateTime.MinValue ? null : DateTimeUtility.GetString(_initialTriggerTime, DateTimeUtility.Format.DateTimeMillisecond));
                html.TableKeyValueRecord("Last-Notification-Time (UTC)", _lastNotificationTime == DateTime.MinValue ? null : DateTimeUtility.GetString(_lastNotificationTime, DateTimeUtility.Format.DateTimeMillisecond));
                html.TableKeyValueRecord("Count-Values", CountValues);
                html.TableKeyValueRecord("Counter", _counter);
                html.TableKeyValueRecord("Total", _totalValue);

                html.TableEnd();

                if (CountValues > 0)
                {
                    html.Hr()
                        .Bold("List Values")
                        .Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listValues));
                }
            }

            return html.ToString();
        }

        public override string GetMonitorFooter(MonitorFormat format)
        {
            return string.Empty;
        }

        /// <summary>
        /// The value is dropped when no definition is available (feeder not loaded yet, or check
        /// gone or inactive). utcNowOverride lets the caller supply the time. Triggers are
        /// evaluated only when the value was accepted, so a full list skips evaluation.
        /// </summary>
        public void Add(double value, DateTime? utcNowOverride = null)
        {
            lock (_lockObject)
            {
                if (!UpdateApplicationCheck())
                    return;

                var utcNow = utcNowOverride ?? DateTime.UtcNow;
                if (AggregateValue(utcNow, value))
                    CheckTriggers(utcNow, true);
            }
        }

        /// <summary>
        /// Only trims old observations after refreshing the definition; it never evaluates triggers
        /// or notifies.
        /// </summary>
        public void Cleanup(DateTime utcNow)
        {
            lock (_lockObject)
            {
                if (UpdateApplicationCheck())
                    CleanOldObservations(utcNow);
            }
        }

        /// <summary>
        /// Returns whether the threshold is crossed. A null job counts as enabled because of the ??
        /// true. Calls not caused by new data come from a path that has not refreshed the
        /// definition yet, and they proceed only when DoCheckOnNoData is set.
        /// </summary>
        public bool CheckTriggers(DateTime utcNow, bool isCalledFromNewData, bool skipSendNotification = false)
        {
            if (!(ApplicationCheckJob.Instance?.IsCheckEnabled(_checkName) ?? true))
                return false;

            var isTriggered = false;
            lock (_lockObject)
            {
                if (!isCalledFromNewData)
                {
                    if (!UpdateApplicationCheck())
                        return false;
                    if (!_applicationCheck.DoCheckOnNoData)
                        return false;
                }

                // Early exits before any state changes: too few values, or, with a minimum
                // history, the oldest observation is not old enough. E.g. minHistoryMinutes 30 at
                // 12:00 needs the oldest timestamp at or before 11:30.
                var minObservations = _applicationCheck.MinObservations;
                var minHistoryMinutes = _applicationCheck.MinHistoryMinutes;

                if (minObservations > _counter)
                    return false;
                var minHistoryTime = DateTime.MinValue;
                if (minHistoryMinutes > 0)
                {
                    minHistoryTime = utcNow.AddMinutes(-minHistoryMinutes);
                    if (_listValues.Count == 0 || _listValues.Last.Value.Timestamp > minHistoryTime)
                        return false;
                }

                var hasImproved = false;
                var triggerFrequencyMinutes = _applicationCheck.CheckTriggerFrequencyMinutes;
                
                //One check every triggerFrequencyMinutes
                if (triggerFrequencyMinutes == 0 || _lastCheckTime == DateTime.MinValue || (utcNow - _lastCheckTime).TotalMinutes >= _applicationCheck.CheckTriggerFrequencyMinutes)
                {
                    // Throttle: with a frequency of 5 and a last check at 12:00, a call at 12:03
                    // skips evaluation and returns false.
                    _lastCheckTime = utcNow;

                    // Trimming can drop the count or history below the minimums, so the
                    // preconditions are checked again below.
                    CleanOldObservations(utcNow);
                    // Captured before IsTriggered can set the trigger time, so it reflects the
                    // state before this evaluation. With DoWaitForImprovement, only the first
                    // crossing after an improvement notifies; otherwise reminders repeat every
                    // ReminderFrequencyMinutes.
                    hasImproved = HasImproved;
                    if (minObservations <= _counter && (minHistoryMinutes == 0 || (_listValues.Count > 0 && _listValues.Last.Value.Timestamp <= minHistoryTime)))
                    {
                        // Counter compares the number of values, Sum the total and Average the
                        // mean; any other data type leaves isTriggered false.
                        switch (_applicationCheck.DataType)
                        {
                            case AvailablePartitionTestReportMetricDataType.Counter:
                                isTriggered = IsTriggered(_counter, utcNow);
                                break;
                            case AvailablePartitionTestReportMetricDataType.Sum:
                                isTriggered = IsTriggered((float)_totalValue, utcNow);
                                break;
                            case AvailablePartitionTestReportMetricDataType.Average:
                                if (_counter > 0)
                                    isTriggered = IsTriggered((float)(_totalValue / _counter), utcNow);
                                break;
                        }
                    }

                    // Manage notification
                    if (isTriggered && !skipSendNotification && (!_applicationCheck.DoWaitForImprovement || hasImproved) && HasEnoughTimeElapsedToNotify(utcNow))
                    {
                        SendNotification(utcNow, false);
                    }
                    else if (!isTriggered)
                    {
                        // An improvement notification goes out only if a trigger was active.
                        // SendNotification then clears the last notification time, so a later
                        // crossing notifies at once.
                        if (!hasImproved && !skipSendNotification)
                        {
                            SendNotification(utcNow, true);
                        }

                        _initialTriggerTime = DateTime.MinValue;
                    }
                }
            }

            return isTriggered;
        }

        /// <summary>
        /// Returns whether a usable definition is held. Nothing is loaded until the feeder job has
        /// finished its first feed, and the definition is reloaded only when the newer of the full
        /// and delta feed times advances.
        /// </summary>
        private bool UpdateApplicationCheck()
        {
            FeederApplicationCheckJob job = FeederApplicationCheckJob.Instance;
            if (job == null || job.IsFirstFeedComplete == false) // Wait for Feeder job to be fully loaded
                return false;

            var lastFullFeedUtc = job.LastFullFeedUtc;
            var lastDeltaFeedUtc = job.LastDeltaFeedUtc;
            var lastFeederTime = lastFullFeedUtc > lastDeltaFeedUtc ? lastFullFeedUtc : lastDeltaFeedUtc;
            if (_lastFeederTime == DateTime.MinValue || _lastFeederTime < lastFeederTime)
            {
                _lastFeederTime = lastFeederTime;
                FeederApplicationCheck applicationCheck = job.GetApplicationCheck(_checkName);
                if (!ObjectUtility.Equals(_applicationCheck, applicationCheck))
                {
                    // A changed definition discards the accumulated data, so values gathered under
                    // the previous settings don't count toward the new one; the first load clears
                    // nothing.
                    if (_applicationCheck != null)
                        Clear();
                    _applicationCheck = applicationCheck;
                }

                if (_applicationCheck != null && !_applicationCheck.IsActive) // Check was disabled after last ApplicationCheckJob run
                    _applicationCheck = null;

                // A missing or inactive check leaves no definition and marks this breakdown for
                // removal.
                if (_applicationCheck == null)
                    _isReadyToBeRemoved = true;
            }

            return _applicationCheck != null;
        }

        /// <summary>
        /// Resets the observations, sums and trigger and check times, but keeps the last
        /// notification time and the definition.
        /// </summary>
        private void Clear()
        {
            _listValues.Clear();
            _counter = 0;
            _totalValue = 0;
            _initialTriggerTime = DateTime.MinValue;
            _lastCheckTime = DateTime.MinValue;
            _isReadyToBeRemoved = false;
        }

        /// <summary>
        /// A value starts a new entry when the list is empty, aggregation is off or the newest
        /// entry is from another minute; otherwise it is folded into the newest entry. It returns
        /// false only when a new entry is needed and 1440 already exist; the value is then dropped
        /// and the sums stay unchanged. Any call clears the removal flag.
        /// </summary>
        private bool AggregateValue(DateTime utcNow, double value)
        {
            bool result = true;

            var count = _listValues.Count;
            var doNewEntry = (count == 0) || (_applicationCheck.DoObservationAggregation == false);
            ApplicationCheckObservation observation = null;
            if (!doNewEntry)
            {
                observation = _listValues.First();
                doNewEntry = !observation.IsSameMinute(utcNow);
            }

            if (doNewEntry)
            {
                result = count < MaxListValues;
                if (result)
                    _listValues.AddFirst(new ApplicationCheckObservation(utcNow, value));
            }
            else
            {
                observation!.Aggregate(value);
            }

            if (result)
            {
                _counter++;
                _totalValue += value;
            }

            _isReadyToBeRemoved = false;
            return result;
        }

        /// <summary>
        /// Drops the oldest observations that fall before the history window or that push the count
        /// over MaxObservations. Whole observations are removed, so the count can end below the
        /// limit; e.g. a limit of 100, counter 103 and an oldest entry holding 5 leave 98.
        /// </summary>
        private void CleanOldObservations(DateTime utcNow)
        {
            if (_listValues.Count > 0)
            {
                var maxHistoryMinutes = _applicationCheck.MaxHistoryMinutes;
                var minHistoryTime = DateTime.MinValue;
                var maxObservations = _applicationCheck.MaxObservations;
                // The cutoff is rounded down to the whole minute: utcNow 12:34:50 with 60 minutes
                // gives 11:34:00.
                if (maxHistoryMinutes > 0)
                {
                    var t = utcNow.Date;
                    t = t.AddHours(utcNow.Hour);
                    minHistoryTime = t.AddMinutes(utcNow.Minute - maxHistoryMinutes);
                }

                // A non-positive limit is replaced by the current count, so only the time window
                // trims.
                if (!(maxObservations > 0))
                    maxObservations = _counter;

                while (true)
                {
                    var obs = _listValues.Last();
                    if (((minHistoryTime != DateTime.MinValue) && (obs.Timestamp < minHistoryTime)) || (_counter > maxObservations))
                    {
                        _counter -= obs.Counter;
                        _totalValue -= obs.Value;
                        _listValues.RemoveLast();

                        if (_listValues.Count == 0)
                            break;
                    }

                    else
                        break; /* from while */
                }
            }

            // Needs a definition; both callers reach here only after UpdateApplicationCheck has
            // returned true.
            if (_listValues.Count == 0 && !_applicationCheck.DoCheckOnNoData)
            {
                _isReadyToBeRemoved = true;
            }
        }

        /// <summary>
        /// Compares the float value with Threshold using the configured operator; an operator
        /// outside these five never triggers. A crossing records the first trigger time. A crossing
        /// with no observations marks the breakdown for removal, unless it is the default breakdown
        /// and DoCheckOnNoData is set.
        /// </summary>
        private bool IsTriggered(float value, DateTime utcNow)
        {
            var result = false;
            switch (_applicationCheck.TriggerOperatorTypeId)
            {
                case AvailableOperatorType.GT:
                    result = value > _applicationCheck.Threshold;
                    break;

                case AvailableOperatorType.GE:
                    result = value >= _applicationCheck.Threshold;
                    break;

                case AvailableOperatorType.LT:
                    result = value < _applicationCheck.Threshold;
                    break;

                case AvailableOperatorType.LE:
                    result = value <= _applicationCheck.Threshold;
                    break;

                case AvailableOperatorType.EQ:
                    result = value == _applicationCheck.Threshold;
                    break;
            }

            if (result)
            {
                if (_initialTriggerTime == DateTime.MinValue)
                    _initialTriggerTime = utcNow;

                if (result && _listValues.Count == 0 && (!IsDefaultBreakdown || !_applicationCheck.DoCheckOnNoData))
                    _isReadyToBeRemoved = true;
            }

            return result;
        }

        /// <summary>
        /// No notification sent yet allows one at once. Otherwise, e.g. with a 60-minute reminder
        /// and the last notification at 12:00, a call at 12:59 is refused and one at 13:00 is
        /// allowed.
        /// </summary>
        private bool HasEnoughTimeElapsedToNotify(DateTime utcNow)
        {
            if (_lastNotificationTime == DateTime.MinValue)
                return true;
            return (utcNow - _lastNotificationTime).TotalMinutes >= _applicationCheck.ReminderFrequencyMinutes;
        }

        /// <summary>
        /// The notification time changes even when no ApplicationCheckJob instance exists to send
        /// the notification.
        /// </summary>
        private void SendNotification(DateTime utcNow, bool isImproved)
        {
            if (isImproved)
                _lastNotificationTime = DateTime.MinValue;
            else
                _lastNotificationTime = utcNow;

            ApplicationCheckJob.Instance?.SendNotification(this, isImproved);
        }
    }
}
