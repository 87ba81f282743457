/*
 * Supplies the full path of the JSON file that stores microservice state: the service data
 * directory, then a Cache folder, then the application name followed by .state.json. The
 * constructor rejects null arguments, computes the path into Default and copies it before
 * PopulateProperties runs.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies;
using System;
using System.IO.Abstractions;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

internal class JsonFileMicroserviceStateRepositoryPolicy : Policy, IJsonFileMicroserviceStateRepositoryPolicy
{
  public JsonFileMicroserviceStateRepositoryPolicy(ISystemPolicy systemPolicy
                                                 , IPolicyDictionary policyDictionary
                                                 , IFileSystem fileSystem
                                                 , IApplicationDirectoriesPolicy appDirectoriesPolicy)
    : base(systemPolicy, policyDictionary, null)
  {
    Default.Initialize(fileSystem ?? throw new ArgumentNullException(nameof(fileSystem))
                       , appDirectoriesPolicy ?? throw new ArgumentNullException(nameof(appDirectoriesPolicy)));
    this.FileName = Default.FileName;
    this.PopulateProperties();
  }

  public string FileName { get; private set; }
  private static class Default
  {
    public const string CacheDirectory = "Cache";
    public static readonly string StoreFileName
      = $"{ApplicationDirectoriesPolicy.ApplicationName}.state.json";

    public static string FileName { get; private set; }

    /// <summary>
    /// This Initialize has no run-once guard, so every construction recomputes the shared FileName
    /// from its own arguments before copying it. For example, with ServiceDataDirectory C:\Data and
    /// an application name of Agent on Windows, the result is C:\Data\Cache\Agent.state.json.
    /// </summary>
    public static void Initialize(IFileSystem fileSystem, IApplicationDirectoriesPolicy appDirectoriesPolicy)
    {
      Default.FileName = fileSystem.Path.Combine(appDirectoriesPolicy.ServiceDataDirectory
                                                 , CacheDirectory
                                                 , Default.StoreFileName);
    }
  }
}
