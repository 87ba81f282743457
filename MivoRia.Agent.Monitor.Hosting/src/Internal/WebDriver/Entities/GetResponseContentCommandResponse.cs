/*
 * Immutable result of a response-content request, holding the extracted text and a flag saying
 * whether that content is binary.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    internal class GetResponseContentCommandResponse : IGetResponseContentCommandResponse
    {
        public bool IsBinary { get; }
        public string ExtractedValue { get; }

        /// <summary>
        /// The value comes first and the binary flag second, which is the reverse of the property
        /// order.
        /// </summary>
        public GetResponseContentCommandResponse(string extractedValue, bool isBinary)
        {
            ExtractedValue = extractedValue;
            IsBinary = isBinary;
        }
    }
}
