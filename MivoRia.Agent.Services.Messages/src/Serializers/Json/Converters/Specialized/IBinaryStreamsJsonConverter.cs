using System.Collections.Generic;


namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters.Specialized
{
    /// <summary>
    /// The buffers are overwritten by each conversion, so create a separate converter per
    /// operation.
    /// </summary>
    public interface IBinaryStreamsJsonConverter
    {
        /// <summary>
        /// Contains the data buffers for the most recent conversion operation to/by this converter.
        /// </summary>
        IList<byte[]> DataBuffers { get; }
    }
}
