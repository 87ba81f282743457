/*
 * Registers two AutoMapper whole-object conversions: System.Net.Http.HttpMethod to WinHttpMethod
 * through HttpMethodConverter, and IMetricItem to SyntheticNodeWaterfallMetric through
 * WaterfallMetricConverter2. Each converter builds the entire destination, so no member-by-member
 * mapping applies.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TypeConverter;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
    public class WaterfallMetricProfile : Profile
    {
        public override string ProfileName => nameof(WaterfallMetricProfile);

        public WaterfallMetricProfile()
        {
            CreateMap<System.Net.Http.HttpMethod, WinHttpMethod>()
                .ConvertUsing<HttpMethodConverter>(); 

            CreateMap<IMetricItem, SyntheticNodeWaterfallMetric>()
                .ConvertUsing<WaterfallMetricConverter2>();
        }
    }
}
