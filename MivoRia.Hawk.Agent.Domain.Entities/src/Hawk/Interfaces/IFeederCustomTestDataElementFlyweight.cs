/*
 * Describes one custom test data element by id: its data type, source type, flag set, format
 * string and insight module data type, offered as a get-only view and a settable view.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederCustomTestDataElementFlyweight
    {
        AvailableCustomTestDataFlags DataBitFlags { get; }
        /// <summary>
        /// Free text; the contract does not link its content to DataType.
        /// </summary>
        string DataFormat { get; }
        AvailableCustomTestDataType DataType { get; }
        int Id { get; }
        AvailableInsightModuleDataType InsightModuleDataType { get; }
        AvailableCustomTestDataSourceType SourceType { get; }
    }

    public interface IFeederCustomTestDataElementFlyweightMutable
    {
        AvailableCustomTestDataFlags DataBitFlags { get; set; }
        string DataFormat { get; set; }
        AvailableCustomTestDataType DataType { get; set; }
        int Id { get; set; }
        AvailableInsightModuleDataType InsightModuleDataType { get; set; }
        AvailableCustomTestDataSourceType SourceType { get; set; }
    }
}
