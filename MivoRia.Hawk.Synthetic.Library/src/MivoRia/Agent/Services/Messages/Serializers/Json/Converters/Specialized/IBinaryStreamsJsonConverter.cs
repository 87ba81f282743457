/*
 * Contract that exposes a list of byte arrays, one per data buffer, through a get-only property.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters.Specialized
{
    public interface IBinaryStreamsJsonConverter
    {
        IList<byte[]> DataBuffers { get; }
    }
}
