/*
 * Picks a text encoding name for a raw port response by checking its leading bytes. An HTTP, XML
 * or JSON prefix at index 0 selects a handler, and a non-null name wraps the data in an
 * EncodedDataBuffer; anything else is returned as the unencoded buffer. Cancellation and other
 * failures become error identifiers on the returned content instead of propagating. All searching
 * uses FindIndexOfSequence, whose second tuple item is the slice from the start offset up to the
 * match.
 */
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Helpers
{
    /// <summary>
    /// This class analyzes the response to determine the character encoding being used.
    /// XML and HTML have different schemes to define the encoding. We are checking the response for the encoding keyword
    /// and parsing that to get the encoding.
    /// </summary>
    internal class PortResponseProcessor : IResponseProcessor<PortResponseContent>
    {
        // Response types.
        private static readonly byte[] HttpResponseIdentifierTextBytes = Encoding.UTF8.GetBytes("HTTP");
        private static readonly byte[] XmlResponseIdentifierTextBytes = Encoding.UTF8.GetBytes("<?xml");
        private static readonly byte[] JsonResponseIdentifierTextBytes = Encoding.UTF8.GetBytes("{");

        // Character Sets
        private static readonly byte[] CharacterSetBytes = Encoding.UTF8.GetBytes("charset=");
        private static readonly byte[] ContentTypeBytes = Encoding.UTF8.GetBytes("\r\nContent-Type: ");
        private static readonly byte[] ContentTypeTextBytes = Encoding.UTF8.GetBytes("text");
        private static readonly byte[] XmlEncodingTextBytes = Encoding.UTF8.GetBytes("encoding=\"");
        private static readonly byte[] HttpHeaderTerminationSeqBytes = Encoding.UTF8.GetBytes("\r\n");
        private static readonly byte[] XmlEncodingTerminationSeqBytes = Encoding.UTF8.GetBytes("\"");

        /// <summary>
        /// The table is only iterated, never looked up by key. The three prefixes start with
        /// different bytes, so at most one can be at index 0, and iteration order does not change
        /// the outcome.
        /// </summary>
        private static readonly Dictionary<byte[], Func<byte[], string>> ResponseDataSniffingCallTable = new Dictionary
            <byte[], Func<byte[], string>>
        {
            { HttpResponseIdentifierTextBytes, ProcessHttpResponse }, 
            { XmlResponseIdentifierTextBytes, ProcessXmlResponse }, 
            { JsonResponseIdentifierTextBytes, ProcessJsonResponse }
        };
        
        private const string Utf8EncodingText = "utf-8";

        /// <summary>
        /// Processes the specified response data.
        /// </summary>
       public PortResponseContent Process(byte[] responseData, CancellationToken cancellationToken)
        {
            string decodingName = null;
            EncodedDataBuffer encodedDataBuffer = null;
            byte[] nonEncodedDataBuffer = null;
            string errorIdentifier = null;

            try
            {
                foreach (KeyValuePair<byte[], Func<byte[], string>> pair in ResponseDataSniffingCallTable)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // FindIndexOfSequence reports the first occurrence, so Item1 is 0 only when
                    // the response begins with the prefix. A null response gives -1 for every
                    // prefix and ends up as a null unencoded buffer.
                    if (responseData.FindIndexOfSequence(pair.Key).Item1 == 0
                    ) // If at the beginning of array, then start index is zero. 
                    {
                        decodingName = pair.Value(responseData);
                        // The break is final: if the chosen handler returns null, no other prefix
                        // is tried, and the data stays unencoded.
                        break;
                    }
                }

                if (decodingName != null)
                {
                    encodedDataBuffer = new EncodedDataBuffer(responseData)
                    {
                        EncodingWebName = decodingName
                    };
                }
                else
                {
                    nonEncodedDataBuffer = responseData;
                }
            }
            catch (AggregateException ae) when (ae.InnerExceptions.Any(ex => ex.GetType() == typeof(OperationCanceledException)))
            {
                // Cancellation can arrive directly or inside an AggregateException; both map to
                // the same timeout identifier, and both buffers stay null.
                errorIdentifier = "common.results.error.other.too-much-time";
            }
            catch (OperationCanceledException)
            {
                errorIdentifier = "common.results.error.other.too-much-time";
            }
            catch (Exception)
            {
                // Any other failure, for example one thrown inside a handler, gives the generic
                // internal-failure identifier.
                errorIdentifier = "common.results.error.unknown-internal-failure";
            }

            return PortResponseContent.Create(errorIdentifier, encodedDataBuffer, nonEncodedDataBuffer);
        }
        
        /// <summary>
        /// Processes the HTTP response.
        /// </summary>
        /// <param name="responseData">The response data.</param>
        private static string ProcessHttpResponse(byte[] responseData)
        {
            string decodingName = null;
            // The word "text" is searched for in the whole response, not only in the Content-Type
            // header. Without it the name stays null.
            if (responseData.FindIndexOfSequence(ContentTypeTextBytes).Item1 != -1)
            {
                int index = responseData.FindIndexOfSequence(CharacterSetBytes).Item1;
                if (index != -1)
                {
                    // For the header "Content-Type: text/html; charset=iso-8859-1\r\n", the value
                    // starts right after "charset=" and the slice up to the next CRLF is
                    // "iso-8859-1". If no CRLF follows, Item2 is null and the name stays null.
                    int responseStartingIndex = index + CharacterSetBytes.Length;
                    Tuple<int, byte[]> endSeqTuple = responseData.FindIndexOfSequence(HttpHeaderTerminationSeqBytes,
                        responseStartingIndex);

                    if (endSeqTuple.Item2 != null)
                    {
                        decodingName = Encoding.UTF8.GetString(endSeqTuple.Item2);
                    }
                }
                else
                {
                    // A text response that has no charset defaults to utf-8.
                    decodingName = Utf8EncodingText;
                }
            }
            return decodingName;
        }

        /// <summary>
        /// Processes the XML response.
        /// </summary>
        /// <param name="responseData">The response data.</param>
        private static string ProcessXmlResponse(byte[] responseData)
        {
            string decodingName;
            // The name is taken from the first encoding=" up to the next quote, so
            // encoding="ISO-8859-1" gives ISO-8859-1. A declaration with no encoding defaults to
            // utf-8.
            int index = responseData.FindIndexOfSequence(XmlEncodingTextBytes).Item1;
            if (index != -1)
            {
                int responseStartingIndex = index + XmlEncodingTextBytes.Length;
                Tuple<int, byte[]> endSeqTuple = responseData.FindIndexOfSequence(XmlEncodingTerminationSeqBytes,
                    responseStartingIndex);

                decodingName = Encoding.UTF8.GetString(endSeqTuple.Item2);
            }
            else
            {
                decodingName = Utf8EncodingText;
            }
            return decodingName;
        }

        /// <summary>
        /// Processes the JSON response.
        /// </summary>
        private static string ProcessJsonResponse(byte[] responseData) => Utf8EncodingText;
    }
}
