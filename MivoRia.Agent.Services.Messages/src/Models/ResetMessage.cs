#region Using Directives


using Newtonsoft.Json;

using MivoRia.Agent.Services.Messages.Interfaces;

#endregion

namespace MivoRia.Agent.Services.Messages.Models
{
  /// <summary>
  /// This message informs lower-level sub-systems to reset their running configurations
  /// to their starting position and clear buffered data.
  /// </summary>
  internal class ResetMessage : Message, IResetMessage
  {
    /// <summary>
    /// Constructor provided for -<see cref="Newtonsoft.Json"/>-'s deserialization
    /// operation.
    /// </summary>
    public ResetMessage() { }
    
    /// <summary>
    /// Constructs a new -<see cref="ResetMessage"/>- using the required parameter set
    /// to identify the sender and receiving endpoint.
    /// </summary>
    /// <param name="receiver"></param>
    public ResetMessage( MicroserviceAddress receiver ) 
      : base( typeof( ResetMessage ), receiver ) { }
  }
}
