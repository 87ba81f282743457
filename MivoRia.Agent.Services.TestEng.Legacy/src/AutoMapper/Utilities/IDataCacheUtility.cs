namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities
{
    /// <summary>
    /// Supplies cached body data for a raw response body, keyed by that body.
    /// </summary>
    public interface IDataCacheUtility
    {
        /// <summary>
        /// Gets the data for the passed in raw body from the cache.
        /// </summary>
        byte[] GetDataFromCache(byte[] rawBody);
    }
}
