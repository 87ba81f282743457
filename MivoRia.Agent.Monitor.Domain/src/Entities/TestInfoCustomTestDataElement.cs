/*
 * Describes one custom data element of a test: data flags, source and data type codes, an insight
 * module data type, an id and a regex for its format.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities
{
    using global::System.Text.RegularExpressions;

    public class TestInfoCustomTestDataElement
    {
        public TestInfoCustomTestDataElement()
        {
        }

        public TestInfoCustomTestDataElement(int dataBitFlags, int insightModuleDataType, Byte sourceType, Byte dataType, Regex regexDataFormat, int id)
        {
            DataBitFlags = dataBitFlags;
            InsightModuleDataType = insightModuleDataType;
            SourceType = sourceType;
            DataType = dataType;
            // The Regex instance is stored as given, so its pattern and options are fixed by
            // whoever built it.
            RegexDataFormat = regexDataFormat;
            Id = id;
        }

        public int DataBitFlags { get; set; }
        public Byte DataType { get; set; }
        public int Id { get; set; }
        public int InsightModuleDataType { get; set; }
        public Regex RegexDataFormat { get; set; }
        public Byte SourceType { get; set; }
    }
}
