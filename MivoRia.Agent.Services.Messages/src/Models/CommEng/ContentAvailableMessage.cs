using System.Diagnostics.CodeAnalysis;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.Messages.Models.CommEng
{
    /// <summary>
    /// Represents requested web-based or general content as an <see cref="Interfaces.IMessage" /> message.
    /// </summary>
    [SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = "This class is instantiated through the IOC container.")]
    internal class ContentAvailableMessage : Message, IContentAvailableMessage
    {
        /// <summary>
        /// Gets the content returned for this request. For text transferred, this is general a UTF-8
        /// encoded buffer. The actual nature of the content be determined by the sender ID display and
        /// often the filename and content metadata.
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// Gets the filename of the content, if applicable.
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// Gets a UTC time object that indicates the last modification time of the file. If applicable.
        /// </summary>
        public DateTime FileTimestamp { get; set; }

        /// <summary>
        /// (TEMPORARY BETA)
        /// Gets a collection of metadata like the collection of HTTP response headers from an HTTP-based
        /// request.
        /// </summary>
        public IReadOnlyList<KeyValuePair<string, string>> Metadata { get; set; }

        /// <summary>
        /// Gets the ID of the corresponding request that this message responds to.
        /// </summary>
        public UniqueMessageId SenderId { get; set; }

        /// <summary>
        /// Gets or sets an optional status message of this result. May be null.
        /// </summary>
        public string StatusMessage { get; set; }

        public Uri RequestedEndpoint { get; set; }

        public System.Net.HttpStatusCode? HttpStatusCode { get; set; }
        
        /// <summary>
        /// Initializes this message type from the default values.
        /// </summary>
        public ContentAvailableMessage()
        { }
        
        /// <summary>
        /// Initializes a content available message to reply to the original sender.
        /// </summary>
        /// <param name="microserviceDirectory">
        /// Directory of known microservices.
        /// </param>
        /// <param name="destination">
        /// The message's designated destination.
        /// </param>
        /// <param name="senderId">
        /// The UniqueMessageId instance that identifies the original message that triggered a request for the
        /// downloaded content.
        /// </param>
        /// <param name="content">
        /// The buffer containing the downloaded content.
        /// </param>
        /// <param name="filename">
        /// The name of the file being transferred. This may be null.
        /// </param>
        /// <param name="fileTimestamp">
        /// The timestamp that the file was last modified. This is a UTC value.
        /// </param>
        /// <param name="statusMessage">
        /// The status message of this operation. For HTTP responses, this is typically the verbatim HTTP response
        /// status value and may be null.
        /// </param>
        /// <param name="metadata">
        /// Holds any response metadata received.
        /// </param>
        public ContentAvailableMessage(IMicroserviceDirectory microserviceDirectory,
            MicroserviceAddress destination,
            UniqueMessageId senderId,
            byte[] content,
            string filename,
            DateTime fileTimestamp,
            string statusMessage,
            IReadOnlyList<KeyValuePair<string, string>> metadata)
            : base(typeof(ContentAvailableMessage), microserviceDirectory.CommEng, destination)
        {
            // Values are stored as given; the constructor adds no checks, so the factory's
            // timestamp and sender id checks are the only validation on this path.
            Content = content;
            Filename = filename;
            FileTimestamp = fileTimestamp;
            SenderId = senderId;
            StatusMessage = statusMessage;
            Metadata = metadata;
        }
    }
}
