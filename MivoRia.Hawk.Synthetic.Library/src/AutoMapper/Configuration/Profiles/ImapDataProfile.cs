/*
 * Maps IMAP step results into backend objects. The profile registers an AutoMapper map from
 * IStepResults to SyntheticNodeIMapTestResultsData, built through its constructor taking true.
 * Separately, ImapDataMetricConverter builds an IMapData by hand from a step's first metric item.
 * It reads host, address, port, message size, error and response text from that item's MetricData
 * and translates error strings through a lookup table. Only when OtherData carries a step time
 * frame does it turn the per-phase time frames into milliseconds and sum them into SpanMSec. Every
 * lookup goes through TemporaryGetResultData.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class ImapDataProfile : Profile
    {
        public override string ProfileName => "ImapDataProfile";

        public ImapDataProfile()
        {
            this.CreateMap<IStepResults, SyntheticNodeIMapTestResultsData>().ConstructUsing(_ => new SyntheticNodeIMapTestResultsData(true));
        }
    }

    internal class ImapDataMetricConverter 
    {
        /// <summary>
        /// Translates error-code strings from the metric data into the backend enum. Several
        /// strings share one value: both the mailbox-not-found and message-not-found keys give
        /// MailBoxNotFound, and both unknown-failure keys give UnknownFailure. A string not listed
        /// here leaves ErrorCode unset.
        /// </summary>
        private readonly IDictionary<string, AvailableIMapErrorCode> TemporaryImapErrorsTable = new Dictionary<string, AvailableIMapErrorCode>()
        {
            {"cp-imap.results.error.dns-resolution-failure", AvailableIMapErrorCode.DnsResolutionFailed},
            {"cp-imap.results.error.host-name-too-long", AvailableIMapErrorCode.HostNameTooLong},
            {"cp-imap.results.error.invalid-host-name", AvailableIMapErrorCode.HostNameTooLong},
            {"cp-imap.results.error.connection-failure", AvailableIMapErrorCode.ConnectionFailed},
            {"cp-imap.results.error.connection-reset-by-remote-host", AvailableIMapErrorCode.ConnectionResetByRemoteHost},
            {"cp-imap.results.error.authentication-failure", AvailableIMapErrorCode.AuthenticationFailed},
            {"cp-imap.results.error.fetch-failure", AvailableIMapErrorCode.FetchFailed},
            {"cp-imap.results.error.search-failure", AvailableIMapErrorCode.SearchFailed},
            {"cp-imap.results.error.send-email-failure", AvailableIMapErrorCode.SendEmailFailed},
            {"cp-imap.results.error.mailbox-not-found", AvailableIMapErrorCode.MailBoxNotFound},
            {"cp-imap.results.error.message-not-found", AvailableIMapErrorCode.MailBoxNotFound},
            {"cp-imap.results.error.operation-not-supported", AvailableIMapErrorCode.OperationNotSupported},
            {"cp-imap.results.error.operation-timeout-failure", AvailableIMapErrorCode.OperationTimeoutFailure},
            {"cp-imap.results.error.unknown-failure", AvailableIMapErrorCode.UnknownFailure},
            {"cp-imap.results.error.unknown-internal-failure", AvailableIMapErrorCode.UnknownFailure}
        };

        /// <summary>
        /// The caller supplies this resolver, so the class that builds the converter decides how
        /// every duration is turned into milliseconds.
        /// </summary>
        protected TimeFrameResolver TimeFrameResolver { get; }

        public ImapDataMetricConverter(TimeFrameResolver timeFrameResolver)
        {
            this.TimeFrameResolver = timeFrameResolver;
        }

        public IMapData Convert(IStepResults stepResults)
        {
            // A null step gives null.
            if (stepResults == null)
            {
                return null;
            }

            var iMapData = new IMapData();
            // Only the first metric item is read. First throws on an empty sequence, so the step
            // must carry at least one metric.
            var dictionary = stepResults.Metrics.First().MetricData;

            if (this.TemporaryGetResultData<string>(dictionary, "common.results.host.name", out string hostname))
            {
                iMapData.Host = hostname;
            }

            if (this.TemporaryGetResultData<IPAddress>(dictionary, "common.results.host.address", out IPAddress ipAddress))
            {
                iMapData.Address = ipAddress;
            }

            // Unboxing needs the stored value to be exactly a ushort. A value stored under this
            // key as an int throws InvalidCastException instead of converting.
            if (this.TemporaryGetResultData<ushort>(dictionary, "common.results.host.address.port", out ushort port))
            {
                iMapData.Port = port;
            }

            if (this.TemporaryGetResultData<int>(dictionary, "cp-imap.results.message-size", out int data))
            {
                iMapData.MessageSize = data;
            }

            // Both conditions must hold: the key must exist and its string must appear in the
            // table. Otherwise ErrorCode keeps its default.
            if (this.TemporaryGetResultData<string>(dictionary, "cp-imap.results.error-code", out string errorCode) &&
                TemporaryImapErrorsTable.TryGetValue(errorCode, out AvailableIMapErrorCode imapErrorCode))
            {
                iMapData.ErrorCode = imapErrorCode;
            }

            if (this.TemporaryGetResultData<string>(dictionary, "cp-imap.results.response-text", out string errorResponseText))
            {
                iMapData.ServerData = errorResponseText;
            }

            // The step time frame is read from the step's OtherData, not from the metric data, and
            // serves only as a gate. Without it, no phase duration and no span is set, even if the
            // metric data holds them.
            if (this.TemporaryGetResultData((IReadOnlyDictionary<string, object>)stepResults.OtherData, "common.results.metrics.timeframe.step", out TimeFrame stepTimeFrame))
            {
                TimeFrame dnsTimeFrame;
                TimeFrame connectTimeFrame;
                TimeFrame waitingTimeFrame;
                TimeFrame authenticationTimeFrame;
                TimeFrame searchTimeFrame;
                TimeFrame listTimeFrame;
                TimeFrame fetchTimeFrame;
                TimeFrame sendTimeFrame;
                TimeFrame logOutTimeFrame;

                // The return values are ignored here. A missing key leaves the out variable at
                // default(TimeFrame), and the IsInvalid checks below decide which durations are
                // assigned.
                this.TemporaryGetResultData(dictionary, "common.results.metrics.timeframe.dns", out dnsTimeFrame);
                this.TemporaryGetResultData(dictionary, "cp-imap.results.connect-time", out connectTimeFrame);
                this.TemporaryGetResultData(dictionary, "cp-imap.results.waiting-time", out waitingTimeFrame);
                this.TemporaryGetResultData(dictionary, "cp-imap.results.authentication-time", out authenticationTimeFrame);
                this.TemporaryGetResultData(dictionary, "cp-imap.results.search-time", out searchTimeFrame);
                this.TemporaryGetResultData(dictionary, "cp-imap.results.list-time", out listTimeFrame);
                this.TemporaryGetResultData(dictionary, "cp-imap.results.fetch-time", out fetchTimeFrame);
                this.TemporaryGetResultData(dictionary, "cp-imap.results.send-time", out sendTimeFrame);
                this.TemporaryGetResultData(dictionary, "cp-imap.results.log-out-time", out logOutTimeFrame);

                if (!dnsTimeFrame.IsInvalid)
                {
                    iMapData.DnsTimeMSec = this.TimeFrameResolver.Resolve(dnsTimeFrame);
                }

                if (!connectTimeFrame.IsInvalid)
                {
                    iMapData.ConnectTimeMSec = this.TimeFrameResolver.Resolve(connectTimeFrame);
                }

                if (!waitingTimeFrame.IsInvalid)
                {
                    iMapData.WaitTimeMSec = this.TimeFrameResolver.Resolve(waitingTimeFrame);
                }

                if (!authenticationTimeFrame.IsInvalid)
                {
                    iMapData.AuthenticationTimeMSec = this.TimeFrameResolver.Resolve(authenticationTimeFrame);
                }

                if (!searchTimeFrame.IsInvalid)
                {
                    iMapData.SearchTimeMSec = this.TimeFrameResolver.Resolve(searchTimeFrame);
                }

                if (!listTimeFrame.IsInvalid)
                {
                    iMapData.ListTimeMSec = this.TimeFrameResolver.Resolve(listTimeFrame);
                }

                if (!fetchTimeFrame.IsInvalid)
                {
                    iMapData.FetchTimeMSec = this.TimeFrameResolver.Resolve(fetchTimeFrame);
                }

                if (!sendTimeFrame.IsInvalid)
                {
                    iMapData.SendTimeMSec = this.TimeFrameResolver.Resolve(sendTimeFrame);
                }

                if (!logOutTimeFrame.IsInvalid)
                {
                    iMapData.LogOutTimeMSec = this.TimeFrameResolver.Resolve(logOutTimeFrame);
                }

                // This runs only after every phase duration above has been assigned, so the sum
                // sees all of them.
                iMapData.SpanMSec = this.CalculateImapSpanTimeMilliseconds(iMapData);
            }

            return iMapData;
        }

        /// <summary>
        /// Adds the normalized phase times. The nullable ones go through GetValueOrDefault and
        /// count as zero when they have no value. For example, DNS 10, connect 20, authentication
        /// null, fetch 30 and the rest zero give 60.
        /// </summary>
        private int CalculateImapSpanTimeMilliseconds(IMapData iMapData)
        {
            return 
                iMapData.DnsTimeMSecNormalized + 
                iMapData.ConnectTimeMSecNormalized + 
                iMapData.AuthenticationTimeMSecNormalized.GetValueOrDefault() + 
                iMapData.WaitTimeMSecNormalized.GetValueOrDefault() + 
                iMapData.SearchTimeMSecNormalized.GetValueOrDefault() + 
                iMapData.ListTimeMSecNormalized.GetValueOrDefault() + 
                iMapData.FetchTimeMSecNormalized + 
                iMapData.SendTimeMSecNormalized + 
                iMapData.LogOutTimeMSecNormalized.GetValueOrDefault();
        }

        /// <summary>
        /// Returns whether the key exists and, if it does, casts the stored object to T. A stored
        /// value of the wrong type throws InvalidCastException rather than returning false. A
        /// missing key sets value to default(T), for example 0 for int and null for string. A null
        /// dictionary throws at the TryGetValue call.
        /// </summary>
        public bool TemporaryGetResultData<T>(IReadOnlyDictionary<string, object> dictionary, string key, out T value)
        {
            var result = dictionary.TryGetValue(key, out object rawValue);

            value = result ? (T) rawValue : default(T);

            return result;
        }
    }
}
