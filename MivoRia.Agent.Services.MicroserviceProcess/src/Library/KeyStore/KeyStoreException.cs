using System;

namespace MivoRia.Agent.Services.Library.KeyStore.Exceptions
{
  /// <summary>
  /// Raised when the key store cannot be opened or read.
  /// </summary>
  public class KeyStoreException : Exception
  {
    public KeyStoreException( string message, Exception innerException = null )
      : base( message, innerException ) { }
  }
}
