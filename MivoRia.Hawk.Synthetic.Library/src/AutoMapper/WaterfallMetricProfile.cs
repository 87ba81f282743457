/*
 * Registers two AutoMapper maps that pass all work to custom converters: HttpMethod to
 * WinHttpMethod through HttpMethodConverter, and IMetricItem to SyntheticNodeWaterfallMetric
 * through WaterfallMetricConverter2.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.TypeConverter;
using System.Net.Http;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    /// <summary>
    /// Maps HTTP methods and metric items to their waterfall metric counterparts
    /// </summary>
    public class WaterfallMetricProfile : Profile
    {
        public override string ProfileName => nameof(WaterfallMetricProfile);

        public WaterfallMetricProfile()
        {
            CreateMap<HttpMethod, WinHttpMethod>()
                .ConvertUsing<HttpMethodConverter>();

            // ConvertUsing replaces member-by-member mapping, so the converter alone builds the
            // whole destination object.
            CreateMap<IMetricItem, SyntheticNodeWaterfallMetric>()
              .ConvertUsing<WaterfallMetricConverter2>();
        }
    }
}
