/*
 * Describes one custom test data element in two forms. ICustomDataElement exposes getters only,
 * each tagged with the IFeederCustomTestDataElementFlyweight property it is mapped to.
 * ICustomDataElementMutable exposes the same six members with setters and, apart from Id, no
 * mapping attributes. The mutable interface does not inherit the read-only one, so a type that
 * must serve both roles has to implement each.
 */
using System.Text.RegularExpressions;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    [SourceEntityMapping(typeof(IFeederCustomTestDataElementFlyweight))]
    public interface ICustomDataElement
    {
        [SourceEntityMapping(typeof(IFeederCustomTestDataElementFlyweight), PropertyName = "DataBitFlags")]
        AvailableCustomTestDataFlags DataBitFlags { get; }

        /// <summary>
        /// The format is held as a Regex object rather than a pattern string, so consumers match
        /// against it directly.
        /// </summary>
        [SourceEntityMapping(typeof(IFeederCustomTestDataElementFlyweight), PropertyName = "DataFormat")]
        Regex DataFormat { get; }

        [SourceEntityMapping(typeof(IFeederCustomTestDataElementFlyweight), PropertyName = "DataType")]
        AvailableCustomTestDataType DataType { get; }

        [CpValueType("TBD database id")]
        [SourceEntityMapping(typeof(IFeederCustomTestDataElementFlyweight), PropertyName = "Id")]
        int Id { get; }

        [SourceEntityMapping(typeof(IFeederCustomTestDataElementFlyweight), PropertyName = "InsightModuleDataType")]
        AvailableInsightModuleDataType InsightModuleDataType { get; }

        [SourceEntityMapping(typeof(IFeederCustomTestDataElementFlyweight), PropertyName = "SourceType")]
        AvailableCustomTestDataSourceType SourceType { get; }
    }

    /// <summary>
    /// Setter counterpart of ICustomDataElement: the member order differs, but names and types
    /// match one to one.
    /// </summary>
    public interface ICustomDataElementMutable
    {
        [CpValueType("TBD database id")]
        int Id { get; set; }
        AvailableCustomTestDataFlags DataBitFlags { get; set; }
        Regex DataFormat { get; set; }
        AvailableCustomTestDataType DataType { get; set; }
        AvailableInsightModuleDataType InsightModuleDataType { get; set; }
        AvailableCustomTestDataSourceType SourceType { get; set; }
    }
}
