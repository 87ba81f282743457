namespace MivoRia.Agent.Foundation.IO.Enums
{
    public enum CacheStatus
    {
        /// <summary>
        /// Nothing written yet, and no buffer is allocated.
        /// </summary>
        New,        //new cache stream   
        /// <summary>
        /// All data is held in memory.
        /// </summary>
        Resident,   //MemoryStream
        /// <summary>
        /// Data lives in the file, either as a spill or in read mode.
        /// </summary>
        External,   //FileStream

        /// <summary>
        /// Names used by Hosting's cache entries: no stream yet, data held in memory, data in its file.
        /// </summary>
        Unknown = -1,
        Created = Resident,
        Saved = External,

        /// <summary>
        /// Names used by the plug-ins (SNO 070, General CLI 066): nothing written yet, data held in memory, data in its file.
        /// </summary>
        NotInitialized = New,
        Buffered = Resident,
        Cached = Resident,
        Indexed = External
    }
}
