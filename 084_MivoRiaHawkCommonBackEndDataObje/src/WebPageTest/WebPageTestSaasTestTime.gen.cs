/*
 * Holds one scheduled run slot of a web page test: its report interval, the times the run started,
 * responded and was retried, its slippage state and its test key. DateTime.MinValue in
 * ActualRuntime, ResponseTime or RetryRuntime means that event has not happened, and HasStarted,
 * HasFinished and HasRetry are derived from that. Slots sort newest first by interval start.
 * Randomize produces internally consistent states for tests, and Write and Read map the fields to
 * JSON.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    [CPDataContract(ProtoContractContext = "Internal", AllowSchemaGeneration = false)]
    [ProtoContract]
    public class WebPageTestSaasTestTime : BaseVersionedDataAutoMember, IComparable<WebPageTestSaasTestTime>, IEquatable<WebPageTestSaasTestTime>
    {
        public const byte CurrentVersionValue = 2;

        public const string ClassName = "WebPageTestSaasTestTime";

        /// <summary>
        /// The same names as the randomize parameters below, for callers that look parameters up by
        /// key.
        /// </summary>
        public const string RandomizeHasStartedKey = ClassName + ".HasStarted";
        public const string RandomizeHasFinishedKey = ClassName + ".HasFinished";
        public const string RandomizeHasRetryKey = ClassName + ".HasRetry";
        public const string RandomizeRetrySuccessKey = ClassName + ".RetrySuccessKey";

        /// <summary>
        /// Default parameters passed to RandomizeUtility.RandomBoolean when Randomize decides
        /// between finished and unfinished, retry and no retry, and retry success or failure.
        /// </summary>
        public static readonly RandomizeParameter RandomizeHasStarted = new BooleanRandomizeParameter($"{ClassName}.HasStarted", 50);
        public static readonly RandomizeParameter RandomizeHasFinished = new BooleanRandomizeParameter($"{ClassName}.HasFinished", 50);
        public static readonly RandomizeParameter RandomizeHasRetry = new BooleanRandomizeParameter($"{ClassName}.HasRetry", 25);
        public static readonly RandomizeParameter RandomizeRetrySuccess = new BooleanRandomizeParameter($"{ClassName}.RetrySuccessKey", 50);

        public const string JsonKeyStartReportInterval = "StartReportInterval";
        public const string JsonKeyEndReportInterval = "EndReportInterval";
        public const string JsonKeyActualRuntime = "ActualRuntime";
        public const string JsonKeyResponseTime = "ResponseTime";
        public const string JsonKeySlippage = "Slippage";
        public const string JsonKeyTestKey = "TestKey";
        public const string JsonKeyRetryRuntime = "RetryRuntime";


        [ProtoMember(1)]
        [AutoMember]
        public DateTime StartReportInterval { get; set; }

        [ProtoMember(2)]
        [AutoMember]
        public DateTime EndReportInterval { get; set; }

        [ProtoMember(3)]
        [AutoMember(MonitorDisplayOverride = nameof(BlankIfMinValue))]
        public DateTime ActualRuntime { get; set; }

        [ProtoMember(4)]
        [AutoMember(MonitorDisplayOverride = nameof(BlankIfMinValue))]
        public DateTime ResponseTime { get; set; }

        [ProtoMember(5)]
        [AutoMember]
        public ScheduleSlippage Slippage { get; set; }

        [ProtoMember(6)]
        [AutoMember]
        public string TestKey { get; set; }

        [ProtoMember(7)]
        [AutoMember(MonitorDisplayOverride = nameof(BlankIfMinValue))]
        public DateTime RetryRuntime { get; set; }

        public bool HasFinished => ResponseTime != DateTime.MinValue;
        public bool HasStarted => ActualRuntime != DateTime.MinValue;
        public bool HasRetry => RetryRuntime != DateTime.MinValue;

        /// <summary>
        /// Set by the scheduler at run time. It is not randomized, not compared in Equals, and not
        /// written to JSON.
        /// </summary>
        [AutoMember(DoRandomize = false, DoEquals = false)]
        public bool IsReadyToRun { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;
        public override bool SerializeUsingProtobuf => true;

        public WebPageTestSaasTestTime(DateTime startReportInterval, DateTime endReportInterval)
        {
            StartReportInterval = startReportInterval;
            EndReportInterval = endReportInterval;
        }

        public WebPageTestSaasTestTime()
        {
        }

        public WebPageTestSaasTestTime(WebPageTestSaasTestTime other)
            : base(other)
        {
        }

        /// <summary>
        /// Display override for the three optional times: blank when the event has not happened,
        /// otherwise formatted with milliseconds.
        /// </summary>
        public string BlankIfMinValue(DateTime value)
        {
            return value == DateTime.MinValue
                ? string.Empty
                : value.GetString(DateTimeUtility.Format.MillisecondFixed);
        }

        public bool Equals(WebPageTestSaasTestTime other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        /// <summary>
        /// Negated comparison, so List.Sort orders by descending start. A slot starting at 10:15
        /// sorts before one starting at 10:00.
        /// </summary>
        public int CompareTo(WebPageTestSaasTestTime other)
        {
            return -StartReportInterval.CompareTo(other.StartReportInterval);
        }

        /// <summary>
        /// Keeps randomized states consistent. A slot without a key was never dispatched, so all
        /// run fields are reset. An unfinished slot loses its response and retry times and keeps
        /// only Late slippage. A finished slot may become RetryGiven, with its response cleared
        /// when the retry is chosen as unsuccessful. Finished slots then have their times
        /// reordered.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            if (String.IsNullOrEmpty(TestKey))
            {
                ActualRuntime = DateTime.MinValue;
                ResponseTime = DateTime.MinValue;
                RetryRuntime = DateTime.MinValue;
                Slippage = ScheduleSlippage.None;
            }
            else if (!RandomizeUtility.RandomBoolean(parameters, RandomizeHasFinished))
            {
                ResponseTime = DateTime.MinValue;
                RetryRuntime = DateTime.MinValue;

                if (Slippage != ScheduleSlippage.Late)
                {
                    Slippage = ScheduleSlippage.None;
                }
            }
            else
            {
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRetry))
                {
                    Slippage = ScheduleSlippage.RetryGiven;

                    if (!RandomizeUtility.RandomBoolean(parameters, RandomizeRetrySuccess))
                    {
                        ResponseTime = DateTime.MinValue;
                    }

                    AdjustRandomizedTimes();
                }
                else
                {
                    AdjustRandomizedTimes();
                }
            }
        }

        /// <summary>
        /// Pairwise swaps that order whichever times are set as ActualRuntime ≤ ResponseTime ≤
        /// RetryRuntime. Example: start 10:05, response 10:01 and retry 10:03 give, after the first
        /// swap, retry 10:05 and start 10:03. The second swap gives response 10:03 and start 10:01,
        /// and the third leaves them as is.
        /// </summary>
        private void AdjustRandomizedTimes()
        {
            if (HasRetry && RetryRuntime < ActualRuntime)
            {
                var temp = RetryRuntime;
                RetryRuntime = ActualRuntime;
                ActualRuntime = temp;
            }

            if (HasFinished && ResponseTime < ActualRuntime)
            {
                var temp = ResponseTime;
                ResponseTime = ActualRuntime;
                ActualRuntime = temp;
            }

            if (HasRetry && RetryRuntime < ResponseTime)
            {
                var temp = RetryRuntime;
                RetryRuntime = ResponseTime;
                ResponseTime = temp;
            }
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            var jsonWriter = new JsonSerializationBuilder(writer);
            jsonWriter.AddEntry(JsonKeyStartReportInterval, StartReportInterval);
            jsonWriter.AddEntry(JsonKeyEndReportInterval, EndReportInterval);
            jsonWriter.AddEntry(JsonKeyActualRuntime, ActualRuntime);
            jsonWriter.AddEntry(JsonKeyResponseTime, ResponseTime);
            // Slippage is stored by enum name, which Read parses back.
            jsonWriter.AddEntry(JsonKeySlippage, Slippage.ToString());
            jsonWriter.AddEntry(JsonKeyTestKey, TestKey);
            jsonWriter.AddEntry(JsonKeyRetryRuntime, RetryRuntime);
        }


        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            var jsonReader = new JsonDeserializer(reader);
            StartReportInterval = jsonReader.GetDateTime(JsonKeyStartReportInterval);
            EndReportInterval = jsonReader.GetDateTime(JsonKeyEndReportInterval);
            ActualRuntime = jsonReader.GetDateTime(JsonKeyActualRuntime);
            ResponseTime = jsonReader.GetDateTime(JsonKeyResponseTime);
            // A missing or unknown slippage name falls back to None instead of failing.
            Slippage = Enum.TryParse<ScheduleSlippage>(jsonReader.GetString(JsonKeySlippage), out var enumSlippage) ? enumSlippage : ScheduleSlippage.None;
            TestKey = jsonReader.GetString(JsonKeyTestKey);
            RetryRuntime = jsonReader.GetDateTime(JsonKeyRetryRuntime);
        }
    }
}
