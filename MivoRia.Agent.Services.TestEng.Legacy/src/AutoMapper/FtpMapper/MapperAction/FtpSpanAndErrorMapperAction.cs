/*
 * Runs after member mapping and sets the FTP error code from the metric data. It then recomputes
 * SpanMSec from the timing fields that were just populated.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper.MapperAction
{
    internal class FtpSpanAndErrorMapperAction : IMappingAction<IMetricItem, FtpData>
    {
        public void Process(IMetricItem source, FtpData destination, ResolutionContext context)
        {
            // When the key is absent, ErrorCode keeps whatever value it already had.
            if(source.MetricData.TryGetValue("common.results.waterfall.error-code", out string errorCode))
            {
                AvailableFtpErrorCode availableErrorCode = AvailableFtpErrorCode.NotClassified;

                // Null, empty and unrecognised codes all end up as NotClassified.
                if (!string.IsNullOrEmpty(errorCode) && !FtpMapperConstants.FtpErrorCodeDict.TryGetValue(errorCode, out availableErrorCode))
                    availableErrorCode = AvailableFtpErrorCode.NotClassified;

                destination.ErrorCode = availableErrorCode;
            }

            // SpanMSec is always overwritten; because this runs as an AfterMap, the timing members
            // are already resolved.
            destination.SpanMSec = destination.SpanMSecFromTimings;
        }
    }
}
