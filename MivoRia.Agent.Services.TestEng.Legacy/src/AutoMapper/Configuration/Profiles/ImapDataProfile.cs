/*
 * Registers a map from step results to IMAP test results data built with its true-argument
 * constructor. It also defines a converter, not tied to any map in this file, that builds IMapData
 * from the first metric item's dictionary. The converter reads values through a generic casting
 * lookup and translates error strings through a fixed table. Only when a step timeframe is present
 * in the step's other data does it resolve the per-phase timings. In that case it also sums the
 * normalized phase times into the span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class ImapDataProfile : Profile
    {
        public override string ProfileName => "ImapDataProfile";

        public ImapDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodeIMapTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeIMapTestResultsData(true));
        }
    }

    internal class ImapDataMetricConverter
    {
        /// <summary>
        /// Supplied through the constructor and used for every phase timing.
        /// </summary>
        protected TimeFrameResolver TimeFrameResolver { get; }

        /// <summary>
        /// Several keys share one code: host-name-too-long and invalid-host-name both give
        /// InvalidHostName, message-not-found gives MailBoxNotExists, and both unknown failures
        /// give Unknown.
        /// </summary>
        private readonly IDictionary<string, AvailableIMapErrorCode> TemporaryImapErrorsTable = new Dictionary<string, AvailableIMapErrorCode>()
            {
                {"cp-imap.results.error.dns-resolution-failure", AvailableIMapErrorCode.HostNameNotResolved},
                {"cp-imap.results.error.host-name-too-long", AvailableIMapErrorCode.InvalidHostName},
                {"cp-imap.results.error.invalid-host-name", AvailableIMapErrorCode.InvalidHostName},

                {"cp-imap.results.error.connection-failure", AvailableIMapErrorCode.ConnectionFailed},
                {"cp-imap.results.error.connection-reset-by-remote-host", AvailableIMapErrorCode.ConnectionReset},
                {"cp-imap.results.error.authentication-failure", AvailableIMapErrorCode.AuthenticationFailed},
                {"cp-imap.results.error.fetch-failure", AvailableIMapErrorCode.FetchOperationFailed},
                {"cp-imap.results.error.search-failure", AvailableIMapErrorCode.SearchOperationFailed},
                {"cp-imap.results.error.send-email-failure", AvailableIMapErrorCode.SendEmailOperationFailed},

                {"cp-imap.results.error.mailbox-not-found", AvailableIMapErrorCode.MailBoxNotExists},
                {"cp-imap.results.error.message-not-found", AvailableIMapErrorCode.MailBoxNotExists},

                {"cp-imap.results.error.operation-not-supported", AvailableIMapErrorCode.OperationNotSupported},
                {"cp-imap.results.error.operation-timeout-failure", AvailableIMapErrorCode.ConnectionTimeout},
                {"cp-imap.results.error.unknown-failure", AvailableIMapErrorCode.Unknown},
                {"cp-imap.results.error.unknown-internal-failure", AvailableIMapErrorCode.Unknown}
            };

        public ImapDataMetricConverter(TimeFrameResolver timeFrameResolver)
        {
            TimeFrameResolver = timeFrameResolver;
        }

        public IMapData Convert(IStepResults stepResults)
        {
            // A null input yields null rather than an empty IMapData.
            if (stepResults == null)
                return null;

            var iMapData = new IMapData();
            // Only the first metric item is read; First() throws InvalidOperationException when
            // Metrics is empty.
            var dictionary = stepResults.Metrics.First().MetricData;

            if (TemporaryGetResultData(dictionary, "common.results.host.name", out string host))
                iMapData.Host = host;

            if (TemporaryGetResultData(dictionary, "common.results.host.address", out IPAddress address))
                iMapData.Address = address;

            if (TemporaryGetResultData(dictionary, "common.results.host.address.port", out ushort port))
                iMapData.Port = port;

            if (TemporaryGetResultData(dictionary, "cp-imap.results.message-size", out int messageSize))
                iMapData.MessageSize = messageSize;

            // An error string missing from the table leaves ErrorCode at its default.
            if (TemporaryGetResultData(dictionary, "cp-imap.results.error-code", out string errorCode))
                if (TemporaryImapErrorsTable.TryGetValue(errorCode, out AvailableIMapErrorCode imapErrorCode))
                    iMapData.ErrorCode = imapErrorCode;

            if (TemporaryGetResultData(dictionary, "cp-imap.results.response-text", out string serverData))
                iMapData.ServerData = serverData;

            // Every timing field and SpanMSec depends on this step frame, which is read from
            // OtherData rather than the metric dictionary; without it none of them is set.
            if (TemporaryGetResultData(stepResults.OtherData, "common.results.metrics.timeframe.step", out TimeFrame step))
            {
                // The lookup results are ignored here; the IsInvalid checks below decide which
                // frames get resolved.
                TemporaryGetResultData(dictionary, "common.results.metrics.timeframe.dns", out TimeFrame dnsTimeFrame);
                TemporaryGetResultData(dictionary, "cp-imap.results.connect-time", out TimeFrame connectTimeFrame);
                TemporaryGetResultData(dictionary, "cp-imap.results.waiting-time", out TimeFrame waitTimeFrame);
                TemporaryGetResultData(dictionary, "cp-imap.results.authentication-time", out TimeFrame authenticationTimeFrame);
                TemporaryGetResultData(dictionary, "cp-imap.results.search-time", out TimeFrame searchTimeFrame);
                TemporaryGetResultData(dictionary, "cp-imap.results.list-time", out TimeFrame listTimeFrame);
                TemporaryGetResultData(dictionary, "cp-imap.results.fetch-time", out TimeFrame fetchTimeFrame);
                TemporaryGetResultData(dictionary, "cp-imap.results.send-time", out TimeFrame sendTimeFrame);
                TemporaryGetResultData(dictionary, "cp-imap.results.log-out-time", out TimeFrame logOutTimeFrame);

                if (!dnsTimeFrame.IsInvalid)
                {
                    iMapData.DnsTimeMSec = TimeFrameResolver.Resolve(dnsTimeFrame);
                }

                if (!connectTimeFrame.IsInvalid)
                {
                    iMapData.ConnectTimeMSec = TimeFrameResolver.Resolve(connectTimeFrame);
                }

                if (!waitTimeFrame.IsInvalid)
                {
                    iMapData.WaitTimeMSec = TimeFrameResolver.Resolve(waitTimeFrame);
                }

                if (!authenticationTimeFrame.IsInvalid)
                {
                    iMapData.AuthenticationTimeMSec = TimeFrameResolver.Resolve(authenticationTimeFrame);
                }

                if (!searchTimeFrame.IsInvalid)
                {
                    iMapData.SearchTimeMSec = TimeFrameResolver.Resolve(searchTimeFrame);
                }

                if (!listTimeFrame.IsInvalid)
                {
                    iMapData.ListTimeMSec = TimeFrameResolver.Resolve(listTimeFrame);
                }

                if (!fetchTimeFrame.IsInvalid)
                {
                    iMapData.FetchTimeMSec = TimeFrameResolver.Resolve(fetchTimeFrame);
                }

                if (!sendTimeFrame.IsInvalid)
                {
                    iMapData.SendTimeMSec = TimeFrameResolver.Resolve(sendTimeFrame);
                }

                if (!logOutTimeFrame.IsInvalid)
                {
                    iMapData.LogOutTimeMSec = TimeFrameResolver.Resolve(logOutTimeFrame);
                }

                // The span is computed after all phase fields are set, because it reads their
                // normalized forms.
                iMapData.SpanMSec = CalculateImapSpanTimeMilliseconds(iMapData);
            }

            return iMapData;
        }

        /// <summary>
        /// Null normalized phases count as 0, e.g. dns 20, connect 30 and fetch 100 with send 0 and
        /// the rest null gives 150.
        /// </summary>
        private int CalculateImapSpanTimeMilliseconds(IMapData iMapData)
        {
            return iMapData.DnsTimeMSecNormalized + iMapData.ConnectTimeMSecNormalized + iMapData.AuthenticationTimeMSecNormalized.GetValueOrDefault() +
                    iMapData.WaitTimeMSecNormalized.GetValueOrDefault() + iMapData.SearchTimeMSecNormalized.GetValueOrDefault() + iMapData.ListTimeMSecNormalized.GetValueOrDefault() +
                    iMapData.FetchTimeMSecNormalized + iMapData.SendTimeMSecNormalized + iMapData.LogOutTimeMSecNormalized.GetValueOrDefault();
        }

        /// <summary>
        /// A missing key returns false with value set to default(T). A stored value of another type
        /// makes the cast throw InvalidCastException, e.g. a boxed int read as ushort.
        /// </summary>
        public bool TemporaryGetResultData<T>(IReadOnlyDictionary<string, object> dictionary, string key, out T value)
        {
            var result = dictionary.TryGetValue(key, out object outValue);
            value = result ? (T)outValue : default(T);
            return result;
        }
    }
}
