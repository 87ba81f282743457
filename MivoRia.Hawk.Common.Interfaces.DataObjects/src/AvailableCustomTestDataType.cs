using ProtoBuf;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Stores the custom test data configuration types.
/// </summary>
[ProtoContract]
public enum AvailableCustomTestDataType
{
/// <summary>
/// These are protobuf wire values; Dimension 0 is also the protobuf default.
/// </summary>
[ProtoEnum]
Dimension = 0,

[ProtoEnum]
Metric = 1,
        // members the BackEndDataObjects code (022/084) uses
        BrandPerformanceIndicator = 2,
        BrandPerformanceTracepoint = 3,
        LightStream = 4,
        Partition = 5
    }
}
