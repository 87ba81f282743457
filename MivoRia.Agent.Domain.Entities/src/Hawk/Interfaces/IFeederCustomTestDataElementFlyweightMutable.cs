/*
 * Settable twin of the custom test data element, with the same id, flags, format string, data
 * type, source type, module data type and version.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederCustomTestDataElementFlyweightMutable
    {
        AvailableCustomTestDataFlags DataBitFlags { get; set; }
        string DataFormat { get; set; }
        AvailableCustomTestDataType DataType { get; set; }
        int Id { get; set; }
        AvailableInsightModuleDataType InsightModuleDataType { get; set; }
        AvailableCustomTestDataSourceType SourceType { get; set; }
        byte Version { get; set; }
    }
}
