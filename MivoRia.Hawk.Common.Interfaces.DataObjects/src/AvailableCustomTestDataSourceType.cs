using ProtoBuf;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Stores the variable data source types.
/// </summary>
[ProtoContract]
public enum AvailableCustomTestDataSourceType
{
/// <summary>
/// ProtoEnum keeps these wire values for protobuf-net, so changing a number breaks data already
/// exchanged.
/// </summary>
[ProtoEnum]
HttpHeader = 0,

[ProtoEnum]
HttpContent = 1,

[ProtoEnum]
PerformanceMark = 2,
        // members the BackEndDataObjects code (022/084) uses
        Default = 3,
        Header = 4,
        HttpContentResponse = 5,
        HttpHeadersResponse = 6,
        InsightModuleData = 7,
        // names used by the Hawk synthetic library (009)
        Content = HttpContent,
        // names used by BackEndDataObjects' DebugOnErrorBaseSyntheticNodeTestResultsData
        Headers = HttpHeader, Response = HttpContent
    }
}
