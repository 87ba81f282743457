/*
 * Lists binary serialization formats by implicit value: Default is 0, Bson 1 and ProtoBuf 2.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum BinarySerializationFormat
    {
        Default,
        Bson,
        ProtoBuf
    }
}
