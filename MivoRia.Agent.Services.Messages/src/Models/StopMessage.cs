#region Using Directives


using Newtonsoft.Json;

using MivoRia.Agent.Services.Messages.Interfaces;

#endregion

namespace MivoRia.Agent.Services.Messages.Models
{
  /// <summary>
  /// Available to cause executing services to shutdown their operations.
  /// </summary>
  internal class StopMessage : Message, IStopMessage
  {
    /// <summary>
    /// Constructor provided for -<see cref="Newtonsoft.Json"/>- to instantiate
    /// with.
    /// </summary>
    public StopMessage() { }
    
    /// <summary>
    /// The receiver is set through the base constructor. The parameterless constructor is kept for
    /// deserialization.
    /// </summary>
    public StopMessage( MicroserviceAddress receiverOwner ) 
      : base( typeof( StopMessage ), receiverOwner ) { }
  }
}
