using System;

namespace MivoRia.Agent.Services.Library.KeyStore.Interfaces
{
  /// <summary>
  /// Secure store of named secrets (e.g. proxy credentials); disposing closes it.
  /// </summary>
  public interface IKeyStore : IDisposable
  {
    bool TryGetValue( string key, out string value );
  }

  /// <summary>
  /// Opens the key store of this machine.
  /// </summary>
  public interface IKeyStoreFactory
  {
    IKeyStore Create();
  }
}
