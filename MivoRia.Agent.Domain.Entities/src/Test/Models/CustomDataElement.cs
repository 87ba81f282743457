/*
 * Custom test data element with enum-typed fields and its format held as a compiled Regex, where
 * CustomTestDataElementCompatibilityModel stores a string. Each explicit ICustomDataElementMutable
 * member forwards to the matching public property, so every view reads and writes one set of
 * values.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

using System.Text.RegularExpressions;

namespace MivoRia.Agent.Domain.Entities.Test.Models;

internal class CustomDataElement : ICustomDataElement, ICustomDataElementMutable
{
    public AvailableCustomTestDataFlags DataBitFlags { get; set; }
    /// <summary>
    /// DataFormat starts as null despite its type, so it must be assigned before any matching uses
    /// it.
    /// </summary>
    public Regex DataFormat { get; set; } = null!;
    public AvailableCustomTestDataType DataType { get; set; }
    public int Id { get; set; }
    public AvailableInsightModuleDataType InsightModuleDataType { get; set; }
    public AvailableCustomTestDataSourceType SourceType { get; set; }

    AvailableCustomTestDataFlags ICustomDataElementMutable.DataBitFlags
    { 
        get => DataBitFlags; 
        set => DataBitFlags = value;
    }

    /// <summary>
    /// The setter stores the Regex reference it receives, so the element and the caller share the
    /// same instance.
    /// </summary>
    Regex ICustomDataElementMutable.DataFormat 
    { 
        get => DataFormat; 
        set => DataFormat = value; 
    }

    AvailableCustomTestDataType ICustomDataElementMutable.DataType 
    { 
        get => DataType; 
        set => DataType = value;
    }

    int ICustomDataElementMutable.Id 
    { 
        get => Id; 
        set => Id = value;
    }

    AvailableInsightModuleDataType ICustomDataElementMutable.InsightModuleDataType 
    { 
        get => InsightModuleDataType; 
        set => InsightModuleDataType = value; 
    }

    AvailableCustomTestDataSourceType ICustomDataElementMutable.SourceType 
    {
        get => SourceType;
        set => SourceType = value;
    }
}
