/*
 * Registers two maps. One builds FtpData from a metric item's typed dictionary through a custom
 * converter, and the other copies only a clamped span time into FTP test results data. The
 * converter looks up each value by key and turns TimeFrames into milliseconds through one static
 * resolver. It then adds a separately read connect time into the span.
 */
using System;
using System.Collections.Generic;
using System.Net;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

using AutoMapperUtility = MivoRia.Hawk.Synthetic.Library.AutoMapper.AutoMapperUtility;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class FtpDataProfile : Profile
    {
        public override string ProfileName => "FtpDataProfile";

        public FtpDataProfile()
        {
            CreateMap<IMetricItem, FtpData>().ConvertUsing<FtpDataMetricConverter>();
            // Only TotalTimeMSec is set; a span of zero or below becomes 0, so -5 maps to 0 and
            // 1200 stays 1200.
            CreateMap<FtpData, SyntheticNodeFtpTestResultsData>().ConvertUsing((source, destination) =>
            {
                destination.TotalTimeMSec = source.SpanMSec > 0 ? source.SpanMSec : 0;
                return destination;
            });
        }
    }

    internal class FtpDataMetricConverter : ITypeConverter<IMetricItem, FtpData>
    {
        /// <summary>
        /// A single static resolver is shared by every converter instance.
        /// </summary>
        private readonly static TimeFrameResolver TimingResolver = new TimeFrameResolver();

        /// <summary>
        /// Read from the container singleton on each access rather than held by the instance.
        /// </summary>
        private ITimingProvider _TimingProvider => TemporaryManualContainerSingleton.Instance.TimingProvider;

        public FtpData Convert(IMetricItem source, FtpData destination, ResolutionContext context)
        {
            // Connect time has no FtpData field here; it only feeds SpanMSec below and stays 0
            // when the metric is absent.
            var connectTime = 0;
            var metricData = source.MetricData;

            if (metricData == null)
            {
                return null;
            }

            // Any destination passed in is ignored; each call returns a fresh object.
            destination = new FtpData();

            if (metricData.TryGetValue("common.results.waterfall.url", out Uri hostName))
                destination.Name = NormalizeUrl(hostName);

            if (metricData.TryGetValue("common.results.host.address", out IPAddress hostAddress))
                destination.Address = hostAddress;

            if (metricData.TryGetValue("common.results.waterfall.error-code", out string ftpError))
                destination.ErrorCode = AutoMapperUtility.GetFtpErrorCode(ftpError);

            if (metricData.TryGetValue("common.results.metrics.timeframe.dns", out TimeFrame dnsTimeFrame))
                destination.DnsTimeMSec = TimingResolver.Resolve(dnsTimeFrame);

            if (metricData.TryGetValue("common.results.metrics.timeframe.connect", out TimeFrame connectTimeFrame))
                connectTime = TimingResolver.Resolve(connectTimeFrame);

            if (metricData.TryGetValue("cp-ftp.results.metrics.timeframe.upload", out TimeFrame uploadTimeFrame))
                destination.UploadFileTimeMSec = TimingResolver.Resolve(uploadTimeFrame);

            // The long is narrowed to int by an explicit cast, so a size outside int range does
            // not survive intact; the download size below does the same.
            if (metricData.TryGetValue("cp-ftp.results.metrics.upload-size", out long uploadSize))
                destination.UploadFileSize = (int)uploadSize;

            if (metricData.TryGetValue("cp-ftp.results.metrics.timeframe.download", out TimeFrame downloadTimeFrame))
                destination.DownloadFileTimeMSec = TimingResolver.Resolve(downloadTimeFrame);

            if (metricData.TryGetValue("cp-ftp.results.metrics.download-size", out long downloadSize))
                destination.DownloadFileSize = (int)downloadSize;

            if (metricData.TryGetValue("cp-ftp.results.metrics.timeframe.files-size", out TimeFrame getFileSizeTimeFrame))
                destination.GetFileSizeTimeMSec = TimingResolver.Resolve(getFileSizeTimeFrame);

            // Unlike the upload and download sizes, this size is kept as a long.
            if (metricData.TryGetValue("cp-ftp.results.metrics.get-file-size", out long getFileSize))
                destination.GetFileSize = getFileSize;

            if (metricData.TryGetValue("cp-ftp.results.metrics.timeframe.delete", out TimeFrame deleteFileTimeFrame))
                destination.DeleteFileTimeMSec = TimingResolver.Resolve(deleteFileTimeFrame);

            // Connect time is added on top of the span FtpData derives from its timings, e.g. a
            // derived 800 with a connect of 50 gives 850.
            destination.SpanMSec = destination.SpanMSecFromTimings + connectTime;

            return destination;
        }

        private string NormalizeUrl(Uri hostName)
        {
            if (hostName != null && hostName.AbsoluteUri.StartsWith("cp-"))
            {
                return hostName.AbsoluteUri.Remove(0, 3);
            }

            return hostName?.AbsoluteUri;
        }
    }
}
