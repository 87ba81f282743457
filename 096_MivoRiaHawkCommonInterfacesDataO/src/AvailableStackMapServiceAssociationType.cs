/*
 * Byte-sized association direction: Inbound is 0 and Outbound is 1.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableStackMapServiceAssociationType : byte
    {
        Inbound     = 0,
        Outbound    = 1,
    }
}
