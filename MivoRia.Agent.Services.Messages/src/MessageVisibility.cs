namespace MivoRia.Agent.Services.Messages;

/// <summary>
/// Flags the visibility of a message type.
/// </summary>
public enum MessageVisibility
{
    /// <summary>
    /// Flag the message type as available to all out-of-process microservices. These are typically
    /// inter-microservice communications.
    /// </summary>
    External,
    
    /// <summary>
    /// Flags the message as internal, with the characteristic that only in-process microservice components
    /// are authorized to route messages of this type.
    /// </summary>
    Internal
}
