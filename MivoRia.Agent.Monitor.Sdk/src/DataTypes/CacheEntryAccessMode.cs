namespace MivoRia.Agent.Monitor.Sdk.DataTypes
{
  /// <summary>
  /// Internal: the entry was created by this process and writes its own file. External: the
  /// entry reopens a file found by its id bytes.
  /// </summary>
  public enum CacheEntryAccessMode
  {
    Internal,
    External
  }
}
