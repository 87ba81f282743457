/*
 * Turns one SSH metric item into an SshData record. The profile hands the whole pair to
 * SshDataMetricConverter, so AutoMapper's member-by-member mapping is not used here. The converter
 * looks up each known key in the item's metric data and copies text, addresses and counts as they
 * are. It turns time frames into milliseconds through one shared resolver, and passes the error
 * code and host fingerprint through AutoMapperUtility helpers. A missing key leaves its property
 * at the default a new SshData starts with.
 */
using System.Net;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using AutoMapper;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class SshDataProfile : Profile
    {
        public override string ProfileName
        {
            get { return "SshDataProfile"; }
        }

        public SshDataProfile()
        {
            #region Language IMetricItem <=> SshData
            //  Map ssh metric optimized at its own profile
            CreateMap<IMetricItem, SshData>()
                .ConvertUsing<SshDataMetricConverter>();
            #endregion
        }
    }

    //  Optimized as separated profile
    // ~ IMetricItem => SshData
    internal class SshDataMetricConverter : ITypeConverter<IMetricItem, SshData>
    {
        /// <summary>
        /// Being static, this one resolver instance serves every conversion and turns each
        /// TimeFrame into the millisecond values stored below.
        /// </summary>
        private static readonly TimeFrameResolver TimingResolver = new TimeFrameResolver();

        /// <summary>
        /// The destination AutoMapper passes in is never reused: a new SshData is always built. A
        /// null MetricData yields null rather than an empty record. Each field is filled on its
        /// own, so a partial metric set gives a partly filled record.
        /// </summary>
        public SshData Convert(IMetricItem source, SshData destination, ResolutionContext context)
        {
            var metricData = source.MetricData;
            if (metricData == null)
            {
                return null;
            }

            destination = new SshData();

            // common.results
            if (metricData.TryGetValue("common.results.host.name", out string host))
            {
                destination.Host = host;
            }

            if (metricData.TryGetValue("common.results.host.address", out IPAddress address))
            {
                destination.Address = address;
            }

            if (metricData.TryGetValue("common.results.host.address.port", out InternetPort port))
            {
                // InternetPort is narrowed to ushort through its explicit conversion.
                destination.Port = (ushort) port;
            }

            if (metricData.TryGetValue("common.results.waterfall.error-code", out string errorCode))
            {
                // The raw error-code text is not stored; GetSshErrorCode translates it into the
                // record's error code.
                destination.ErrorCode = AutoMapperUtility.GetSshErrorCode(errorCode);
            }

            // common.results.metrics   
            if (metricData.TryGetValue("common.results.metrics.timeframe.dns", out TimeFrame dnsTimeFrame))
            {
                // The DNS and connect timings use the common keys and the SSH-specific timings
                // below use the cp-ssh prefix, but all of them go through the same resolver.
                destination.DnsTimeMSec = TimingResolver.Resolve(dnsTimeFrame);
            }

            if (metricData.TryGetValue("common.results.metrics.timeframe.connect", out TimeFrame connectTimeFrame))
            {
                destination.ConnectTimeMSec = TimingResolver.Resolve(connectTimeFrame);
            }

            // cp-ssh.results.metrics
            if (metricData.TryGetValue("cp-ssh.results.metrics.key-exchange-time", out TimeFrame keyExchangeTimeFrame))
            {
                destination.KeyExchangeTimeMSec = TimingResolver.Resolve(keyExchangeTimeFrame);
            }

            if (metricData.TryGetValue("cp-ssh.results.metrics.authentication-time", out TimeFrame authenticationTimeFrame))
            {
                destination.AuthenticationTimeMSec = TimingResolver.Resolve(authenticationTimeFrame);
            }

            if (metricData.TryGetValue("cp-ssh.results.metrics.command-execution-time", out TimeFrame execCommandTimeFrame))
            {
                destination.ExecCommandTimeMSec = TimingResolver.Resolve(execCommandTimeFrame);
            }

            if (metricData.TryGetValue("cp-ssh.results.metrics.command-execution-result-text", out string commandResult))
            {
                destination.ExecCommandResults = commandResult;
            }

            if (metricData.TryGetValue("cp-ssh.results.metrics.command-execution-bytes", out int commandBytes))
            {
                destination.ExecCommandResultsBytes = commandBytes;
            }

            if (metricData.TryGetValue("cp-ssh.results.metrics.command-execution-return-code", out uint? retCode))
            {
                destination.ReturnCode = retCode;
            }

            if (metricData.TryGetValue("cp-ssh.results.metrics.host-fingerprint", out byte[] fingerprint))
            {
                // The fingerprint is kept as the hex text AutoMapperUtility builds from the bytes,
                // not as the raw byte array.
                destination.HostSignature = AutoMapperUtility.ConvertByteArrayToHexString(fingerprint);
            }

            // The record is returned even if no key matched, in which case every property holds
            // its default.
            return destination;
        }
    }
}
