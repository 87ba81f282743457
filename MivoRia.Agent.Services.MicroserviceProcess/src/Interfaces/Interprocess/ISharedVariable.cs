using System;
using System.IO;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Interprocess
{
  /// <summary>
  /// Creator of shared atomic counter objects.
  /// </summary>
  public interface ISharedVariableFactory
  {
    /// <summary>
    /// Create a shared variable.
    /// </summary>
    /// <typeparam name="T">Data type of the variable's value.</typeparam>
    /// <param name="name">Shared variable's unique name.</param>
    /// <returns>A shared variable.</returns>
    ISharedVariable<T> Create<T>( string name ) where T : struct;

    /// <summary>
    /// Open a shared variable.
    /// </summary>
    /// <typeparam name="T">Data type of the variable's value.</typeparam>
    /// <param name="name">Shared variable's unique name.</param>
    /// <param name="access">Mode in which to open the shared variable.</param>
    /// <returns>A shared variable.</returns>
    ISharedVariable<T> Open<T>( string name, FileAccess access ) where T : struct;
  }

  /// <summary>
  /// Interprocess shareable, lockable counter, similar in used to System.Interlocked.
  /// </summary>
  public interface ISharedVariable<T> : IDisposable where T : struct
  {
    /// <summary>
    /// Unique name of shared variable.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Shared variable's value.
    /// </summary>
    T Value { get; set; }

    /// <summary>
    /// Update the contained shared variable value.
    /// </summary>
    /// <param name="updateFn">Callback function that receives the value to update as its only parameter and returns an updated value.</param>
    /// <returns>Updated value.</returns>
    T Update( Func<T, T> updateFn );
  }
}
