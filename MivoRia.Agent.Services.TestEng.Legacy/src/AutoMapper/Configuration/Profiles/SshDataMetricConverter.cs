/*
 * Turns one metric item's key-value metric bag into an SSH result object for the SSH profile. Each
 * field is copied only when its key is present with the requested type, so absent metrics leave
 * the new object's defaults. Timing values pass through one shared resolver, while the error code
 * and host fingerprint go through utility conversions.
 */
#region Using Directives

using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

#endregion


using AutoMapperUtility = MivoRia.Hawk.Synthetic.Library.AutoMapper.AutoMapperUtility;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    internal class SshDataMetricConverter
        : ITypeConverter<IMetricItem, SshData>
    {
        /// <summary>
        /// Static, so a single resolver instance serves every conversion this converter performs.
        /// </summary>
        private static readonly TimeFrameResolver TimingResolver = new TimeFrameResolver();

        #region ITypeConverter<IMetricItem,SshData> Members

        /// <summary>
        /// The passed-in destination is never reused: a fresh SshData is always built and returned.
        /// With no metric bag at all the result is null rather than an empty object.
        /// </summary>
        public SshData Convert(IMetricItem source, SshData destination, ResolutionContext context)
        {
            var msource = source.MetricData;

            if (msource == null) return null;

            destination = new SshData();

            if (msource.TryGetValue("common.results.host.name", out string hostName))
                destination.Host = hostName;

            if (msource.TryGetValue("common.results.host.address", out System.Net.IPAddress hostAddress))
                destination.Address = hostAddress;

            // The port value type is cast explicitly to ushort, the width the destination stores.
            if (msource.TryGetValue("common.results.host.address.port", out InternetPort port))
                destination.Port = (ushort) port;

            // The raw string code is translated by the shared utility rather than copied, so the
            // destination holds the utility's SSH error representation.
            if (msource.TryGetValue("common.results.waterfall.error-code", out string errorCode))
                destination.ErrorCode = AutoMapperUtility.GetSshErrorCode(errorCode);

            if (msource.TryGetValue("common.results.metrics.timeframe.dns", out TimeFrame timeDns))
                destination.DnsTimeMSec = TimingResolver.Resolve(timeDns); // DOES NOT RECONCILE HERE, this is a remote metric that can be unknown

            if (msource.TryGetValue("common.results.metrics.timeframe.connect", out TimeFrame timeConnect))
                destination.ConnectTimeMSec = TimingResolver.Resolve(timeConnect); // DOES NOT RECONCILE HERE, this is a remote metric that can be unknown

            // Unlike DNS and connect above, these SSH-phase timings carry no remark about being
            // unknown, but they go through the same resolver call.
            if (msource.TryGetValue("cp-ssh.results.metrics.key-exchange-time", out TimeFrame timeKex))
                destination.KeyExchangeTimeMSec = TimingResolver.Resolve(timeKex);

            if (msource.TryGetValue("cp-ssh.results.metrics.authentication-time", out TimeFrame timeAuth))
                destination.AuthenticationTimeMSec = TimingResolver.Resolve(timeAuth);

            if (msource.TryGetValue("cp-ssh.results.metrics.command-execution-time", out TimeFrame timeCmd))
                destination.ExecCommandTimeMSec = TimingResolver.Resolve(timeCmd);

            if (msource.TryGetValue("cp-ssh.results.metrics.command-execution-result-text", out string execCmdResult))
                destination.ExecCommandResults = execCmdResult;

            if (msource.TryGetValue("cp-ssh.results.metrics.command-execution-bytes", out int execCmdResultBytes))
                destination.ExecCommandResultsBytes = execCmdResultBytes;

            // Read as a nullable uint, so a stored null return code passes through as null.
            if (msource.TryGetValue("cp-ssh.results.metrics.command-execution-return-code", out uint? execCmdRet))
                destination.ReturnCode = execCmdRet;

            // The fingerprint bytes are stored as a hex string produced by the shared utility.
            if (msource.TryGetValue("cp-ssh.results.metrics.host-fingerprint", out byte[] hostKeyBytes))
                destination.HostSignature = AutoMapperUtility.ConvertByteArrayToHexString(hostKeyBytes);

            return destination;
        }

        #endregion
    }
}
