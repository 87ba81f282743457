using System;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Storage;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.State
{
  /// <summary>
  /// Persistent string values of the microservice state, keyed by string criteria. Disposing flushes
  /// the backing store.
  /// </summary>
  public interface IMicroserviceStateRepository : IRepository<string, string>, IDisposable
  {
  }
}
