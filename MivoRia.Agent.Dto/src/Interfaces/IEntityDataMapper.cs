/*
 * Internal contract for converting one data value between two types.
 */
namespace MivoRia.Agent.Dto.Interfaces
{
    internal interface IEntityDataMapper
    {
        TDstValue MapData<TSrcValue, TDstValue>(TSrcValue data);
    }
}
