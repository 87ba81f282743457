using System.Collections.Generic;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Storage
{
  /// <summary>
  /// A context object that encapsulates the underlying criteria expression type.
  /// </summary>
  /// <typeparam name="TExpr">Underlying criteria expression type.</typeparam>
  public interface IRepositoryCriteria<TExpr>
  {
    /// <summary>
    /// Context object for holding arbitrary additional data required by a repository.
    /// </summary>
    IReadOnlyDictionary<object, object> Context { get; }

    /// <summary>
    /// Underlying criteria expression object.
    /// </summary>
    TExpr Expression { get; }
  }
}
