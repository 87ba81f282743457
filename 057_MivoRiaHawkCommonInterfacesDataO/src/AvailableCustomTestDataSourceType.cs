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
PerformanceMark = 2
}
}
