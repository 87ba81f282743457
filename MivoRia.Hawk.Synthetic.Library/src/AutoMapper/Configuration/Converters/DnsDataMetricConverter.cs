/*
 * Turns one monitor test's results into a DnsTraceData record. Convert first checks the test-level
 * error code for a name-server failure. If it finds one, it copies only protocol and timestamp
 * from the first step and returns. Otherwise each step becomes a numbered level holding its query,
 * its answer, authority and additional records, server statistics and an optional DNSSEC trace.
 * Protocol and timestamp are rewritten on every step that carries them. After the loop, test-level
 * data supplies the host, the EDNS client subnet, the serialized DNSSEC capture and the final
 * error code.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes.Wifi;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using Newtonsoft.Json;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Converters
{
    /// <summary>
    /// Holds no instance state; every member is static, so one call to Convert builds a fresh
    /// result from its input alone.
    /// </summary>
    internal class DnsDataMetricConverter
    {
        /// <summary>
        /// These five names index the three record key tables, so each table must contain all five
        /// or CreateResponseRecord's indexer lookups will throw.
        /// </summary>
        private const string KeyClass = "Class";
        private const string KeyInfo = "Info";
        private const string KeyName = "Name";
        private const string KeyTtl = "Ttl";
        private const string KeyType = "Type";
        /// <summary>
        /// Matched case-insensitively, so "tcp" and "Tcp" both set IsTcp.
        /// </summary>
        private const string TCP = "TCP";

        /// <summary>
        /// Used only at the end of Convert to turn the test-level error code into the final
        /// ErrorCode; a code not listed here leaves whatever error was already set.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, AvailableDnsTraceErrorCode> DnsErrorsTable = new Dictionary<string, AvailableDnsTraceErrorCode>()
        {
            { "cp-dns.results.error.none", AvailableDnsTraceErrorCode.None },
            { "cp-dns.results.error.form-err", AvailableDnsTraceErrorCode.FormErr },
            { "cp-dns.results.error.serv-fail", AvailableDnsTraceErrorCode.ServFail },
            { "cp-dns.results.error.nx-domain", AvailableDnsTraceErrorCode.NXDomain },
            { "cp-dns.results.error.not-imp", AvailableDnsTraceErrorCode.NotImp },
            { "cp-dns.results.error.refused", AvailableDnsTraceErrorCode.Refused },
            { "cp-dns.results.error.yx-domain", AvailableDnsTraceErrorCode.YXDomain },
            { "cp-dns.results.error.yxrr-set", AvailableDnsTraceErrorCode.YXRRSet },
            { "cp-dns.results.error.nxrr-set", AvailableDnsTraceErrorCode.NXRRSet },
            { "cp-dns.results.error.not-auth", AvailableDnsTraceErrorCode.NotAuth },
            { "cp-dns.results.error.not-zone", AvailableDnsTraceErrorCode.NotZone },
            { "cp-dns.results.error.missing-host", AvailableDnsTraceErrorCode.MissingHost },
            { "cp-dns.results.error.dnssec-answer-unsigned", AvailableDnsTraceErrorCode.DnssecAnswerUnsigned },
            { "cp-dns.results.error.dnssec-resolution-failure", AvailableDnsTraceErrorCode.DnssecResolutionFailure },
            { "cp-dns.results.error.dnssec-unknown", AvailableDnsTraceErrorCode.DnssecUnknownFailure },
            { "cp-dns.results.error.invalid-host", AvailableDnsTraceErrorCode.InvalidHost },
            { "cp-dns.results.error.timeout", AvailableDnsTraceErrorCode.Timeout },
        };
        /// <summary>
        /// Maps a step's status string to its return code; statuses such as missing-host,
        /// invalid-host or the dnssec ones have no entry, so ReturnCode keeps its default for them.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, AvailableDnsTraceRCode> DnsReturnCodesTable = new Dictionary<string, AvailableDnsTraceRCode>()
        {
            { "cp-dns.results.error.none", AvailableDnsTraceRCode.NOERROR },
            { "cp-dns.results.error.form-err", AvailableDnsTraceRCode.FORMERR },
            { "cp-dns.results.error.serv-fail", AvailableDnsTraceRCode.SERVFAIL },
            { "cp-dns.results.error.not-auth", AvailableDnsTraceRCode.NOTAUTH },
            { "cp-dns.results.error.not-imp", AvailableDnsTraceRCode.NOTIMP },
            { "cp-dns.results.error.not-zone", AvailableDnsTraceRCode.NOTZONE },
            { "cp-dns.results.error.nx-domain", AvailableDnsTraceRCode.NXDOMAIN },
            { "cp-dns.results.error.nxrr-set", AvailableDnsTraceRCode.NXRRSET },
            { "cp-dns.results.error.refused", AvailableDnsTraceRCode.REFUSED },
            { "cp-dns.results.error.yx-domain", AvailableDnsTraceRCode.YXDOMAIN },
            { "cp-dns.results.error.yxrr-set", AvailableDnsTraceRCode.YXRRSET },
            { "cp-dns.results.error.timeout", AvailableDnsTraceRCode.TIMEOUT }
        };
        /// <summary>
        /// The Name entry of each key table also decides which metric items count as records of
        /// that section, because GetResponseRecordsList filters on it.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> AnswerKeysTable = new Dictionary<string, string>()
        {
            { KeyName, "cp-dns.results.answer.name" },
            { KeyClass, "cp-dns.results.answer.class" },
            { KeyType, "cp-dns.results.answer.type" },
            { KeyInfo, "cp-dns.results.answer.info" },
            { KeyTtl, "cp-dns.results.answer.ttl" }
        };
        private static readonly IReadOnlyDictionary<string, string> AuthorityKeysTable = new Dictionary<string, string>()
        {
            { KeyName, "cp-dns.results.authority.name" },
            { KeyClass, "cp-dns.results.authority.class" },
            { KeyType, "cp-dns.results.authority.type" },
            { KeyInfo, "cp-dns.results.authority.info" },
            { KeyTtl, "cp-dns.results.authority.ttl" }
        };
        private static readonly IReadOnlyDictionary<string, string> AdditionalKeysTable = new Dictionary<string, string>()
        {
            { KeyName, "cp-dns.results.additional.name" },
            { KeyClass, "cp-dns.results.additional.class" },
            { KeyType, "cp-dns.results.additional.type" },
            { KeyInfo, "cp-dns.results.additional.info" },
            { KeyTtl, "cp-dns.results.additional.ttl" }
        };

        /// <summary>
        /// Returns null when there are no results or no steps, otherwise a DnsTraceData whose
        /// levels are numbered from 1 in step order.
        /// </summary>
        public static DnsTraceData Convert(IMonitorTestResults monitorTestResults)
        {
            if (monitorTestResults == null || monitorTestResults.StepResults == null || !monitorTestResults.StepResults.Any())
            {
                return null;
            }

            var result = new DnsTraceData();
            var timeFrameResolver = new TimeFrameResolver();

            // A false return means a name-server error has already been written to the result;
            // only protocol and timestamp from the first step are added before returning.
            if (!TryPopulateDnsNameServerMetrics(result, monitorTestResults))
            {
                PopulateDnsTraceData(result, monitorTestResults.StepResults.First().OtherData, timeFrameResolver);
                return result;
            }

            // Counts processed steps and doubles as the 1-based level index and DNSSEC level, so
            // the first step is level 1.
            byte numberOfStepsProcessed = 0;
            // Keeps the duration of the last step that reported one; earlier values are
            // overwritten.
            int? dnsDataSpan = default(int?);
            DnssecCapture dnssecDataCapture = new DnssecCapture();

            foreach (IStepResults stepResult in monitorTestResults.StepResults)
            {
                IReadOnlyDictionary<string, object> stepOtherData = stepResult.OtherData;
                numberOfStepsProcessed++;

                // An invalid-url error on any step ends the conversion at once, so the host,
                // subnet, DNSSEC JSON and test-level error code are never applied.
                if (stepOtherData.TryGetValue("common.results.error-code", out string ecode) && ecode.Equals("common.results.error.other.invalid-url"))
                {
                    result.ErrorCode = AvailableDnsTraceErrorCode.InvalidHost;
                    return result;
                }

                var responseData = new DnsTraceResponseData();

                foreach (var answer in GetAnswers(stepResult))
                {
                    responseData.AddAnswer(answer);
                }

                foreach (var authority in GetAuthorities(stepResult))
                {
                    responseData.AddAuthority(authority);
                }

                foreach (var additional in GetAdditionals(stepResult))
                {
                    responseData.AddAdditional(additional);
                }

                // A step with neither answers nor authorities sets WanIncomplete; later steps do
                // not clear it, but ErrInvalidLevel or the test-level error code can replace it.
                if (responseData.CountAnswers == 0 && responseData.CountAuthorities == 0)
                {
                    result.ErrorCode = AvailableDnsTraceErrorCode.WanIncomplete;
                }

                if (stepOtherData.TryGetValue("cp-dns.results.question.name", out string t))
                {
                    responseData.Query.Name = t;
                }

                string t1;
                // Text that does not name a member of the enum leaves DnsType at its default,
                // which is then copied into the level's QueryType.
                if (stepOtherData.TryGetValue("cp-dns.results.question.type", out t1) && Enum.TryParse(t1, out AvailableDnsQueryType t2))
                {
                    responseData.Query.DnsType = t2;
                }

                string t3;
                if (stepOtherData.TryGetValue("cp-dns.results.question.class", out t3) && Enum.TryParse(t3, out AvailableDnsTraceClass t4))
                {
                    responseData.Query.DnsClass = t4;
                }

                var dnsTraceDataLevelGroupStats = new DnsTraceDataLevelGroupStats();

                if (stepOtherData.TryGetValue("cp-dns.results.server.address", out IPAddress t5))
                {
                    dnsTraceDataLevelGroupStats.ServerAddress = t5.ToString();
                }

                if (stepOtherData.TryGetValue("cp-dns.results.server.port", out InternetPort t6))
                {
                    dnsTraceDataLevelGroupStats.ServerPort = (ushort)t6;
                }

                if (stepOtherData.TryGetValue("cp-dns.results.duration.ms", out Milliseconds t8))
                {
                    dnsTraceDataLevelGroupStats.LookupTimeMSec = (int)t8;
                    dnsDataSpan = (int)t8;
                }

                if (stepOtherData.TryGetValue("cp-dns.results.received-bytes", out ReceivedBytes t9))
                {
                    // Byte counts above int.MaxValue are stored as -1, e.g. 3,000,000,000 becomes
                    // -1 while 512 stays 512.
                    dnsTraceDataLevelGroupStats.CountBytes = ((ulong)t9 > int.MaxValue) ? -1 : (int)(ulong)t9;
                }

                string t10;
                // Both the key and a table match are needed; an unknown status string leaves
                // ReturnCode unset.
                if (stepOtherData.TryGetValue("cp-dns.results.status", out t10) && DnsReturnCodesTable.TryGetValue(t10, out AvailableDnsTraceRCode t11))
                {
                    dnsTraceDataLevelGroupStats.ReturnCode = t11;
                }

                if (stepOtherData.TryGetValue("cp-dns.results.nsid", out string t12))
                {
                    dnsTraceDataLevelGroupStats.NameServerId = t12;
                }

                if (stepOtherData.TryGetValue("cp-dns.results.hostname-bind", out string serverHostNameBind))
                {
                    dnsTraceDataLevelGroupStats.ServerHostNameBind = serverHostNameBind;
                }

                if (stepOtherData.TryGetValue("common.results.error-details", out string t14))
                {
                    dnsTraceDataLevelGroupStats.ErrorMessage = t14;
                }

                if (stepOtherData.TryGetValue("cp-dns.results.server.name", out string serverAddressInput))
                {
                    dnsTraceDataLevelGroupStats.ServerAddressInput = serverAddressInput;
                }

                // Each level carries exactly one group, and that group carries exactly one stats
                // entry.
                var dnsTraceDataLevelGroup = new DnsTraceDataLevelGroup()
                {
                    ResponseData = responseData
                };

                dnsTraceDataLevelGroup.Add(dnsTraceDataLevelGroupStats);
                var dnsTraceDataLevel = new DnsTraceDataLevel()
                {
                    Index = numberOfStepsProcessed,
                    QueryType = responseData.Query.DnsType
                };

                dnsTraceDataLevel.Add(dnsTraceDataLevelGroup);
                // Only the first metric item carrying a DNSSEC trace is used; any others on the
                // same step are ignored.
                var dnssecMetricItem = GetMatchingMetricItems(stepResult, "cp-dns.results.dnssec-trace").FirstOrDefault();

                if (dnssecMetricItem != null)
                {
                    DnssecData dnssecData = new DnssecData();
                    dnssecData.Level = numberOfStepsProcessed;
                    string dnssecTrace;

                    if (dnssecMetricItem.MetricData.TryGetValue("cp-dns.results.dnssec-trace", out dnssecTrace))
                    {
                        dnssecData.Trace = dnssecTrace;
                    }

                    string dnssecTrustChain;

                    if (dnssecMetricItem.MetricData.TryGetValue("cp-dns.results.dnssec-trust-chain", out dnssecTrustChain))
                    {
                        dnssecData.TrustChain = dnssecTrustChain;
                    }

                    dnssecDataCapture.DnssecDataList.Add(dnssecData);
                    // Set whenever a step supplies DNSSEC data, even if neither its trace nor its
                    // trust chain key is present.
                    result.IsDnssecDataAvailable = true;
                }

                // Runs per step, so a later step's protocol or timestamp replaces an earlier one.
                PopulateDnsTraceData(result, stepOtherData, timeFrameResolver);

                // When the result rejects a level, the loop stops with ErrInvalidLevel, but the
                // post-loop steps below still run and may replace that error.
                if (!result.Add(dnsTraceDataLevel))
                {
                    result.ErrorCode = AvailableDnsTraceErrorCode.ErrInvalidLevel;
                    break;
                }
            }

            if (monitorTestResults.OtherData.TryGetValue("cp-dns.results.url", out Uri url2))
            {
                // DnsSafeHost gives the host part only, without scheme, port or path.
                result.Host = url2.DnsSafeHost;
            }

            if (dnsDataSpan.HasValue)
            {
                result.SpanMSec = dnsDataSpan.Value;
            }

            // Unparsable subnet text leaves ClientSubnetAddress null and the mask 0, as
            // ParseEdnsSubnet returns them.
            if (monitorTestResults.OtherData.TryGetValue("cp-dns.results.edns-client-subnet", out string ednsSubnet))
            {
                (IPAddress ipAddress2, byte maskLength) = ParseEdnsSubnet(ednsSubnet);
                result.ClientSubnetAddress = ipAddress2;
                result.ClientSubnetMask = maskLength;
            }

            // Serialized only when at least one step contributed DNSSEC data, giving a JSON object
            // with Version 1 and the per-level list.
            if (dnssecDataCapture?.DnssecDataList?.Count > 0)
            {
                string jsonDnssecData = JsonConvert.SerializeObject(dnssecDataCapture);
                result.DnssecData = jsonDnssecData;
            }

            // Any test-level error code first turns a None result into GeneralFailure, then a
            // known code replaces it; e.g. "cp-dns.results.error.timeout" yields Timeout, while an
            // unlisted code after WanIncomplete keeps WanIncomplete.
            if (monitorTestResults.OtherData.TryGetValue("common.results.error-code", out string errorCode))
            {
                if (result.ErrorCode == AvailableDnsTraceErrorCode.None)
                {
                    result.ErrorCode = AvailableDnsTraceErrorCode.GeneralFailure;
                }

                if (DnsErrorsTable.TryGetValue(errorCode, out AvailableDnsTraceErrorCode errorCode2))
                {
                    result.ErrorCode = errorCode2;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one record from a metric item, reading each field through the section's key
        /// table; absent or unparsable fields keep their defaults.
        /// </summary>
        private static DnsTraceResponseRecordAnswer CreateResponseRecord(IMetricItem metricItem, IReadOnlyDictionary<string, string> keysTable)
        {
            var result = new DnsTraceResponseRecordAnswer();
            IReadOnlyDictionary<string, object> metricData = metricItem.MetricData;

            if (metricData.TryGetValue(keysTable[KeyName], out string t))
            {
                result.Name = t;
            }

            if (metricData.TryGetValue(keysTable[KeyType], out string t2) && Enum.TryParse(t2, out AvailableDnsTraceType t3))
            {
                result.DnsType = t3;
            }

            if (metricData.TryGetValue(keysTable[KeyClass], out string t4) && Enum.TryParse(t4, out AvailableDnsTraceClass t5))
            {
                result.DnsClass = t5;
            }

            if (metricData.TryGetValue(keysTable[KeyTtl], out object t6))
            {
                // Convert.ToUInt32 accepts any numeric or numeric-string value but throws on
                // negatives or non-numeric text.
                result.TTL = System.Convert.ToUInt32(t6);
            }

            if (metricData.TryGetValue(keysTable[KeyInfo], out string t7))
            {
                result.Info = t7;
            }

            return result;
        }

        private static IEnumerable<DnsTraceResponseRecordAnswer> GetAdditionals(IStepResults stepResults)
        {
            return GetResponseRecordsList(stepResults, AdditionalKeysTable);
        }

        private static IEnumerable<DnsTraceResponseRecordAnswer> GetAnswers(IStepResults stepResults)
        {
            return GetResponseRecordsList(stepResults, AnswerKeysTable);
        }

        private static IEnumerable<DnsTraceResponseRecordAnswer> GetAuthorities(IStepResults stepResults)
        {
            return GetResponseRecordsList(stepResults, AuthorityKeysTable);
        }

        /// <summary>
        /// The filter is lazy, so the metric list is scanned again each time the result is
        /// enumerated.
        /// </summary>
        private static IEnumerable<IMetricItem> GetMatchingMetricItems(IStepResults stepResults, string key)
        {
            return stepResults.Metrics.Where((IMetricItem metric) => metric.MetricData.ContainsKey(key));
        }

        /// <summary>
        /// Every metric item that has the section's name key becomes one record, in the order the
        /// step lists them.
        /// </summary>
        private static IEnumerable<DnsTraceResponseRecordAnswer> GetResponseRecordsList(IStepResults stepResults, IReadOnlyDictionary<string, string> keysTable)
        {
            List<DnsTraceResponseRecordAnswer> result = new List<DnsTraceResponseRecordAnswer>();
            IEnumerable<IMetricItem> matchingMetricItems = GetMatchingMetricItems(stepResults, keysTable[KeyName]);

            foreach (IMetricItem item in matchingMetricItems)
            {
                result.Add(CreateResponseRecord(item, keysTable));
            }

            return result;
        }

        private static (IPAddress ipAddress, byte maskLength) ParseEdnsSubnet(string ednsSubnet)
        {
            IPAddress ipAddress;
            byte maskLength = 0;
            var slashPosition = ednsSubnet.IndexOf('/');

            // A slash at position 0 has no address before it, so the whole string is parsed and
            // fails.
            if (slashPosition > 0)
            {
                IPAddress.TryParse(ednsSubnet.Substring(0, slashPosition).Trim(), out ipAddress);
            }
            else
            {
                IPAddress.TryParse(ednsSubnet, out ipAddress);
            }

            if (ipAddress != null)
            {
                // The address length in bytes sets the largest valid mask: 4 bytes give 32 bits,
                // 16 bytes give 128.
                var ipAddressBytesCount = ipAddress.GetAddressBytes().Length;

                if (slashPosition == -1
                    || (slashPosition >= ednsSubnet.Length - 1)
                    || !byte.TryParse(ednsSubnet.Substring(slashPosition + 1), out maskLength)
                    || maskLength == 0
                    || maskLength > 8 * ipAddressBytesCount)
                {
                    // Missing mask is supposed to have default value.
                    maskLength = (byte)(8 * ipAddressBytesCount);
                }
            }

            return (ipAddress, maskLength);
        }

        /// <summary>
        /// Copies protocol and start time from one step's data onto the result; either is skipped
        /// when absent, and an invalid time frame leaves the timestamp unchanged.
        /// </summary>
        private static void PopulateDnsTraceData(DnsTraceData destination, IReadOnlyDictionary<string, object> stepOtherData, TimeFrameResolver timeFrameResolver)
        {
            if (stepOtherData.TryGetValue("cp-dns.results.protocol", out string t))
            {
                destination.IsTcp = t.Equals(TCP, StringComparison.InvariantCultureIgnoreCase);
            }

            if (stepOtherData.TryGetValue("common.results.metrics.timeframe.step", out TimeFrame t2) && t2 != TimeFrame.Invalid)
            {
                // The resolver converts the frame's begin value into a DateTime for TimestampUtc.
                destination.TimestampUtc = timeFrameResolver.ToDateTime(t2.Begin);
            }
        }

        /// <summary>
        /// Reads the inner name-server timing from the last step and checks the test-level error
        /// code for a name-server failure; returns false only when that failure is found.
        /// </summary>
        private static bool TryPopulateDnsNameServerMetrics(DnsTraceData destination, IMonitorTestResults monitorTestResults)
        {
            IReadOnlyDictionary<string, object> stepOtherData = monitorTestResults.StepResults.Last().OtherData;
            IReadOnlyDictionary<string, object> otherData = monitorTestResults.OtherData;

            if (stepOtherData.TryGetValue("cp-dns.results.server.duration.ms", out Milliseconds t2))
            {
                // The millisecond value is narrowed to ushort to fit DirectInnerResolveTimeMSec.
                destination.DirectInnerResolveTimeMSec = (ushort)(int)t2;
            }

            string t4;
            // Only the resolution-failure and unreachable codes are handled here; any other code
            // falls through and leaves the normal per-step path to run.
            if (otherData.TryGetValue("common.results.error-code", out t4))
            {
                if (t4.Equals("cp-dns.results.error.nameserver-resolution-failure"))
                {
                    destination.DirectInnerResolveErrorCode = AvailableDnsTraceErrorCode.ErrCannotResolveHost;
                }
                else if (t4.Equals("cp-dns.results.error.nameserver-unreachable"))
                {
                    destination.DirectInnerResolveErrorCode = AvailableDnsTraceErrorCode.ErrCannotReachHost;
                }

                // A set inner error becomes the overall error too, so Convert takes its short path
                // with this code.
                if (destination.DirectInnerResolveErrorCode != AvailableDnsTraceErrorCode.None)
                {
                    destination.ErrorCode = destination.DirectInnerResolveErrorCode;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Serialized as the DnssecData JSON; Version stays 1 and the list grows by one entry per
        /// step that supplies DNSSEC data.
        /// </summary>
        private class DnssecCapture
        {
            public int Version { get; } = 1;

            public IList<DnssecData> DnssecDataList { get; set; } = new List<DnssecData>();
        }

        /// <summary>
        /// Level matches the Index of the DnsTraceDataLevel built from the same step.
        /// </summary>
        private class DnssecData
        {
            public int Level { get; set; }

            public string Trace { get; set; }

            public string TrustChain { get; set; }
        }
    }
}
