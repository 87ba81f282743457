namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestCompatibility;

/// <summary>
/// Custom Test Data Element Compatibility details (primarily used for Retroactive)
/// </summary>
public class CustomTestDataElementCompatibilityModel
{
    /// <summary>
    /// Bit flags representing the test monitors or custom test data element(s) data type(s)
    /// </summary>
    public int DataBitFlags { get; internal set; }

    /// <summary>
    /// Unique ID (when sourced from a CWI "plugin")
    /// </summary>
    public int InsightModuleDataType { get; internal set; }

    /// <summary>
    /// Data source type ID (i.e. monitors or insight module, i.e. "Plugin" in old admin tool)
    /// </summary>
    public byte SourceType { get; internal set; }
    
    /// <summary>
    /// Normalized data type ID (object not found, integer, real, text, date time or boolean)
    /// </summary>
    public byte DataType { get; internal set; }
    
    /// <summary>
    /// C# data format string/mask (prebuilt)
    /// </summary>
    public string DataFormat { get; internal set; }

    /// <summary>
    /// Unique ID
    /// </summary>
    public int Id { get; internal set; }
}
