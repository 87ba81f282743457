/*
 * Describes one custom data element of a test by flags, type codes, an id and a Regex format. The
 * Regex instance is stored by reference, so elements built from the same object share it. The
 * parameterless constructor leaves the Regex null and the numbers zero.
 */
using System.Text.RegularExpressions;

namespace MivoRia.Agent.Monitor.Domain.Entities
{
    public class TestInfoCustomTestDataElement
    {
        public TestInfoCustomTestDataElement ()
        {
        }
        
        public TestInfoCustomTestDataElement (int dataBitFlags, int insightModuleDataType, byte sourceType, byte dataType, Regex regexDataFormat, int id)
        {
            this.DataBitFlags = dataBitFlags;
            this.InsightModuleDataType = insightModuleDataType;
            this.SourceType = sourceType;
            this.DataType = dataType;
            this.RegexDataFormat = regexDataFormat;
            this.Id = id;
        }

        public int DataBitFlags { get; set; }
        public byte DataType { get; set; }
        public int Id { get; set; }
        public int InsightModuleDataType { get; set; }
        public Regex RegexDataFormat { get; set; }
        public byte SourceType { get; set; }
    }
}
