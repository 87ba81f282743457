/*
 * Numeric form of a custom test data element. DataFormat is a string here, where CustomDataElement
 * holds a compiled Regex.
 */
namespace MivoRia.Agent.Domain.Models.Compatibility;

public class CustomTestDataElementCompatibilityModel
{
    public int DataBitFlags { get; internal set; }
    public int InsightModuleDataType { get; internal set; }
    public byte SourceType { get; internal set; }
    public byte DataType { get; internal set; }
    public string? DataFormat { get; internal set; }
    public int Id { get; internal set; }
}
