/*
 * Holds CustomDataElement's fields as plain values: int and byte where that class uses
 * enumerations, and a string DataFormat where it holds a Regex.
 */
namespace MivoRia.Agent.Domain.Models.Compatibility
{
    public class CustomTestDataElementCompatibilityModel
    {
        public int DataBitFlags { get; internal set; }

        public int InsightModuleDataType { get; internal set; }

        public byte SourceType { get; internal set; }

        public byte DataType { get; internal set; }

        public string DataFormat { get; internal set; }

        public int Id { get; internal set; }
    }
}
