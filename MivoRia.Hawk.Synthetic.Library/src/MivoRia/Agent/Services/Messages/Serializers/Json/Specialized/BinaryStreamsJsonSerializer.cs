/*
 * Packs a list of objects into one byte stream, and unpacks it, with each object stored as a JSON
 * text record followed by raw byte buffers. A binary-streams converter is created per call and
 * placed in the serializer settings, and its DataBuffers list is the state shared between the JSON
 * step and the byte framing. Serialize reads that list after each object is turned into JSON.
 * Deserialize fills it before the object is rebuilt. Every record is a length-prefixed JSON body,
 * then any number of length-prefixed buffers, then a length field holding -1.
 */
using MivoRia.Agent.Services.Messages.Serializers.Json.Converters.Specialized;
using Newtonsoft.Json;
using canal = Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Specialized
{
    public abstract class BinaryStreamsJsonSerializer<T> : BaseJsonSerializer<T>
    {
        /// <summary>
        /// Lengths go through BitConverter, so they are written in the machine's byte order, and
        /// the reader and writer must share it.
        /// </summary>
        protected const int LengthFieldByteLength = 4;
        // Written in a length field after a record's buffers; no buffer has a negative length.
        protected const int RecordEndLength = -1;

        protected IBinaryStreamsJsonConverterFactory BinaryStreamsJsonConverterFactory { get; }
        protected IReadOnlyList<JsonConverter> Converters { get; }

        protected override IReadOnlyList<T> Deserialize(IReadOnlyList<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (!data.Any())
            {
                throw new ArgumentException(nameof(data));
            }

            // One converter instance serves the whole call, and the settings built from it keep
            // that same instance, so the buffers this method adds are the ones the JSON step sees.
            IBinaryStreamsJsonConverter binaryStreamsConverter = BinaryStreamsJsonConverterFactory.Create();

            var jsonSerializerSettings = CreateSerializerSettings(binaryStreamsConverter);
            var jsonSerializer = JsonSerializer.Create(jsonSerializerSettings);

            var objectList = new List<T>();
            using (var dataStream = new MemoryStream(data.ToArray()))
            {
                var jsonLengthBuffer = new byte[LengthFieldByteLength];

                // The loop stops only when no length bytes remain at a record boundary. A stream
                // that ends right after a record's buffers is accepted without its -1 field.
                while (true)
                {
                    var bytesRead = dataStream.Read(jsonLengthBuffer, 0, jsonLengthBuffer.Length);
                    if(bytesRead == 0)
                    {
                        break;
                    }

                    var jsonBodyBufferLength  = ConvertToInt32(jsonLengthBuffer);

                    // Read jsonBody
                    var jsonBodyBuf = new byte[jsonBodyBufferLength];
                    dataStream.Read(jsonBodyBuf, 0, jsonBodyBuf.Length);

                    var jsonBody = EncodingGetString(jsonBodyBuf);

                    // Example on a little-endian machine: 02 00 00 00, then '{' '}', then 03 00 00
                    // 00 and three data bytes, then FF FF FF FF. This gives body "{}", adds one
                    // 3-byte buffer, and the -1 ends the loop.
                    while(!ReadTerminator(dataStream))
                    {
                        dataStream.Read(jsonLengthBuffer, 0, jsonLengthBuffer.Length);
                        var bufferLength = ConvertToInt32(jsonLengthBuffer);
                        var buffer = new byte[bufferLength];
                        dataStream.Read(buffer, 0, buffer.Length);
                        
                        binaryStreamsConverter.DataBuffers.Add(buffer);
                    }

                    // Deserialize
                    var jObject = ParseJsonObject(jsonBody);

                    var obj = ConvertToObject(jsonSerializer, jObject);
                    objectList.Add(obj);
                    // Cleared after the object is built so the next record starts with an empty
                    // buffer list.
                    binaryStreamsConverter.DataBuffers.Clear();
                }
            }
            
            return objectList;
        }

        protected override IReadOnlyList<byte> Serialize(IReadOnlyList<T> bodyList)
        {
            if (bodyList == null)
            {
                throw new ArgumentNullException(nameof(bodyList));
            }
            if (!bodyList.Any())
            {
                throw new ArgumentException("Must not be an empty collection", nameof(bodyList));
            }
            
            IBinaryStreamsJsonConverter binaryStreamsConverter = BinaryStreamsJsonConverterFactory.Create();

            var jsonSerializerSettings = CreateSerializerSettings(binaryStreamsConverter);

            var outputBuffer = new List<byte>();

            var lengthBuffer = new byte[LengthFieldByteLength];

            foreach (var body in bodyList)
            {
                // Buffers are gathered in the converter during this call, so they can only be read
                // after it.
                var jsonBody = ObjectToJson(jsonSerializerSettings, body);
                var jsonBodyBuffer = EncodingGetBytes(jsonBody);
                ConvertFromInt32(jsonBodyBuffer.Length, lengthBuffer);

                outputBuffer.AddRange(lengthBuffer);
                outputBuffer.AddRange(jsonBodyBuffer);

                foreach (var buffer in binaryStreamsConverter.DataBuffers)
                {
                    ConvertFromInt32(buffer.Length, lengthBuffer);

                    outputBuffer.AddRange(lengthBuffer);
                    outputBuffer.AddRange(buffer);
                }
                // Without this clear, the next record would repeat this record's buffers.
                binaryStreamsConverter.DataBuffers.Clear();

                WriteTerminator(outputBuffer);
            }
            
            return outputBuffer;
        }

        protected BinaryStreamsJsonSerializer(IBinaryStreamsJsonConverterFactory binaryStreamsJsonConverterFactory, IList<JsonConverter> converters, string jsonBodyEncoding) : base(jsonBodyEncoding)
        {
            BinaryStreamsJsonConverterFactory = binaryStreamsJsonConverterFactory;
            Converters = (IReadOnlyList<JsonConverter>)converters;
        }

        /// <summary>
        /// The per-call binary converter is appended after the fixed converters. Type names are
        /// never written and null values are kept.
        /// </summary>
        protected virtual JsonSerializerSettings CreateSerializerSettings(IBinaryStreamsJsonConverter binaryStreamsConverter)
        {
            return new JsonSerializerSettings
            {
                Converters = Converters.Append<JsonConverter>(binaryStreamsConverter).ToList(),
                TypeNameHandling = TypeNameHandling.None,
                NullValueHandling = NullValueHandling.Include
            };
        }

        protected virtual void ConvertFromInt32(int value, byte[] buffer)
        {
            BitConverter.GetBytes(value).CopyTo(buffer, 0);
        }

        protected virtual int ConvertToInt32(byte[] valueBytes)
        {
            return BitConverter.ToInt32(valueBytes, 0);
        }

        protected virtual canal.JObject ParseJsonObject(string jsonBody)
        {
            try
            {
                var jBodyToken = ParseJson(jsonBody);
                return (canal.JObject)jBodyToken;
            }
            catch (InvalidCastException ex)
            {
                throw new InvalidOperationException($"An error occurred while parsing the JToken to JObject. See the inner exception for details.", ex);
            }
        }

        /// <summary>
        /// Returns true at end of stream, or after consuming a -1 length field. Otherwise it leaves
        /// the position unchanged so the caller can read the next buffer's length.
        /// </summary>
        protected virtual bool ReadTerminator(Stream dataStream)
        {
            var next = dataStream.ReadByte();
            if (next == -1)
            {
                return true;
            }
            else
            {
                // The peeked byte belongs to the length field, so the position steps back before
                // the full four bytes are read.
                dataStream.Seek(-1, SeekOrigin.Current);
                var lengthBuffer = new byte[LengthFieldByteLength];
                var bytesRead = dataStream.Read(lengthBuffer, 0, lengthBuffer.Length);
                if (bytesRead == lengthBuffer.Length && ConvertToInt32(lengthBuffer) == RecordEndLength)
                {
                    return true;
                }
                // Steps back by the bytes actually read, which covers a tail shorter than four
                // bytes.
                dataStream.Seek(-bytesRead, SeekOrigin.Current);
                return false;
            }
        }

        /// <summary>
        /// Appends -1 as a 4-byte length field. Real buffers cannot have a negative length, so the
        /// reader can tell it apart.
        /// </summary>
        protected virtual void WriteTerminator(List<byte> outputBuffer)
        {
            var lengthBuffer = new byte[LengthFieldByteLength];
            ConvertFromInt32(RecordEndLength, lengthBuffer);
            outputBuffer.AddRange(lengthBuffer);
        }
    }
}
