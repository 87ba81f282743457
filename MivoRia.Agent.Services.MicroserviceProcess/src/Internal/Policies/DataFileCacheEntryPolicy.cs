/*
 * Supplies settings for an on-disk data file cache: its directory, file extension, an identifying
 * byte signature, an in-memory size threshold, and length limits for file names, paths and
 * prefixes. Every value except the directory is a constant or static value from Default. The
 * directory is built once per process as the ContentCache folder under the common data root, and
 * each instance copies it before PopulateProperties runs.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies;
using System.Collections.Generic;
using System.IO;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

internal class DataFileCacheEntryPolicy : Policy, IDataFileCacheEntryPolicy
{
  public DataFileCacheEntryPolicy(ISystemPolicy systemPolicy
                                , IPolicyDictionary policyDictionary
                                , IApplicationDirectoriesPolicy applicationDirectoriesPolicy)
    : base(systemPolicy, policyDictionary, null)
  {
    // Initialize computes the directory only on its first call, so later instances reuse the first
    // directories policy's root even if their own differs.
    Default.Initialize(applicationDirectoriesPolicy);
    this.CacheFileDirectory = Default.CacheFileDirectory;
    this.PopulateProperties();
  }
  public string CacheFileDirectory { get; private set; }

  public string CacheFileExtension { get; private set; } = Default.CacheFileExtension;

  public IReadOnlyList<byte> IdBytesSignature { get; private set; } = Default.IdBytesSignature;

  public Bytes InMemoryThresholdSize { get; private set; } = Default.InMemoryThresholdSize;

  public int MaximumBaseFileNameLength { get; private set; } = Default.MaximumBaseFileNameLength;

  public int MaximumFilePathLength { get; private set; } = Default.MaximumFilePathLength;

  public byte MaximumPrefixLength { get; private set; } = Default.MaximumPrefixLength;
  private static class Default
  {
    private const string CacheDirectoryName = "ContentCache";
    public const string CacheFileExtension = ".cache.bin";
    public const int MaximumBaseFileNameLength = 255;
    public const int MaximumFilePathLength = 260;
    public const byte MaximumPrefixLength = 64;
    public static readonly IReadOnlyList<byte> IdBytesSignature = new byte[]
                                                                  {0xCE, 0xDF, 0xCE, 0xDF, 0xCE, 0xDF, 0xCE, 0xDF};
    public static readonly Bytes InMemoryThresholdSize = new Bytes(128000);
    private static bool __IsInitialized { get; set; }
    public static string CacheFileDirectory { get; private set; }
    public static void Initialize(IApplicationDirectoriesPolicy applicationDirectoriesPolicy)
    {
      if (__IsInitialized)
      {
        return;
      }
      // Path.Combine throws ArgumentNullException if the root is null; in that case the flag stays
      // false, so a later construction tries again.
      CacheFileDirectory = Path.Combine(applicationDirectoriesPolicy.CommonDataRootDirectory
                                        , CacheDirectoryName);
      __IsInitialized = true;
    }
  }
}
