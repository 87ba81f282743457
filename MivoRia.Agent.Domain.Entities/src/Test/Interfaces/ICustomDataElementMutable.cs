/*
 * Declares a settable form of the custom data element with the same types, with no mapping
 * attributes. DataFormat is assigned as a compiled Regex rather than as pattern text.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using System.Text.RegularExpressions;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
/// Writable mirror of ICustomDataElement.
/// </summary>
public interface ICustomDataElementMutable
{
    AvailableCustomTestDataFlags DataBitFlags { get; set; }
    Regex DataFormat { get; set; }
    AvailableCustomTestDataType DataType { get; set; }
    [CpValueType( "TBD database id" )]
    int Id { get; set; }
    AvailableInsightModuleDataType InsightModuleDataType { get; set; }
    AvailableCustomTestDataSourceType SourceType { get; set; }
}
