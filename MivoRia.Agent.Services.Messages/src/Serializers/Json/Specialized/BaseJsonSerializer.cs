/*
 * Provides the shared JSON steps for message serializers: a text encoding chosen by name, parsing,
 * conversion to objects and conversion to bytes, with each library exception wrapped and the
 * original kept as the inner exception. The second class frames a list of bodies into one byte
 * stream. Each body is written as a 4-byte length, the encoded JSON, zero or more length-prefixed
 * binary buffers and a terminator. A converter from the factory joins the settings for each call,
 * and its DataBuffers carry the buffers: they are appended after each body on writing and loaded
 * before its JSON is converted on reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MivoRia.Agent.Services.Messages.Serializers.Json.Converters.Specialized;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Specialized
{
    public abstract class BaseJsonSerializer<T>
    {
        #region Public Constructor(s)

        /// <summary>
        /// GetEncoding is virtual and called from the constructor, so an override runs before any
        /// derived constructor body and cannot rely on fields set there; an unknown encoding name
        /// makes construction fail.
        /// </summary>
        public BaseJsonSerializer(string jsonBodyEncoding) => Encoding = GetEncoding(jsonBodyEncoding);

        #endregion

        #region Protected Properties

        protected Encoding Encoding { get; }

        #endregion

        #region Protected Methods

        protected abstract T ConvertToObject(JsonSerializer serializer, JObject jBodyObject);

        protected abstract IReadOnlyList<T> Deserialize(IReadOnlyList<byte> messageBytes);

        protected abstract IReadOnlyList<byte> Serialize(IReadOnlyList<T> messages);

        /// <summary>
        /// EncoderFallbackException only arises when the encoding is set to throw on characters it
        /// cannot encode; the standard encodings substitute such characters instead.
        /// </summary>
        protected virtual byte[] EncodingGetBytes(string jsonBody)
        {
            try
            {
                return Encoding.GetBytes(jsonBody);
            }
            catch (EncoderFallbackException ex)
            {
                throw new InvalidDataException("Unable to encode the serialized JSON body string to binary format. " + "See the inner exception for details.", ex);
            }
        }

        protected virtual string EncodingGetString(byte[] jsonInput)
        {
            try
            {
                return Encoding.GetString(jsonInput);
            }
            catch (DecoderFallbackException ex)
            {
                throw new InvalidOperationException("Binary data in jsonInput has an invalid format", ex);
            }
            catch (ArgumentNullException ex)
            {
                // This handler must come before the ArgumentException one because
                // ArgumentNullException derives from ArgumentException.
                throw new ArgumentNullException("jsonInput", ex);
            }
            catch (ArgumentException ex)
            {
                throw new ArgumentException("jsonInput cannot be empty", ex);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("An unexpected error occurred. See the inner exception for details.", ex);
            }
        }

        protected virtual Encoding GetEncoding(string jsonBodyEncoding)
        {
            try
            {
                // Encoding here names the System.Text.Encoding type, not the property of the same
                // name, which is still unset while the constructor calls this; an unknown name
                // such as a misspelled "utf-8" throws ArgumentException.
                return Encoding.GetEncoding(jsonBodyEncoding);
            }
            catch (ArgumentException ex)
            {
                throw new NotSupportedException("INTERNAL INTEGRITY FAILURE!" + $"{Environment.NewLine}A {nameof(jsonBodyEncoding)} with value '{jsonBodyEncoding}' is incompatible with the call to " + $"Encoding.GetEncoding(). The {nameof(jsonBodyEncoding)} must contain a compatible encoding.", ex);
            }
        }

        protected virtual T JsonObjectToObject(JsonSerializer serializer, JObject jBodyObject, Type destinationType)
        {
            try
            {
                // ToObject runs with the caller's serializer, so that serializer's converters take
                // part in building the destination type.
                var octetlessObject = jBodyObject.ToObject(destinationType, serializer);
                return (T)octetlessObject;
            }
            catch (JsonSerializationException ex)
            {
                throw new InvalidOperationException("An error occurred during conversion of the JSON body object to " + $"the destination type {destinationType}. " + "See the inner exception for details.", ex);
            }
        }

        protected virtual string ObjectToJson(JsonSerializerSettings settings, T body)
        {
            try
            {
                return JsonConvert.SerializeObject(body, settings);
            }
            catch (JsonSerializationException ex)
            {
                throw new InvalidOperationException("An error occurred during serialization to JSON for object " + $"{body?.GetType()}", ex);
            }
        }

        /// <summary>
        /// Accepts any JSON value; callers cast the result to JArray or JObject and report a
        /// mismatch themselves.
        /// </summary>
        protected virtual JToken ParseJson(string jsonBody)
        {
            try
            {
                var token = JToken.Parse(jsonBody);
                return token;
            }
            catch (JsonReaderException ex)
            {
                throw new InvalidOperationException("An error occurred while parsing the JSON body. " + "See the inner exception for details.", ex);
            }
        }

        #endregion
    }

    /// <summary>
    /// Derived classes supply ConvertToObject and can override WriteTerminator and ReadTerminator
    /// to mark where a body's buffers end.
    /// </summary>
    public abstract class BinaryStreamsJsonSerializer<T> : BaseJsonSerializer<T>
    {
        #region Protected Constants

        /// <summary>
        /// Every length prefix is a 4-byte int32 in the byte order BitConverter uses on the running
        /// machine; for example, 300 is written as 2C 01 00 00 on a little-endian machine.
        /// </summary>
        protected const int LengthFieldByteLength = 4;

        #endregion

        #region Protected Constructor(s)

        protected BinaryStreamsJsonSerializer(IBinaryStreamsJsonConverterFactory binaryStreamsJsonConverterFactory, IList<JsonConverter> converters, string jsonBodyEncoding) : base(jsonBodyEncoding)
        {
            BinaryStreamsJsonConverterFactory = binaryStreamsJsonConverterFactory;
            // The injected list must also pass the IReadOnlyList cast; it is never changed,
            // because CreateSerializerSettings copies it.
            Converters = (IReadOnlyList<JsonConverter>)converters;
        }

        #endregion

        #region Protected Properties

        protected IBinaryStreamsJsonConverterFactory BinaryStreamsJsonConverterFactory { get; }

        protected IReadOnlyList<JsonConverter> Converters { get; }

        #endregion

        #region Protected Methods

        protected override IReadOnlyList<T> Deserialize(IReadOnlyList<byte> data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            if (data.Any() == false)
                throw new ArgumentException(nameof(data));

            // Created once per call and shared by every body read in this call.
            var binaryStreamsConverter = BinaryStreamsJsonConverterFactory.Create();
            var settings = CreateSerializerSettings(binaryStreamsConverter);
            var serializer = JsonSerializer.Create(settings);
            var bodyList = new List<T>();

            // The MemoryStream position shows how much of the framing has been consumed, and
            // Length minus Position is the remaining byte count used by the checks below.
            using var sourcePositionTracker = new MemoryStream(data.ToArray());

            // Read the next 4 bytes (int32).
            // If no bytes are read, then we are at the end of the data so we are done building data for this call to Deserialize()
            // else, the int32 is the length moving forward containing the JSON for the object being deserialized
            //    so start reading more data after the int32

            var jsonBodyLengthBytes = new byte[LengthFieldByteLength];

            while (true)
            {
                var bytesRead = sourcePositionTracker.Read(jsonBodyLengthBytes, 0, jsonBodyLengthBytes.Length);
                // Zero bytes read means the stream ended exactly at a body boundary, which ends
                // the list.
                if (bytesRead == 0)
                {
                    break;
                }

                var length = ConvertToInt32(jsonBodyLengthBytes);
                // Negative or oversized lengths are rejected before any allocation; for example,
                // with 10 bytes in total the position after the header is 4, which leaves 6, so a
                // length of 7 throws.
                if (length < 0 || length > sourcePositionTracker.Length - sourcePositionTracker.Position)
                    throw new InvalidDataException($"The JSON body length {length} does not fit within the remaining data.");

                var jsonBodyData = new byte[length];
                sourcePositionTracker.Read(jsonBodyData, 0, jsonBodyData.Length);

                var jsonBodyString = EncodingGetString(jsonBodyData);
                // Clears the previous body's buffers so they are not handed to this body's
                // conversion.
                binaryStreamsConverter.DataBuffers.Clear();

                // Read the buffer lengths
                // as soon as the terminator is reached, the buffers for this body are complete
                while (true)
                {
                    // Checked before each buffer; with the base terminator methods this is true
                    // only at the end of the stream, so every remaining length-prefixed block is
                    // taken as a buffer of the current body.
                    if (ReadTerminator(sourcePositionTracker))
                    {
                        break;
                    }

                    sourcePositionTracker.Read(jsonBodyLengthBytes, 0, jsonBodyLengthBytes.Length);
                    length = ConvertToInt32(jsonBodyLengthBytes);
                    if (length < 0 || length > sourcePositionTracker.Length - sourcePositionTracker.Position)
                        throw new InvalidDataException($"The data buffer length {length} does not fit within the remaining data.");

                    var binaryData = new byte[length];
                    sourcePositionTracker.Read(binaryData, 0, binaryData.Length);

                    // Add the buffer to the body class
                    binaryStreamsConverter.DataBuffers.Add(binaryData);
                }

                // Parsing and conversion come after the buffer loop, so the converter in the
                // settings holds this body's buffers while the JSON is converted.
                var jBodyObject = ParseJsonObject(jsonBodyString);
                var bodyObject = ConvertToObject(serializer, jBodyObject);
                bodyList.Add(bodyObject);
            }

            return bodyList;
        }

        protected override IReadOnlyList<byte> Serialize(IReadOnlyList<T> bodyList)
        {
            if (bodyList == null)
                throw new ArgumentNullException(nameof(bodyList));

            if (!bodyList.Any())
                throw new ArgumentException("Must not be an empty collection", nameof(bodyList));

            // One converter serves the whole list in this call, and its DataBuffers are read after
            // each body is serialized through settings that contain it.
            var binaryStreamsConverter = BinaryStreamsJsonConverterFactory.Create();
            var settings = CreateSerializerSettings(binaryStreamsConverter);

            var serializedBytes = new List<byte>();
            var lengthBytes = new byte[LengthFieldByteLength];

            foreach (var body in bodyList)
            {
                var serializedBody = ObjectToJson(settings, body);

                // Write body to bytes
                var bodyBytes = EncodingGetBytes(serializedBody);

                // Write body byte length in bytes. For an empty response, this is zero.
                ConvertFromInt32(bodyBytes.Length, lengthBytes);
                // AddRange copies the four bytes, so lengthBytes can be reused for every prefix.
                serializedBytes.AddRange(lengthBytes);
                serializedBytes.AddRange(bodyBytes);

                // Write each data section preceeded with a length of it in bytes
                foreach (var dataBuffer in binaryStreamsConverter.DataBuffers)
                {
                    ConvertFromInt32(dataBuffer.Length, lengthBytes);
                    serializedBytes.AddRange(lengthBytes);
                    serializedBytes.AddRange(dataBuffer);
                }

                // The base terminator writes nothing; an override can append a marker for
                // ReadTerminator to recognize.
                WriteTerminator(serializedBytes);
            }

            return serializedBytes;
        }

        protected virtual JsonSerializerSettings CreateSerializerSettings(IBinaryStreamsJsonConverter binaryStreamsConverter)
        {
            // Builds a new list from the shared converters plus this call's binary-streams
            // converter, which must derive from JsonConverter for the cast to succeed.
            var settings = new JsonSerializerSettings
            {
                Converters = Converters.Append((JsonConverter)binaryStreamsConverter).ToList(),
                TypeNameHandling = TypeNameHandling.None,
                NullValueHandling = NullValueHandling.Ignore
            };

            return settings;
        }

        protected virtual void ConvertFromInt32(int value, byte[] buffer)
        {
            // BitConverter.GetBytes returns exactly 4 bytes for an int, which fills the whole
            // length buffer.
            var intBytes = BitConverter.GetBytes(value);
            intBytes.CopyTo(buffer, 0);
        }

        protected virtual int ConvertToInt32(byte[] valueBytes)
        {
            var i = BitConverter.ToInt32(valueBytes, 0);
            return i;
        }

        protected virtual JObject ParseJsonObject(string jsonBody)
        {
            try
            {
                var token = ParseJson(jsonBody);
                return (JObject)token;
            }
            catch (InvalidCastException ex)
            {
                throw new InvalidOperationException("An error occurred while parsing the JToken to JObject. " + "See the inner exception for details.", ex);
            }
        }

        protected virtual bool ReadTerminator(Stream dataStream)
        {
            // Peeks one byte. A value of -1 means the stream has ended, which counts as a
            // terminator. Otherwise the seek back leaves the byte to be read again as part of the
            // next length prefix, so the stream must be seekable.
            var b = dataStream.ReadByte(); // read pre-read length byte
            if (b == -1) return true;
            dataStream.Seek(-1, SeekOrigin.Current); // seek back one byte and continue

            return false;
        }

        /// <summary>
        /// Empty here, so the framing has no explicit marker and a reader relies on the end of the
        /// stream.
        /// </summary>
        protected virtual void WriteTerminator(List<byte> outputBuffer)
        {
        }

        #endregion
    }
}
