namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng;

/// <summary>
/// Provides general content retrievals from various sources by various protocols.
/// </summary>
public interface IContentAvailableMessage : IMessage
{
     /// <summary>
     /// Gets the content retrieved by various protocol operations. For HTTP, the content is the static or
     /// dynamic payload. Of other downloads, GET or POST (or PUT) the content is likewise what the server
     /// returns as a buffer of data. The actual nature of the content be determined by the sender ID display and
     /// often the filename and content metadata.
     /// </summary>
     byte[] Content { get; }
     
     /// <summary>
     /// Gets the filename of the content, if applicable.
     /// </summary>
     string Filename { get; }

     /// <summary>
     /// Gets a UTC time object that indicates the last modification time of the file. If applicable.
     /// </summary>
     DateTime FileTimestamp { get; }

     /// <summary>
     /// (TEMPORARY BETA)
     /// Gets a collection of metadata like the collection of HTTP response headers from an HTTP-based
     /// request.
     /// </summary>
     [MessageDescription("(TEMPORARY) Holds any response metadata received in addition to content. For HTTP-based content requests, this will be " +
                         "the collection of HTTP response headers. This will be null if there is no response metadata.")]
     IReadOnlyList<KeyValuePair<string, string>> Metadata { get; }
     
     /// <summary>
     /// Gets an optional status message associated with the message. For HTTP requests, this value is the
     /// actual status message delivered. May be null.
     /// </summary>
     string StatusMessage { get; }
       
     /// <summary>
     /// Gets the ID of the corresponding request that this message responds to.
     /// </summary>
     UniqueMessageId SenderId { get; }

     /// <summary>
     /// The endpoint that was requested and the HTTP status it answered with (null without a response);
     /// read by the CommEng core-server health checks.
     /// </summary>
     Uri RequestedEndpoint { get; }

     System.Net.HttpStatusCode? HttpStatusCode { get; }
}
