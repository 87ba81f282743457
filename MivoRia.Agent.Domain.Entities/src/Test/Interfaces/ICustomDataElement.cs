/*
 * Exposes a read-only view of one custom test data element. Every property names its flyweight
 * source member in a SourceEntityMapping PropertyName string, so a rename on the flyweight side
 * has to be copied here by hand. The same id and CpValueType convention as the other test entities
 * applies to Id.
 */
using System.Text.RegularExpressions;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
/// DataFormat arrives already compiled as a Regex; the flyweight source field is converted while
/// mapping.
/// </summary>
[SourceEntityMapping( typeof( IFeederCustomTestDataElementFlyweight ) )]
public interface ICustomDataElement
{
    [SourceEntityMapping( typeof( IFeederCustomTestDataElementFlyweight ), PropertyName = "DataBitFlags" )]
    AvailableCustomTestDataFlags DataBitFlags { get; }

    /// <summary>
    /// Holds a Regex object rather than pattern text, so callers match against it directly. A
    /// pattern that fails to compile has to be dealt with during mapping, because no Regex instance
    /// can exist for it.
    /// </summary>
    [SourceEntityMapping( typeof( IFeederCustomTestDataElementFlyweight ), PropertyName = "DataFormat" )]
    Regex DataFormat { get; }

    [SourceEntityMapping( typeof( IFeederCustomTestDataElementFlyweight ), PropertyName = "DataType" )]
    AvailableCustomTestDataType DataType { get; }

    [SourceEntityMapping( typeof( IFeederCustomTestDataElementFlyweight ), PropertyName = "Id" )]
    [CpValueType( "TBD database id" )]
    int Id { get; }

    [SourceEntityMapping( typeof( IFeederCustomTestDataElementFlyweight ), PropertyName = "InsightModuleDataType" )]
    AvailableInsightModuleDataType InsightModuleDataType { get; }

    [SourceEntityMapping( typeof( IFeederCustomTestDataElementFlyweight ), PropertyName = "SourceType" )]
    AvailableCustomTestDataSourceType SourceType { get; }
}
