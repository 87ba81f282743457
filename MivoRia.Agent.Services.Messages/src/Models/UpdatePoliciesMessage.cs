#region Using Directives

using System.Collections.Generic;

using Newtonsoft.Json;

using MivoRia.Agent.Services.Messages.Interfaces;

#endregion

namespace MivoRia.Agent.Services.Messages.Models
{
  /// <summary>
  /// Carries new -or- changed policy settings to the receiving microservice endpoint.
  /// </summary>
  internal class UpdatePoliciesMessage : Message, IUpdatePoliciesMessage
  {
    /// <summary>
    /// Constructor provided for -<see cref="Newtonsoft.Json"/>-
    /// deserialization of the base message type.
    /// </summary>
    public UpdatePoliciesMessage() { }

    /// <summary>
    /// The dictionary is stored as given, so changes the caller makes afterwards are visible
    /// through this property.
    /// </summary>
    public UpdatePoliciesMessage
    (
      MicroserviceAddress receiverOwner,
      IReadOnlyDictionary<string, string> updatedPolicies
    ) : base( typeof( UpdatePoliciesMessage ), receiverOwner )
    {
      UpdatedPolicies = updatedPolicies;
    }

    public IReadOnlyDictionary<string, string> UpdatedPolicies { get; set; }
  }
}
