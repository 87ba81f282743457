namespace MivoRia.Agent.Services.Messages.Interfaces;

/// <summary>
/// Describes messages used in general intercomponent and interprocess communication, such as inter-service communication
/// in the larger mivoria agent architecture.
/// </summary>
public interface IMessage
{
     /// <summary>
     /// Gets the unique ID of the message instance.
     /// </summary>
     UniqueMessageId MessageId { get; }

     /// <summary>
     /// Gets the message type.
     /// </summary>
     MessageTypeId TypeId { get; }
     /// <summary>
     /// Gets the microservice name or component name from which this message is dispatched.
     /// </summary>
     MicroserviceAddress Source { get; }
     
     /// <summary>
     /// Gets the microservice name or component name to which this message is dispatched.
     /// </summary>
     MicroserviceAddress Destination { get; }
}
