using JsonFlatFileDataStore;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Factories.ThirdParty
{
  /// <summary>
  /// Factory to create json file storage/database instances.
  /// </summary>
  internal interface IDataStoreFactory
  {
    /// <summary>
    /// Create a json data store instance.
    /// </summary>
    /// <param name="jsonStoreFileName">Name of json file.</param>
    /// <returns>A json file storage/database instance.</returns>
    IDataStore Create( string jsonStoreFileName );
  }
}
