namespace MivoRia.Agent.Foundation.IO.Enums {
  /// <summary>
  ///   Storage state of a CachingMemoryStream.
  ///   - New is the default mode; the memory stream will not be allocated until the stream object is accessed for the
  ///   first time.
  ///   - Resident means the data is cached in memory.
  ///   - Once the cached data goes beyond the threshold, CachingMemoryStream will start writing data into the physical file
  ///   on disk (External). A read-only instance is External from the start.
  /// </summary>
  public enum CacheStatus {
    /// <summary>
    /// Nothing has been written yet; the MemoryStream is created only on first access.
    /// </summary>
    New = 0, // default value
    Resident = 1, // memory stream
    /// <summary>
    /// Once External, a stream never goes back to Resident.
    /// </summary>
    External = 2 // file stream
  }
}
