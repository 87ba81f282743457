/*
 * Turns one metric item's key/value results into an FtpData record. The profile sends every
 * IMetricItem-to-FtpData mapping to FtpDataMetricConverter. The converter reads known keys out of
 * MetricData with typed lookups and turns each time frame into milliseconds through one shared
 * TimeFrameResolver. It sets a field only when that field's key is present. Connect time has no
 * field of its own and is only added into the total span at the end.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System;
using System.Net;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class FtpDataProfile : Profile
    {
        public override string ProfileName => "FtpDataProfile";

        public FtpDataProfile()
        {
            // ConvertUsing hands the whole conversion to the converter, so AutoMapper does not map
            // FtpData member by member.
            this.CreateMap<IMetricItem, FtpData>().ConvertUsing<FtpDataMetricConverter>();
        }
    }

    internal class FtpDataMetricConverter : ITypeConverter<IMetricItem, FtpData>
    {
        /// <summary>
        /// Static, so every converter instance shares this one resolver.
        /// </summary>
        private static readonly TimeFrameResolver TimingResolver = new TimeFrameResolver();

        private ITimingProvider _TimingProvider => TemporaryManualContainerSingleton.Instance.TimingProvider;

        public FtpData Convert(IMetricItem source, FtpData destination, ResolutionContext context)
        {
            // Collects durations that count toward SpanMSec but have no FtpData field; only the
            // connect time is added here.
            var metricSpanMilliseconds = 0;

            var dictionary = source.MetricData;

            // A null MetricData gives null rather than an empty FtpData.
            if (dictionary == null)
                return null;

            // Any destination passed in is replaced, so each conversion starts from a fresh object
            // and absent keys leave fields at their defaults.
            destination = new FtpData();

            if (dictionary.TryGetValue("common.results.waterfall.url", out Uri testedUrl))
            {
                destination.Name = this.NormalizeUrl(testedUrl);
            }

            if (dictionary.TryGetValue("common.results.host.address", out IPAddress ipAddress))
            {
                destination.Address = ipAddress;
            }

            if (dictionary.TryGetValue("common.results.waterfall.error-code", out string commonErrorCode))
            {
                destination.ErrorCode = AutoMapperUtility.GetFtpErrorCode(commonErrorCode);
            }

            if (dictionary.TryGetValue("common.results.metrics.timeframe.dns", out MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame timeFrame))
            {
                destination.DnsTimeMSec = TimingResolver.Resolve(timeFrame);
            }

            if (dictionary.TryGetValue("common.results.metrics.timeframe.connect", out MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame connTimeFrame))
            {
                metricSpanMilliseconds += TimingResolver.Resolve(connTimeFrame);
            }

            // Upload

            if (dictionary.TryGetValue("cp-ftp.results.metrics.timeframe.upload", out MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame uploadTimeFrame))
            {
                destination.UploadFileTimeMSec = TimingResolver.Resolve(uploadTimeFrame);
            }

            if (dictionary.TryGetValue("cp-ftp.results.metrics.upload-size", out long uploadSize))
            {
                destination.UploadFileSize = (int)uploadSize;
            }

            // download

            if (dictionary.TryGetValue("cp-ftp.results.metrics.timeframe.download", out MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame downloadTimeFrame))
            {
                destination.DownloadFileTimeMSec = TimingResolver.Resolve(downloadTimeFrame);
            }

            if (dictionary.TryGetValue("cp-ftp.results.metrics.download-size", out long downloadSize))
            {
                destination.DownloadFileSize = (int)downloadSize;
            }

            // Get File

            if (dictionary.TryGetValue("cp-ftp.results.metrics.timeframe.files-size", out MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame getFileTimeFrame))
            {
                destination.GetFileSizeTimeMSec = TimingResolver.Resolve(getFileTimeFrame);
            }

            if (dictionary.TryGetValue("cp-ftp.results.metrics.get-file-size", out long getFileSize))
            {
                destination.GetFileSize = getFileSize;
            }

            // Delete

            if (dictionary.TryGetValue("cp-ftp.results.metrics.timeframe.delete", out MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame deleteTimeFrame))
            {
                destination.DeleteFileTimeMSec = TimingResolver.Resolve(deleteTimeFrame);
            }

            // The total span is the object's own timing-based span plus the connect time. For
            // example, a SpanMSecFromTimings of 200 and a 40 ms connect frame give 240.
            destination.SpanMSec = destination.SpanMSecFromTimings + metricSpanMilliseconds;

            return destination;
        }

        private string NormalizeUrl(Uri hostName)
        {
            // The "cp-" prefix of the url scheme is not part of the host address, so only the base address without it is kept
            return (hostName != null && hostName.AbsoluteUri.StartsWith("cp-")) ? hostName.AbsoluteUri.Remove(0, 3) : hostName.AbsoluteUri;
        }
    }
}
