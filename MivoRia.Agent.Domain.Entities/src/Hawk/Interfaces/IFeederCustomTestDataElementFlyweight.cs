/*
 * Exposes a get-only custom test data element: its data type, source type, module data type, a
 * format string and a set of data flags.
 */
using System;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederCustomTestDataElementFlyweight
    {
        AvailableCustomTestDataFlags DataBitFlags { get; }
        string DataFormat { get; }
        AvailableCustomTestDataType DataType { get; }
        int Id { get; }
        AvailableInsightModuleDataType InsightModuleDataType { get; }
        AvailableCustomTestDataSourceType SourceType { get; }
        byte Version { get; }
    }
}
