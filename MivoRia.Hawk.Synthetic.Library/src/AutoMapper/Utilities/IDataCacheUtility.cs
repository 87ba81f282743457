/*
 * Contract that takes a raw body as bytes and returns bytes got from a cache.
 */
namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities
{
    public interface IDataCacheUtility
    {
        byte[] GetDataFromCache(byte[] rawBody);
    }
}
