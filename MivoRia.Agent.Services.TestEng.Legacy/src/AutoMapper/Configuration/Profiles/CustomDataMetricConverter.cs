/*
 * Turns a custom monitor's metric dictionary into an SshData record. Convert looks up four fixed
 * keys: error code, command execution time, command output and return code. A field is set only
 * when its key's lookup succeeds; otherwise it keeps the default of a fresh SshData. Execution
 * time goes through a static resolver that every converter instance shares.
 */
using System;
using System.Collections.Generic;
using System.Text;

using AutoMapper;

using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

using AutoMapperUtility = MivoRia.Hawk.Synthetic.Library.AutoMapper.AutoMapperUtility;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    using Domain.ValueTypes.Time;
    using Monitor.Domain.Entities;

    /// <summary>
    /// Handles mapping Custom Monitor Data Metric into SshData
    /// </summary>
    class CustomDataMetricConverter : ITypeConverter<IMetricItem, SshData>
    {
        /// <summary>
        /// Static, so all converter instances use this one resolver for TimeFrame values.
        /// </summary>
        private static readonly TimeFrameResolver TimingResolver = new TimeFrameResolver();

        ITimingProvider _TimingProvider => TemporaryManualContainerSingleton.Instance.TimingProvider;

        /// <summary>
        /// Converts a <see cref="IMetricItem"/> data item to <see cref="SshData"/>.
        /// </summary>
        /// <param name="source">The object to convert.</param>
        /// <param name="destination">The destination object, if it already exists.</param>
        /// <param name="context">The resolution context.</param>
        /// <returns>The converted data.</returns>
        public SshData Convert(IMetricItem source, SshData destination, ResolutionContext context)
        {
            IReadOnlyDictionary<string, object> metricData = source.MetricData;
            // A missing dictionary yields null rather than an empty SshData.
            if (metricData == null)
                return null;

            // Any destination AutoMapper passes in is replaced, so each result is a new object.
            destination = new SshData();

            if (metricData.TryGetValue("common.results.waterfall.error-code", out string errorCode))
                destination.ErrorCode = AutoMapperUtility.GetCustomErrorCode(errorCode);

            if (metricData.TryGetValue("cp-shell.results.command-execution-time", out TimeFrame execTiming))
                destination.ExecCommandTimeMSec = TimingResolver.Resolve(execTiming);

            if (metricData.TryGetValue("cp-shell.results.command-execution-output", out string results))
            {
                destination.ExecCommandResults = results;
                // Counts UTF-8 bytes, not characters, so output "é" gives 1 character but 2 bytes.
                destination.ExecCommandResultsBytes = Encoding.UTF8.GetByteCount(results.ToCharArray());
            }

            // The out type is nullable, so a successful lookup can still assign null.
            if (metricData.TryGetValue("cp-shell.results.command-return-code", out uint? returnCode))
                destination.ReturnCode = returnCode;

            return destination;
        }
    }
}
