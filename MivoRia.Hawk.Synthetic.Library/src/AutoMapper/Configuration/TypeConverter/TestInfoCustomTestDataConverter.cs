/*
 * Copies a custom test data element onto its feeder flyweight, reusing a given destination or
 * creating one. The three numeric type fields become feeder enums by plain casts, which keep
 * values that have no named member.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.TypeConverter
{
	public class TestInfoCustomTestDataConverter : ITypeConverter<TestInfoCustomTestDataElement, FeederCustomTestDataElementFlyweight>
	{
		#region ITypeConverter<TestInfoCustomTestDataElement,FeederCustomTestDataElementFlyweight> Members

		public FeederCustomTestDataElementFlyweight Convert(TestInfoCustomTestDataElement source, FeederCustomTestDataElementFlyweight destination, ResolutionContext context)
		{
			if (destination == null)
			{
				destination = new FeederCustomTestDataElementFlyweight();
			}
			destination.DataBitFlags = source.DataBitFlags;
			destination.DataType = (AvailableCustomTestDataType)source.DataType;
			destination.Id = source.Id;
			destination.InsightModuleDataType = (AvailableInsightModuleDataType)source.InsightModuleDataType;
			destination.SourceType= (AvailableCustomTestDataSourceType)source.SourceType;
			// The regex format is stored as its string form; a null format stays null.
			destination.DataFormat = source.RegexDataFormat?.ToString();
			return destination;
		}
		#endregion
	}
}
