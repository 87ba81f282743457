namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    /// <summary>
    /// Factory interface for creating IContentAvailableMessage instances.
    /// </summary>
    public interface IContentAvailableMessageFactory
    {
        /// <summary>
        /// Creates a new IContentAvailableMessage with the specified member field values.
        /// </summary>
        /// <param name="destination">
        /// The microservice address to where any response is to be directed.
        /// </param>
        /// <param name="senderId">
        /// The ID of the original message being responded to.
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
        /// The status message of this operation. For HTTP responses, this is
        /// typically the verbatim HTTP response status value and may be
        /// null.
        /// </param>
        /// <param name="metadata">
        /// (TEMPORARY) Holds any response metadata received.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="IContentAvailableMessage" /> message type.
        /// </returns>
        IContentAvailableMessage Create(MicroserviceAddress destination,
            UniqueMessageId senderId,
            byte[] content,
            string filename,
            DateTime fileTimestamp,
            string statusMessage,
            IReadOnlyList<KeyValuePair<string, string>> metadata,
            Uri requestedEndpoint = null,
            System.Net.HttpStatusCode? httpStatusCode = null);
    }
}
