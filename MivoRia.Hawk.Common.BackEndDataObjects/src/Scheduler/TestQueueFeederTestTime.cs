/*
 * Holds one scheduled run of a test: its report window, expected and actual run times, response
 * time, and the machines that sent the request and took the response. DateTime.MinValue marks a
 * time not reached and 0 an unset machine. These fields define the state: awaiting request once an
 * expected time exists and no actual time, and awaiting response once an actual time exists and no
 * response time. SetActualTime, CheckResponseTimeTooLong and SetResponseTime move the run along,
 * with a private record of a too-long response that lets a late answer still be accepted after a
 * reset. Version and the six core fields are written in a fixed order to binary and to a JSON
 * array; the too-long tracking is not written.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using System.Diagnostics.CodeAnalysis;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1036")]
    public class TestQueueFeederTestTime
        : BaseVersionedData
        , IBinaryReaderWriterNoEndOfRecord
        , IComparable<TestQueueFeederTestTime>
        , IEquatable<TestQueueFeederTestTime>
        , IJsonReaderWriterInherited
        , IRandomize
    {
        public const byte CurrentVersionValue = 1;

        public const string ClassName = "TestQueueFeederTestTime";

        /// <summary>
        /// Element count of the JSON array: the version plus the six core fields. Read validates
        /// against JsonSize, which subclasses may enlarge.
        /// </summary>
        private const int JsonSizeV1 = 7;

        public const string RandomizeVersionKey = ClassName + ".Version";

        [SuppressMessage("Microsoft.Naming", "CA1702")]
        public const string RandomizeActualRunTimeKey = ClassName + ".ActualRunTime";

        [SuppressMessage("Microsoft.Naming", "CA1702")]
        public const string RandomizeExpectedRunTimeKey = ClassName + ".ExpectedRunTime";

        public const string RandomizeMachineIdKey = ClassName + ".MachineId";

        public const string RandomizeReportWindowTimeKey = ClassName + ".ReportWindowTime";

        public const string RandomizeResponseTimeKey = ClassName + ".ResponseTime";

        private static readonly RandomizeParameter RandomizeVersion =
                new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeActualRunTime =
                new RandomizeParameter(RandomizeActualRunTimeKey, 1, 100);

        private static readonly RandomizeParameter RandomizeExpectedRunTime =
                new RandomizeParameter(RandomizeExpectedRunTimeKey, 1, 100);

        private static readonly RandomizeParameter RandomizeMachineId =
                new RandomizeParameter(RandomizeMachineIdKey, 1, 10);

        private static readonly RandomizeParameter RandomizeReportWindowTime =
                new RandomizeParameter(RandomizeReportWindowTimeKey, 1, 100);

        private static readonly RandomizeParameter RandomizeResponseTime =
                new RandomizeParameter(RandomizeResponseTimeKey, 1, 100);

        private DateTime _actualRuntime;
        private DateTime _expectedRuntime;
        private DateTime _reportWindowTime;
        private DateTime _responseTime;
        private int _machineIdRequest;
        private int _machineIdResponse;
        /// <summary>
        /// Result of the most recent CheckResponseTimeTooLong call; every call overwrites it, and
        /// it is false whenever the run was not awaiting a response at that moment.
        /// </summary>
        private bool _hasResponseTimeTakenTooLongAlready;
        /// <summary>
        /// Actual runtime saved when a response was judged too long. It is never cleared here, so
        /// it survives ResetActualTime, lets SetResponseTime restore the actual time, and keeps
        /// DidResponseTimeTakeTooLong true.
        /// </summary>
        private DateTime _actualRuntimeFromResponseTimeTakenTooLongAlready;

        /// <summary>
        /// Becomes true again after ResetActualTime when an expected runtime is set.
        /// </summary>
        public bool IsAwaitingRequest
        {
            get { return (DateTime.MinValue != _expectedRuntime && DateTime.MinValue == _actualRuntime); }
        }

        /// <summary>
        /// A run that already has a response time is no longer awaiting one, so a second
        /// SetResponseTime is accepted only through the too-long path.
        /// </summary>
        public bool IsAwaitingResponse
        {
            get { return (DateTime.MinValue != _actualRuntime && DateTime.MinValue == _responseTime); }
        }

        public DateTime ActualRuntime
        {
            get { return _actualRuntime; }
            set { _actualRuntime = value; }
        }

        public DateTime ExpectedRuntime
        {
            get { return _expectedRuntime; }
            set { _expectedRuntime = value; }
        }

        public DateTime ReportWindowTime
        {
            get { return _reportWindowTime; }
            set { _reportWindowTime = value; }
        }

        public DateTime ResponseTime
        {
            get { return _responseTime; }
            set { _responseTime = value; }
        }

        public int MachineIdRequest
        {
            get { return _machineIdRequest; }
            set { _machineIdRequest = value; }
        }

        public int MachineIdResponse
        {
            get { return _machineIdResponse; }
            set { _machineIdResponse = value; }
        }

        public bool DidResponseTimeTakeTooLong
        { get { return DateTime.MinValue != _actualRuntimeFromResponseTimeTakenTooLongAlready; } }

        public bool HasResponseTimeTakenTooLongAlready
        { get { return _hasResponseTimeTakenTooLongAlready; } }

        /// <summary>
        /// Set by CheckResponseTimeTooLong or SetResponseTime and never reset to false by either.
        /// The copy constructor leaves it false, and it is not serialized.
        /// </summary>
        public bool HasResponseTimeTakenLongEnoughToPotentiallyPreventRetries
        { get; private set; }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize
        { get { return JsonSizeV1; } }

        public TestQueueFeederTestTime()
            : base()
        {
        }

        /// <summary>
        /// Actual and response times stay MinValue, so the run awaits a request as soon as
        /// expectedRuntime is set.
        /// </summary>
        public TestQueueFeederTestTime(DateTime reportWindowTime, DateTime expectedRuntime)
            : this()
        {
            _reportWindowTime = reportWindowTime;
            _expectedRuntime = expectedRuntime;
        }

        /// <summary>
        /// Copies the base data and the six core fields; the too-long tracking starts cleared in
        /// the copy.
        /// </summary>
        public TestQueueFeederTestTime(TestQueueFeederTestTime copyFrom)
            : base(copyFrom)
        {
            _actualRuntime = copyFrom._actualRuntime;
            _expectedRuntime = copyFrom._expectedRuntime;
            _machineIdRequest = copyFrom._machineIdRequest;
            _machineIdResponse = copyFrom._machineIdResponse;
            _reportWindowTime = copyFrom._reportWindowTime;
            _responseTime = copyFrom._responseTime;
        }

        // Static methods
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters,
                CurrentVersionValue, RandomizeVersionKey);
        }

        //
        // Comparisons
        public int CompareTo(TestQueueFeederTestTime other)
        {
            bool isPrimaryOffLoadThis = (0 < _machineIdRequest);
            bool isPrimaryOffLoadOther = (0 < other._machineIdRequest);
            // false sorts before true, so runs with no requesting machine come first: A (machine
            // 0, expected 10:00) precedes B (machine 3, expected 09:00).
            int cmp = isPrimaryOffLoadThis.CompareTo(isPrimaryOffLoadOther);
            if (0 == cmp)
            {
                // Within the same group, set expected runtimes ascend and unset ones go last; two
                // unset runtimes compare equal.
                if (DateTime.MinValue != _expectedRuntime)
                {
                    if (DateTime.MinValue != other._expectedRuntime)
                    {
                        cmp = _expectedRuntime.CompareTo(other._expectedRuntime);
                    }
                    else
                    {
                        cmp = -1; // lower (this instance) first
                    }
                }
                else
                {
                    if (DateTime.MinValue != other._expectedRuntime)
                    {
                        cmp = 1; // greater (other instance) first
                    }
                }
            }
            return cmp;
        }

        // IBinaryWriterReader
        public override void Write(System.IO.BinaryWriter writer)
        {
            // The end-of-record marker is appended after the fields, and Read consumes it, so the
            // two must be used as a pair.
            WriteNoEndOfRecord(writer);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public virtual void WriteNoEndOfRecord(System.IO.BinaryWriter writer)
        {
            // Field order here must match ReadNoEndOfRecord exactly: base data, window, expected,
            // actual, response, then the two machine ids.
            base.Write(writer);
            BinaryFileUtility.WriteDateTime(writer, _reportWindowTime);
            BinaryFileUtility.WriteDateTime(writer, _expectedRuntime);
            BinaryFileUtility.WriteDateTime(writer, _actualRuntime);
            BinaryFileUtility.WriteDateTime(writer, _responseTime);
            writer.Write(_machineIdRequest);
            writer.Write(_machineIdResponse);
        }

        public override void Read(System.IO.BinaryReader reader)
        {
            ReadNoEndOfRecord(reader);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public virtual void ReadNoEndOfRecord(System.IO.BinaryReader reader)
        {
            // Reads in the order WriteNoEndOfRecord wrote; any change to one needs the same change
            // to the other.
            base.Read(reader);
            BinaryFileUtility.ReadDateTime(reader, ref _reportWindowTime);
            BinaryFileUtility.ReadDateTime(reader, ref _expectedRuntime);
            BinaryFileUtility.ReadDateTime(reader, ref _actualRuntime);
            BinaryFileUtility.ReadDateTime(reader, ref _responseTime);
            _machineIdRequest = reader.ReadInt32();
            _machineIdResponse = reader.ReadInt32();
        }

        // Json
        public virtual void Write(out JsonObject writer)
        {
            // Element order matches Read(JsonObject, ref int): version first, then the same order
            // as the binary layout.
            IList<JsonObject> listJson = new List<JsonObject>(this.JsonSize);
            listJson.Add(new JsonObject(Version));
            listJson.Add(new JsonObject(_reportWindowTime));
            listJson.Add(new JsonObject(_expectedRuntime));
            listJson.Add(new JsonObject(_actualRuntime));
            listJson.Add(new JsonObject(_responseTime));
            listJson.Add(new JsonObject(_machineIdRequest));
            listJson.Add(new JsonObject(_machineIdResponse));
            writer = new JsonObject(listJson);
        }

        public virtual void Read(JsonObject reader)
        {
            // Starts at the first array element; the overload below advances the index.
            int index = 0;
            this.Read(reader, ref index);
        }

        public virtual void Read(JsonObject reader, ref int index)
        {
            // The array size is validated first, then seven elements are read from index onward,
            // leaving index past them so a caller can continue with further elements.
            reader.ValidateArray(this.JsonSize);
            IList<JsonObject> listJson = reader.ArrayObject;
            Version = (byte)listJson[index++].IntegerObject;
            _reportWindowTime = listJson[index++].DateTimeObject;
            _expectedRuntime = listJson[index++].DateTimeObject;
            _actualRuntime = listJson[index++].DateTimeObject;
            _responseTime = listJson[index++].DateTimeObject;
            _machineIdRequest = (int)listJson[index++].IntegerObject;
            _machineIdResponse = (int)listJson[index++].IntegerObject;
        }

        //
        // Monitoring
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Table()
                .Tr().Th("Report-Window-Run-Time (UTC)").Th("Expected-Run-Time (UTC)").Th("Actual-Run-Time (UTC)")
                .Th("Response-Time (UTC)").Th("Machine-ID-Request").Th("Machine-ID-Response").TrEnd();
            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // Unset times render as a non-breaking space, and machine ids become links only when
            // they are greater than 0.
            writer.Tr().Td(DateTime.MinValue.Equals(_reportWindowTime) ? "&nbsp;" : HtmlUtility.Nobr(DateTimeUtility.GetString(_reportWindowTime, DateTimeUtility.Format.YMDHMS24Tight)))
                      .Td(DateTime.MinValue.Equals(_expectedRuntime) ? "&nbsp;" : HtmlUtility.Nobr(DateTimeUtility.GetString(_expectedRuntime, DateTimeUtility.Format.YMDHMS24Tight)))
                      .Td(DateTime.MinValue.Equals(_actualRuntime) ? "&nbsp;" : HtmlUtility.Nobr(DateTimeUtility.GetString(_actualRuntime, DateTimeUtility.Format.YMDHMS24Tight)))
                      .Td(DateTime.MinValue.Equals(_responseTime) ? "&nbsp;" : HtmlUtility.Nobr(DateTimeUtility.GetString(_responseTime, DateTimeUtility.Format.YMDHMS24Tight)))
                      .Td(0 < _machineIdRequest ? MonitorQuerySingleton.GetMonitorAnchor(FeederMachineJob.Instance, _machineIdRequest) : "&nbsp;")
                      .Td(0 < _machineIdResponse ? MonitorQuerySingleton.GetMonitorAnchor(FeederMachineJob.Instance, _machineIdResponse) : "&nbsp;")
                      .TrEnd();
            return writer.ToString();
        }

        // IEquatable
        public bool Equals(TestQueueFeederTestTime other)
        {
            // The too-long tracking fields are not compared, so runs differing only in that state
            // are equal.
            bool isEqual = base.Equals(other)
                        && _actualRuntime.Equals(other._actualRuntime)
                        && _expectedRuntime.Equals(other._expectedRuntime)
                        && _reportWindowTime.Equals(other._reportWindowTime)
                        && _responseTime.Equals(other._responseTime)
                        && _machineIdRequest.Equals(other._machineIdRequest)
                        && _machineIdResponse.Equals(other._machineIdResponse);
            return isEqual;
        }

        //
        // Randomize
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Primitives
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // Each time and machine id is drawn independently, so generated runs need not follow
            // the awaiting-request or awaiting-response order.
            _actualRuntime = RandomizeUtility.RandomDateTime(parameters, RandomizeActualRunTime);
            _expectedRuntime = RandomizeUtility.RandomDateTime(parameters, RandomizeExpectedRunTime);
            _reportWindowTime = RandomizeUtility.RandomDateTime(parameters, RandomizeReportWindowTime);
            _responseTime = RandomizeUtility.RandomDateTime(parameters, RandomizeResponseTime);
            _machineIdRequest = RandomizeUtility.RandomInt(parameters, RandomizeMachineId);
            _machineIdResponse = RandomizeUtility.RandomInt(parameters, RandomizeMachineId);
        }

        //
        // Utility methods
        public bool CheckExpectedRuntimeTooOld(DateTime utcNow, TimeSpan spanMaxExpectedRuntimeAge)
        {
            // Example: expected 10:00, now 10:10 and a 5-minute span give 10 minutes and true. An
            // unset expected runtime gives a very large difference, so it counts as too old for
            // any ordinary span.
            TimeSpan diff = utcNow - _expectedRuntime;
            bool tooOld = (diff > spanMaxExpectedRuntimeAge);
            return tooOld;
        }

        public bool CheckResponseTimeTooLong(DateTime utcNow, TimeSpan spanMaxResponseTime)
        {
            bool took = false;
            // Only a run awaiting a response is measured. Example: actual 10:00, now 10:03 and a
            // 2-minute span give 3 minutes, so took is true and 10:00 is saved as the backup
            // actual time.
            if (IsAwaitingResponse)
            {
                TimeSpan diff = utcNow - _actualRuntime;
                took = diff >= spanMaxResponseTime;
                // The long-enough flag uses the threshold from TestQueueManagerJob. It can be set
                // well before the too-long span is reached and then stays set.
                if (took || diff >= TestQueueManagerJob.SpanMinResponseTimeSecondsToPossiblyPreventRetry)
                {
                    HasResponseTimeTakenLongEnoughToPotentiallyPreventRetries = true;
                }
            }

            // Overwritten on every call, so a later call made while the run is not awaiting a
            // response clears it, and SetResponseTime's late-answer path depends on the result of
            // the latest call.
            _hasResponseTimeTakenTooLongAlready = took;
            if (_hasResponseTimeTakenTooLongAlready)
            {
                _actualRuntimeFromResponseTimeTakenTooLongAlready = _actualRuntime;
            }
            return took;
        }

        [SuppressMessage("Microsoft.Design", "CA1024")] // GetMaxTime() should be a property
        public DateTime GetMaxTime()
        {
            // Returns the later of response and actual time, or MinValue when neither is set.
            return (_responseTime > _actualRuntime) ? _responseTime : _actualRuntime;
        }

        public bool MatchesMachineId(int machineId)
        {
            // Passing 0 matches any run whose request or response machine is unset.
            return (_machineIdRequest == machineId || _machineIdResponse == machineId);
        }

        public void ResetActualTime()
        {
            // Clearing the request side makes IsAwaitingRequest true again and lets Update(data)
            // take its full-copy branch; the too-long backup is kept.
            _actualRuntime = DateTime.MinValue;
            _machineIdRequest = 0;
        }

        public void SetActualTime(DateTime actualTime)
        {
            _actualRuntime = actualTime;
            // The machine id comes from FeederMachineJob.Instance, or 0 when there is none.
            _machineIdRequest = (null != FeederMachineJob.Instance) ? FeederMachineJob.Instance.MachineId : 0;
        }
        /// <summary>
        /// Accepts a response for a run awaiting one, or for a run whose most recent check judged
        /// it too long and whose window matches. isSlippageRecovered is only ever set to true,
        /// never cleared. Returns whether the response was stored.
        /// </summary>
        public bool SetResponseTime(DateTime responseTime, DateTime reportWindowTime, ref bool isSlippageRecovered)
        {
            bool set = IsAwaitingResponse;
            if (!set)
            {
                // Late answer after a reset or an earlier response: the window must match, and the
                // saved actual time is restored before the response is stored.
                if (_hasResponseTimeTakenTooLongAlready && _reportWindowTime.Equals(reportWindowTime))
                {
                    set = true;
                    _actualRuntime = _actualRuntimeFromResponseTimeTakenTooLongAlready;
                    isSlippageRecovered = true;
                }
            }
            else if (DidResponseTimeTakeTooLong)
            {
                // The run waits normally, but an earlier check flagged a too-long response, so
                // this answer counts as recovered.
                isSlippageRecovered = true;
            }

            if (set)
            {
                _responseTime = responseTime;
                _machineIdResponse = (null != FeederMachineJob.Instance) ? FeederMachineJob.Instance.MachineId : 0;
                // Computed only if no earlier check set it. Example: actual 10:00 and response
                // 10:02 give 2 minutes, compared against the TestQueueManagerJob threshold.
                if (!HasResponseTimeTakenLongEnoughToPotentiallyPreventRetries)
                {
                    TimeSpan diff = _responseTime - _actualRuntime;
                    HasResponseTimeTakenLongEnoughToPotentiallyPreventRetries = (diff >= TestQueueManagerJob.SpanMinResponseTimeSecondsToPossiblyPreventRetry);
                }
            }
            return set;
        }

        public void Update(DateTime reportWindowTime, DateTime expectedRuntime)
        {
            // Only the schedule side changes; actual time, response and machine ids stay as they
            // are.
            _reportWindowTime = reportWindowTime;
            _expectedRuntime = expectedRuntime;
        }

        public bool Update(TestQueueFeederTestTime data, ref bool isDuplicate)
        {
            bool isUpdated = false;
            // Not yet requested here: everything except the report window is taken from data.
            if (0 == _machineIdRequest)
            {
                _expectedRuntime = data._expectedRuntime;
                _actualRuntime = data._actualRuntime;
                _responseTime = data._responseTime;
                _machineIdRequest = data._machineIdRequest;
                _machineIdResponse = data._machineIdResponse;
                isUpdated = true;
            }
            else if (_responseTime.Equals(DateTime.MinValue) && !data._responseTime.Equals(DateTime.MinValue))
            {
                // Requested but unanswered here while data has a response: only the response side
                // is taken.
                _responseTime = data._responseTime;
                _machineIdResponse = data._machineIdResponse;
                isUpdated = true;
            }
            else if (_machineIdRequest == data._machineIdRequest)
            {
                // Same requesting machine with nothing new: marked as a duplicate and false is
                // returned. isDuplicate is only ever set to true.
                isDuplicate = true;
            }
            return isUpdated;
        }
    }
}
