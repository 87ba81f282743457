/*
 * Copies a custom test data element onto its feeder flyweight. Each enum is converted by numeric
 * value, so source and destination enums must share numbering.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.TypeConverter
{
    public class TestInfoCustomTestDataConverter : ITypeConverter<TestInfoCustomTestDataElement, FeederCustomTestDataElementFlyweight>
    {
        public FeederCustomTestDataElementFlyweight Convert(TestInfoCustomTestDataElement source, FeederCustomTestDataElementFlyweight destination, ResolutionContext context)
        {
            if (destination == null)
                destination = new FeederCustomTestDataElementFlyweight();

            destination.DataBitFlags = source.DataBitFlags;
            destination.DataType = (AvailableCustomTestDataType) (int) source.DataType;
            destination.Id = source.Id;
            // Unlike the other enums, this one is cast directly from the source value.
            destination.InsightModuleDataType = (AvailableInsightModuleDataType)source.InsightModuleDataType;
            destination.SourceType = (AvailableCustomTestDataSourceType)(int)source.SourceType;
            // An absent regex data format leaves DataFormat null; otherwise its string form is
            // stored.
            destination.DataFormat = source.RegexDataFormat?.ToString();

            return destination;
        }
    }
}
