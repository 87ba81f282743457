/*
 * Defines a factory that wraps a string key expression in repository criteria for microservice
 * state.
 */
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Storage;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.State
{
  public interface IMicroserviceStateRepositoryCriteriaFactory
  {
    IRepositoryCriteria<string> Create( string keyExpression );
  }
}
