/*
 * Turns a metric item's key/value results into a fresh SshData. It copies the error code, the
 * command run time, the command output with its UTF-8 size, and the return code, each only when
 * its key holds a value of the expected type. Without a metric dictionary the result is null, and
 * a caller-supplied destination is never reused.
 */
using System.Text;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.TypeConverter;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{

	internal class CustomDataMetricConverter : ITypeConverter<IMetricItem, SshData>
	{
		/// <summary>
		/// Shared by all instances; it turns the command execution TimeFrame into the value stored
		/// on ExecCommandTimeMSec.
		/// </summary>
		private static readonly TimeFrameResolver TimingResolver = new TimeFrameResolver();

		private ITimingProvider _TimingProvider => TemporaryManualContainerSingleton.Instance.TimingProvider;

		public SshData Convert(IMetricItem source, SshData destination, ResolutionContext context)
		{
			var dictionaryMetricData = source.MetricData;
			if (dictionaryMetricData == null) { return null; }
			destination = new SshData();

			if (dictionaryMetricData.TryGetValue<string>("common.results.waterfall.error-code", out string tempWaterfallErrorCode))
			{
				destination.ErrorCode = AutoMapperUtility.GetCustomErrorCode(tempWaterfallErrorCode);
			}
			if (dictionaryMetricData.TryGetValue<TimeFrame>("cp-shell.results.command-execution-time", out var tempCommandExecutionTime))
			{
				destination.ExecCommandTimeMSec = TimingResolver.Resolve(tempCommandExecutionTime);
			}
			if (dictionaryMetricData.TryGetValue<string>("cp-shell.results.command-execution-output", out var tempCommandExecutionOutput))
			{
				destination.ExecCommandResults = tempCommandExecutionOutput;
				// Records the encoded size, not the character count: an output of "héllo" is 5
				// characters but 6 UTF-8 bytes.
				destination.ExecCommandResultsBytes = Encoding.UTF8.GetByteCount(tempCommandExecutionOutput
					.ToCharArray());
			}
			if (dictionaryMetricData.TryGetValue<uint?>("cp-shell.results.command-return-code", out var tempCommandReturnCode))
			{
				destination.ReturnCode = tempCommandReturnCode;
			}
			return destination;
		}
	}
}
