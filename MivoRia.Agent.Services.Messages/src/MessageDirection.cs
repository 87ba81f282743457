namespace MivoRia.Agent.Services.Messages;

/// <summary>
/// Distinguishes a message as either an inbound or outbound message type. For circuitry and
/// validation purposes, inbound messages are processed by microservices but not authored by
/// the owning microservice where owing microservice authors outbound messages.
/// </summary>
public enum MessageDirection
{
    /// <summary>
    /// Flag the associated message type as an inbound message. The message is authored
    /// by another module and intercepted by the owning module. Owing modules will
    /// authenticate these messages.
    /// </summary>
    Inbound,
    
    /// <summary>
    /// Flag the associated message type as an outbound message. The message is authored
    /// by the owning module and routed via the owing modules subprocess host to external
    /// modules. There is a black or greywhite list of authorized outbound targets in
    /// these subprocess hosts. Message senders (authors) will authenticate these messages.
    /// </summary>
    Outbound
}
