using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections;
using MivoRia.Common.Data;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// ApplicationCheckBreakdown.
    /// </summary> 
    public class ApplicationCheckBreakdown : BaseVersionedData, ICloneable, IEquatable<ApplicationCheckBreakdown>, 
        IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorHeader, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, 
        IRandomize
    {
        /// <summary>
        /// Specifies the current version value.
        /// </summary>
        public const byte CurrentVersionValue = 1;    
        /// <summary>
        /// Specifies the class name value.
        /// </summary>
        public const string ClassName = "ApplicationCheckBreakdown";
        /// <summary>
        /// Specifies the randomize version key value.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";   
        /// <summary>
        /// Specifies the randomize breakdown key value.
        /// </summary>
        public const string RandomizeBreakdownKey = ClassName + ".Breakdown";
        /// <summary>
        /// Specifies the randomize count values key value.
        /// </summary>
        public const string RandomizeCountValuesKey = ClassName + ".CountValues";
        /// <summary>
        /// Specifies the randomize initial trigger time key value.
        /// </summary>
        public const string RandomizeInitialTriggerTimeKey = ClassName + ".InitialTriggerTime";
        /// <summary>
        /// Specifies the randomize last notification time key value.
        /// </summary>
        public const string RandomizeLastNotificationTimeKey = ClassName + ".LastNotificationTime";

        /// <summary>
        /// Specifies the max list values value.
        /// </summary> 
        private const int MaxListValues = 1440;                                     // per Minute for 24 hours

        /// <summary>
        /// Specifies the initial trigger time value.
        /// </summary>
        private DateTime _initialTriggerTime;
        /// <summary>
        /// Specifies the last notification time value.
        /// </summary>
        private DateTime _lastNotificationTime;
        /// <summary>
        /// Specifies the list values value.
        /// </summary>
        private LinkedList<ApplicationCheckObservation> _listValues;                // newest values are in the front

        /// <summary>
        /// Specifies the breakdown value.
        /// </summary>
        private string _breakdown;
        /// <summary>
        /// Specifies the is ready to be removed value.
        /// </summary>
        private bool _isReadyToBeRemoved;   //don't track for saving
        /// <summary>
        /// Specifies the last check time value.
        /// </summary>
        private DateTime _lastCheckTime;
        /// <summary>
        /// Specifies the last feeder time value.
        /// </summary>
        private DateTime _lastFeederTime;

        /// <summary>
        /// Specifies the application check value.
        /// </summary>
        private FeederApplicationCheck _applicationCheck;
        /// <summary>
        /// Specifies the counter value.
        /// </summary>
        private int _counter;
        /// <summary>
        /// Specifies the total value value.
        /// </summary>
        private double _totalValue;

        /// <summary>
        /// Specifies the check name value.
        /// </summary>
        private string _checkName;                           

        /// <summary>
        /// Gets a value indicating whether has improved.
        /// </summary>
        public bool HasImproved
        {
            get
            {
                // True while no trigger is in progress; IsTriggered sets the time and a cleared
                // trigger resets it.
                return _initialTriggerTime == DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is default breakdown.
        /// </summary>
        public bool IsDefaultBreakdown
        {
            get
            {
                return string.IsNullOrEmpty(_breakdown);
            }
        }

        /// <summary>
        /// Gets a value indicating whether is ready to be removed.
        /// </summary>
        public bool IsReadyToBeRemoved
        {
            get
            {
                return _isReadyToBeRemoved;
            }
        }

        /// <summary>
        /// Gets the initial trigger time.
        /// </summary>
        /// <returns>The initial trigger time.</returns>
        public DateTime InitialTriggerTime
        {
            get
            {
                return _initialTriggerTime;
            }
        }

        /// <summary>
        /// Gets the average.
        /// </summary>
        /// <returns>The average.</returns>
        public double Average
        {
            get
            {
                if (_counter > 0)
                {
                    return _totalValue / _counter;
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Gets the total value.
        /// </summary>
        /// <returns>The total value.</returns>
        public double TotalValue
        {
            get
            {
                return _totalValue;
            }
        }

        /// <summary>
        /// Gets the feeder application check.
        /// </summary>
        /// <returns>The feeder application check.</returns>
        public FeederApplicationCheck FeederApplicationCheck
        {
            get
            {
                return _applicationCheck;
            }
        }

        /// <summary>
        /// Gets the counter.
        /// </summary>
        /// <returns>The counter.</returns>
        public int Counter
        {
            get
            {
                return _counter;
            }
        }

        /// <summary>
        /// Gets the failures.
        /// </summary>
        /// <returns>The failures.</returns>
        public int Failures
        {
            get
            {
                // Assumes each sample is 1 for success and 0 for failure, so the sum counts
                // successes; for other values this has no meaning.
                return _counter - (int)_totalValue;
            }
        }

        /// <summary>
        /// Gets the count values.
        /// </summary>
        /// <returns>The count values.</returns>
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

        /// <summary>
        /// Gets the breakdown name.
        /// </summary>
        /// <returns>The breakdown name.</returns>
        public string BreakdownName
        {
            get
            {
                return _breakdown ?? string.Empty;
            }
            private set
            {
                // Longer names are cut to 255 characters rather than rejected.
                ConfigParameter.SetMember(ref _breakdown, value, 255, RandomizeBreakdownKey, ConfigParameter.SetMemberOptions.Truncate);
            }
        }

        public string CheckName
        {
            get
            {
                return _checkName;
            }
            internal set
            {
                _checkName = value;
            }
        }

        /// <summary>
        /// Gets the current version.
        /// </summary>
        /// <returns>The current version.</returns>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ApplicationCheckBreakdown"/> .
        /// </summary>
        public ApplicationCheckBreakdown()
            : this(null, null)
        {
        }

        private object _lockObject = new object();
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationCheckBreakdown"/> class.
        /// </summary>
        /// <param name="checkName">The check name.</param>
        /// <param name="breakdown">The breakdown.</param>
        public ApplicationCheckBreakdown(string checkName, string breakdown)
        {
            _checkName = checkName;
            BreakdownName = breakdown;
            //do not make a local copy instead of _listValues since that would take substantinal more memory
            _listValues = new LinkedList<ApplicationCheckObservation>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationCheckBreakdown"/> class.
        /// </summary>
        /// <param name="other">The other.</param>
        public ApplicationCheckBreakdown(ApplicationCheckBreakdown other)
        {
            _breakdown = other._breakdown;
            _initialTriggerTime = other._initialTriggerTime;
            _listValues = new LinkedList<ApplicationCheckObservation>(other._listValues.Select(observation => new ApplicationCheckObservation(observation)));
            _lastNotificationTime = other._lastNotificationTime;
            _isReadyToBeRemoved = other._isReadyToBeRemoved;
            _lastCheckTime = other._lastCheckTime;
            // The check definition is shared, not copied. _lastFeederTime is not copied, so the
            // clone reloads the definition on its next update.
            _applicationCheck = other._applicationCheck;
            _counter = other._counter;
            _totalValue = other._totalValue;
            _checkName = other._checkName;
        }

        /// <summary>
        /// Randomize version
        /// 
        /// Gets the version parameters.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>IDictionary&lt;String, RandomizeParameter&gt;.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            return new ApplicationCheckBreakdown(this);
        }

        /// <summary>
        /// Helper for Write
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            BinaryFileUtility.WriteVarString1(writer, _breakdown);
            lock (_lockObject)
            {
                BinaryFileUtility.WriteDateTime(writer, _initialTriggerTime);
                BinaryFileUtility.WriteDateTime(writer, _lastNotificationTime);
                // The list, timestamps and counters change under this lock in Add and Cleanup, so
                // they are written as one consistent snapshot.
                BinaryFileUtility.WriteCollection2(writer, _listValues);
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Helper for Read
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Clear runs after base.Read so the stream and the version read from it stay in step,
            // and before the fields so counts from earlier data don't accumulate.
            Clear();

            BinaryFileUtility.ReadVarString1(reader, ref _breakdown);
            BinaryFileUtility.ReadDateTime(reader, ref _initialTriggerTime);
            BinaryFileUtility.ReadDateTime(reader, ref _lastNotificationTime);
            BinaryFileUtility.ReadCollection2<ApplicationCheckObservation>(reader, _listValues);
            BinaryFileUtility.ReadEndOfRecord(reader);

            // Counter and total are not stored; they are rebuilt from the observations, so they
            // always match the loaded list.
            foreach (ApplicationCheckObservation observation in _listValues)
            {
                //recalc total values
                int counter = observation.Counter;
                double value = observation.Value;

                _counter += counter;
                _totalValue += value;
            }
        }

        /// <summary>
        /// Equalses
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>True or False.</returns>
        public bool Equals(ApplicationCheckBreakdown other)
        {
            // Counter and total are not compared, since Read rebuilds them from the list.
            bool isEquals = base.Equals(other) &&
                   string.Equals(_breakdown, other._breakdown) &&
                   _initialTriggerTime.Equals(other._initialTriggerTime) &&
                   _lastNotificationTime.Equals(other._lastNotificationTime) &&
                   CountValues.Equals(other.CountValues);


            if (isEquals)
            {
                IEnumerator<ApplicationCheckObservation> otherEnumerator = other._listValues.GetEnumerator();
                foreach (ApplicationCheckObservation item in _listValues)
                {
                    if (!otherEnumerator.MoveNext())
                    {
                        isEquals = false;
                    }
                    else
                    {
                        isEquals = item.Equals(otherEnumerator.Current);
                    }

                    if (!isEquals)
                    {
                        return false;
                    }
                }
            }

            return isEquals;
        }

        /// <summary>
        /// Randomizes the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = parameters.RandomByte(RandomizeVersion);                                          // Order
            BreakdownName = parameters.RandomString(RandomizeBreakdown);                                // 1
            _initialTriggerTime = parameters.RandomDateTime(RandomizeInitialTriggerTime);               // 2
            _lastNotificationTime = parameters.RandomDateTime(RandomizeLastNotificationTime);           // 3

            List<ApplicationCheckObservation> list = null;
            // AggregateValue needs _applicationCheck, so the random check object must be set
            // before the loop below, not after this call.
            RandomizeUtility.RandomizeList(ref list, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountValues), true);             // 4
            int count = (list == null ? 0 : list.Count);
            if (count > 1)
            {
                // Sorting puts the oldest first; AggregateValue adds each to the front, so the
                // newest ends at the head as the list expects.
                list.Sort();        //put it in the proper order
            }

            if (_applicationCheck == null)
            {
                _applicationCheck = parameters.RandomizeObject<FeederApplicationCheck>();       // 5
            }

            for (int i = 0; i < count; i++)
            {
                var item = list[i];
                AggregateValue(item.Timestamp, item.Value);
            }
        }

        /// <summary>
        /// Gets the monitor header pivoted.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>The monitor header pivoted.</returns>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer
               .Table()
                   .Tr()
                       .Th("Feeder-Check-Id")
                       .Th("Check-Name")
                       .Th("Breakdown-Name")
                       .Th("Initial-Trigger-Time (UTC)")
                       .Th("Last-Notification-Time (UTC)")
                       .Th("Count-Values")
                       .Th("Counter")
                       .Th("Total")
                   .TrEnd();

            return writer.ToString();
        }

        /// <summary>
        /// Gets the monitor content pivoted.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>The monitor content pivoted.</returns>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            lock (_lockObject)
            {
                writer.Tr()
                        .Td(_applicationCheck == null ? null : MonitorQuerySingleton.GetMonitorAnchor(FeederApplicationCheckJob.Instance, _applicationCheck.Id))
                        .Td(MonitorQuerySingleton.GetMonitorAnchor(ApplicationCheckJob.Instance, "c=" + UrlUtility.UrlEncodeData(_checkName), _checkName))
                        .Td(MonitorQuerySingleton.GetMonitorAnchor(ApplicationCheckJob.Instance,
                            "c=" + UrlUtility.UrlEncodeData(_checkName) + "|b=" + UrlUtility.UrlEncodeData(_breakdown),
                            string.IsNullOrEmpty(_breakdown) ? "<default>" : _breakdown))
                        .Td(_initialTriggerTime == DateTime.MinValue ? null : _initialTriggerTime.GetString(DateTimeUtility.Format.DashesMillisecondsInvariant))
                        .Td(_lastNotificationTime == DateTime.MinValue ? null : _lastNotificationTime.GetString(DateTimeUtility.Format.DashesMillisecondsInvariant))
                        .Td(CountValues)
                        .Td(_counter)
                        .Td(_totalValue)
                    .TrEnd();
            }

            return writer.ToString();
        }

        /// <summary>
        /// Gets the monitor content.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>The monitor content.</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            lock(_lockObject)
            { 
                writer
                    .TableKeyValueRecord("Feeder-Check-Id", _applicationCheck == null ? null : MonitorQuerySingleton.GetMonitorAnchor(FeederApplicationCheckJob.Instance, _applicationCheck.Id))
                    .TableKeyValueRecord("Check-Name", MonitorQuerySingleton.GetMonitorAnchor(ApplicationCheckJob.Instance, "c=" + UrlUtility.UrlEncodeData(_checkName), _checkName))
                    .TableKeyValueRecord("Breakdown-Name", MonitorQuerySingleton.GetMonitorAnchor(ApplicationCheckJob.Instance,
                        "c=" + UrlUtility.UrlEncodeData(_checkName) + "|b=" + UrlUtility.UrlEncodeData(_breakdown),
                        _breakdown))
                    .TableKeyValueRecord("Initial-Trigger-Time (UTC)", _initialTriggerTime == DateTime.MinValue ? null : _initialTriggerTime.GetString(DateTimeUtility.Format.DashesMillisecondsInvariant))
                    .TableKeyValueRecord("Last-Notification-Time (UTC)", _lastNotificationTime == DateTime.MinValue ? null : _lastNotificationTime.GetString(DateTimeUtility.Format.DashesMillisecondsInvariant))
                    .TableKeyValueRecord("Count-Values", CountValues)
                    .TableKeyValueRecord("Counter", _counter)
                    .TableKeyValueRecord("Total", _totalValue)
                .TableEnd();

                if (CountValues > 0)
                {
                    writer
                        .Hr()
                        .Bold("List Values")
                            .Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listValues));
                }
            }

            return writer.ToString();
        }

        /// <summary>
        /// Gets the monitor footer.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>The monitor footer.</returns>
        public override string GetMonitorFooter(MonitorFormat format)
        {
            return string.Empty;
        }

        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="utcNowOverride">The UTC now override.</param>
        public void Add(double value, DateTime? utcNowOverride = null)
        {
            lock (_lockObject)
            {
                if (!UpdateApplicationCheck())
                {
                    return;
                }

                DateTime utcNow = utcNowOverride ?? DateTime.UtcNow;

                if (AggregateValue(utcNow, value))
                {
                    CheckTriggers(utcNow, true);
                }
            }
        }

        /// <summary>
        /// Cleanups the specified UTC now.
        /// </summary>
        /// <param name="utcNow">The UTC now.</param>
        public void Cleanup(DateTime utcNow)
        {
            lock (_lockObject)
            {
                if (UpdateApplicationCheck())
                {
                    CleanOldObservations(utcNow);
                }
            }
        }

        /// <summary>
        /// Checks the triggers.
        /// </summary>
        /// <param name="utcNow">The UTC now.</param>
        /// <param name="isCalledFromNewData">if set to <c>true</c> [is called from new data].</param>
        /// <param name="skipSendNotification">if set to <c>true</c> [skip send notification].</param>
        /// <returns>True or False.</returns>
        public bool CheckTriggers(DateTime utcNow, bool isCalledFromNewData, bool skipSendNotification = false)
        {
            // Runs outside the lock; a missing job counts as enabled.
            if (ApplicationCheckJob.Instance?.IsCheckEnabled(_checkName) == false)
            {
                return false;
            }

            bool isTriggered = false;
            lock (_lockObject)
            {
                if (!isCalledFromNewData)
                {
                    if (!UpdateApplicationCheck())
                    {
                        return false;
                    }

                    if (!_applicationCheck.DoCheckOnNoData)
                    {
                        return false;
                    }
                }

                int minObservations = _applicationCheck.MinObservations;
                int minHistoryMinutes = _applicationCheck.MinHistoryMinutes;
                // These early returns happen before the frequency gate, so _lastCheckTime is left
                // unchanged and no notification is sent while data is still too thin.
                if (minObservations > _counter)
                {
                    return false;
                }

                DateTime utcMin = DateTime.MinValue;
                if (minHistoryMinutes > 0)
                {
                    utcMin = utcNow.AddMinutes(-minHistoryMinutes);
                    // Enough history means the oldest observation, at the tail, is at least
                    // minHistoryMinutes old; with 30 minutes and utcNow 12:00, the tail must be at
                    // or before 11:30.
                    if (_listValues.Count == 0 || _listValues.Last.Value.Timestamp > utcMin)
                    {
                        return false;
                    }
                }

                bool hasImproved = false;

                int checkTriggerFrequencyMinutes = _applicationCheck.CheckTriggerFrequencyMinutes;
                // A frequency of zero checks on every call; otherwise checks are spaced at least
                // that many minutes apart, measured from the last check that passed this gate.
                if (checkTriggerFrequencyMinutes == 0 || _lastCheckTime == DateTime.MinValue || (utcNow - _lastCheckTime).TotalMinutes >= _applicationCheck.CheckTriggerFrequencyMinutes)
                {
                    _lastCheckTime = utcNow;
                    // Old observations are dropped before the sums are tested, so the trigger sees
                    // only the retained window. Cleaning can lower _counter, hence the repeated
                    // minObservations test below.
                    CleanOldObservations(utcNow);
                    // Read before IsTriggered can set _initialTriggerTime, so it reports whether
                    // the breakdown was clear before this check.
                    hasImproved = HasImproved;

                    if (minObservations <= _counter)
                    {
                        if (minHistoryMinutes == 0 || (_listValues.Count > 0 && _listValues.Last.Value.Timestamp <= utcMin))
                        {

                            switch (_applicationCheck.DataType)
                            {
                                case AvailablePartitionTestReportMetricDataType.Count:
                                    // The Count data type compares the raw sample count, not a
                                    // value sum.
                                    isTriggered = IsTriggered(_counter, utcNow);
                                    break;
                                case AvailablePartitionTestReportMetricDataType.Average:
                                    // Average with no samples leaves isTriggered false, which
                                    // takes the recovery branch below.
                                    if (_counter > 0)
                                    {
                                        isTriggered = IsTriggered((float)(_totalValue / _counter), utcNow);
                                    }
                                    break;
                                case AvailablePartitionTestReportMetricDataType.Sum:
                                    isTriggered = IsTriggered((float)_totalValue, utcNow);
                                    break;
                            }
                        }
                    }

                    // With DoWaitForImprovement set, an alert goes out only on the first trigger
                    // after a clear state; later reminders are suppressed. Otherwise reminders
                    // repeat every ReminderFrequencyMinutes.
                    if (isTriggered && !skipSendNotification && (!_applicationCheck.DoWaitForImprovement || hasImproved) && HasEnoughTimeElapsedToNotify(utcNow))
                    {
                        SendNotification(utcNow, false);
                    }
                    else if (!isTriggered)
                    {
                        // A recovery notice is sent only when the breakdown had been triggered
                        // before this check; resetting _initialTriggerTime then marks it as clear.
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
        /// Updates the application check.
        /// </summary>
        /// <returns>True or False.</returns>
        private bool UpdateApplicationCheck()
        {
            FeederApplicationCheckJob j = FeederApplicationCheckJob.Instance;
            if (j == null || !j.IsFirstFeedComplete)
            {
                return false;
            }

            DateTime lastFullFeed = j.LastFullFeedUtc;
            DateTime lastDeltaFeed = j.LastDeltaFeedUtc;

            DateTime lastFeederTime = lastFullFeed > lastDeltaFeed ? lastFullFeed : lastDeltaFeed;
            // The check definition is reloaded only when the feeder has produced a newer full or
            // delta feed than the one last seen.
            if (_lastFeederTime == DateTime.MinValue || _lastFeederTime < lastFeederTime)
            {
                _lastFeederTime = lastFeederTime;

                FeederApplicationCheck localApplicationCheck = j.GetApplicationCheck(_checkName);
                if (!ObjectUtility.Equals(_applicationCheck, localApplicationCheck))
                {
                    // When the definition changes, the gathered data is dropped, as it was
                    // collected under the old settings. A first assignment from null keeps data
                    // already present, for example data loaded by Read.
                    if (_applicationCheck != null)
                    {
                        Clear();
                    }

                    _applicationCheck = localApplicationCheck;
                }

                // An inactive check is handled like a missing one, so the breakdown is flagged for
                // removal and later calls do nothing.
                if (_applicationCheck != null && !_applicationCheck.IsActive)
                {
                    _applicationCheck = null;
                }

                if (_applicationCheck == null)
                {
                    _isReadyToBeRemoved = true;
                }
            }
            return _applicationCheck != null;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        private void Clear()
        {
            _listValues.Clear();
            _counter = 0;
            _totalValue = 0.0;
            _initialTriggerTime = DateTime.MinValue;
            _lastCheckTime = DateTime.MinValue;
            _isReadyToBeRemoved = false;
        }

        /// <summary>
        /// Aggregates the value.
        /// </summary>
        /// <param name="utcNow">The UTC now.</param>
        /// <param name="value">The value.</param>
        /// <returns>True or False.</returns>
        private bool AggregateValue(DateTime utcNow, double value)
        {
            bool updateCounterData = true;
            int countValues = _listValues.Count;
            // A new observation is started when the list is empty, when aggregation is off, or
            // when the newest observation is from another minute; otherwise the value merges into
            // the head.
            bool addObservation = countValues == 0 || !_applicationCheck.DoObservationAggregation;
            ApplicationCheckObservation observation = null;
            if (!addObservation)
            {
                observation = _listValues.First();
                addObservation = !observation.IsSameMinute(utcNow);
            }

            if (addObservation)
            {
                // Once 1440 observations are stored, a value that needs a new observation is
                // dropped entirely and false is returned, so Add then skips trigger checking.
                // Values merged into the current minute still count.
                updateCounterData = countValues < MaxListValues;

                if (updateCounterData)
                {
                    _listValues.AddFirst(new ApplicationCheckObservation(utcNow, value));
                }
            }
            else
            {
                // The merged value still adds to _counter and _totalValue below, so _counter
                // counts raw samples, not observations.
                observation.Aggregate(value);
            }

            if (updateCounterData)
            {
                _counter++;
                _totalValue += value;
            }

            // Any accepted or merged value cancels an earlier removal flag, since the breakdown is
            // receiving data again.
            _isReadyToBeRemoved = false;
            return updateCounterData;
        }

        /// <summary>
        /// Cleans the old observations.
        /// </summary>
        /// <param name="utcNow">The UTC now.</param>
        private void CleanOldObservations(DateTime utcNow)
        {
            if (_listValues.Count > 0)
            {
                int maxHistoryMinutes = _applicationCheck.MaxHistoryMinutes;
                DateTime utcMin = DateTime.MinValue;
                int maxObservations = _applicationCheck.MaxObservations;
                if (maxHistoryMinutes > 0)
                {
                    // The cutoff is truncated to the whole minute before subtracting, so with
                    // maxHistoryMinutes 60 and utcNow 10:37:42 it is 09:37:00, and an observation
                    // at 09:37:10 is kept.
                    utcMin = utcNow.Date.AddHours(utcNow.Hour).AddMinutes(utcNow.Minute - maxHistoryMinutes);
                }

                // A zero or negative limit is replaced by the current counter, which turns the
                // count test off and leaves only the age test.
                if (maxObservations <= 0)
                {
                    maxObservations = _counter;
                }

                while (true)
                {
                    ApplicationCheckObservation last = _listValues.Last();
                    // && binds tighter than ||, so this reads as (age cutoff set and oldest too
                    // old) or (count over limit). Removal always starts at the tail, which holds
                    // the oldest observation.
                    if (utcMin != DateTime.MinValue && last.Timestamp < utcMin || _counter > maxObservations)
                    {
                        // Counter and total drop by the removed observation's own counter and
                        // value, so with aggregation one removal can take away several raw
                        // samples.
                        _counter -= last.Counter;
                        _totalValue -= last.Value;
                        _listValues.RemoveLast();
                        if (_listValues.Count == 0)
                        {
                            break;
                        }
                        continue;
                    }

                    break;
                }
            }

            // Reaches _applicationCheck without a null test, so every caller must first get true
            // from UpdateApplicationCheck or otherwise hold a non-null check.
            if (_listValues.Count == 0 && !_applicationCheck.DoCheckOnNoData)
            {
                _isReadyToBeRemoved = true;
            }
        }

        /// <summary>
        /// Determines whether the specified value is triggered.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="utcNow">The UTC now.</param>
        /// <returns>True or False.</returns>
        private bool IsTriggered(float value, DateTime utcNow)
        {
            bool isTriggered = false;
            switch (_applicationCheck.TriggerOperatorTypeId)
            {
                case AvailableOperatorType.GreaterThan:
                    isTriggered = value > _applicationCheck.Threshold;
                    break;
                case AvailableOperatorType.GreaterThanOrEqual:
                    isTriggered = value >= _applicationCheck.Threshold;
                    break;
                case AvailableOperatorType.LessThan:
                    isTriggered = value < _applicationCheck.Threshold;
                    break;
                case AvailableOperatorType.LessThanOrEqual:
                    isTriggered = value <= _applicationCheck.Threshold;
                    break;
                case AvailableOperatorType.Equal:
                    // Exact float equality; the threshold must match the float-cast value exactly.
                    isTriggered = value == _applicationCheck.Threshold;
                    break;
            }

            if (isTriggered)
            {
                if (_initialTriggerTime == DateTime.MinValue)
                {
                    _initialTriggerTime = utcNow;
                }

                // A triggered breakdown with no observations is flagged for removal, except the
                // default breakdown when DoCheckOnNoData is set, which stays so it can keep
                // reporting no data.
                if (isTriggered && _listValues.Count == 0)
                {
                    if (!IsDefaultBreakdown || !_applicationCheck.DoCheckOnNoData)
                    {
                        _isReadyToBeRemoved = true;
                    }
                }
            }

            return isTriggered;
        }

        /// <summary>
        /// Determines whether [has enough time elapsed to notify] [the specified UTC now].
        /// </summary>
        /// <param name="utcNow">The UTC now.</param>
        /// <returns>True or False.</returns>
        private bool HasEnoughTimeElapsedToNotify(DateTime utcNow)
        {
            if (_lastNotificationTime == DateTime.MinValue)
            {
                return true;
            }

            return ((utcNow - _lastNotificationTime).TotalMinutes >= _applicationCheck.ReminderFrequencyMinutes);
        }

        /// <summary>
        /// Sends the notification.
        /// </summary>
        /// <param name="utcNow">The UTC now.</param>
        /// <param name="isImproved">if set to <c>true</c> [is improved].</param>
        private void SendNotification(DateTime utcNow, bool isImproved)
        {
            if (isImproved)
            {
                // A recovery resets the time, so the next alert after it is sent at once without
                // waiting for the reminder interval.
                _lastNotificationTime = DateTime.MinValue;
            }
            else
            {
                _lastNotificationTime = utcNow;
            }

            ApplicationCheckJob.Instance?.SendNotification(this, isImproved);
        }

        /// <summary>
        /// Specifies the randomize version value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });

        /// <summary>
        /// Specifies the randomize breakdown value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBreakdown = new EnglishStringRandomizeParameter(RandomizeBreakdownKey, 0, 10);

        /// <summary>
        /// Specifies the randomize count values value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountValues = new RandomizeParameter(RandomizeCountValuesKey, 0L, 10L);

        /// <summary>
        /// Specifies the randomize initial trigger time value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeInitialTriggerTime = new RandomizeParameter(RandomizeInitialTriggerTimeKey, 1L, 100L);

        /// <summary>
        /// Specifies the randomize last notification time value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeLastNotificationTime = new RandomizeParameter(RandomizeLastNotificationTimeKey, 1L, 100L);
    }
}
