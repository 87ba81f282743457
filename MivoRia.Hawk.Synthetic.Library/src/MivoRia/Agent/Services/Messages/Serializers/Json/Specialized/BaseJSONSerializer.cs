/*
 * Base class for JSON message serializers that use a fixed text encoding chosen at construction.
 * Derived classes implement Serialize, Deserialize and ConvertToObject, and can use the protected
 * helpers for each stage. The helpers encode strings to bytes and back, parse text into tokens,
 * convert a JObject to the body type and serialize a body to text. Each helper rethrows the
 * library's failure exceptions as InvalidOperationException, InvalidDataException,
 * ArgumentException or NotSupportedException, with the original as the inner exception.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Specialized
{
    public abstract class BaseJsonSerializer<T>
    {
        protected Encoding Encoding { get; }

        protected abstract T ConvertToObject(JsonSerializer serializer, JObject jBodyObject);
        protected abstract IReadOnlyList<T> Deserialize(IReadOnlyList<byte> messageBytes);
        protected abstract IReadOnlyList<byte> Serialize(IReadOnlyList<T> messages);

        public BaseJsonSerializer(string jsonBodyEncoding)
        {
            // The constructor calls the virtual GetEncoding, so an override runs before the
            // derived constructor's body.
            Encoding = GetEncoding(jsonBodyEncoding);
        }

        protected virtual byte[] EncodingGetBytes(string jsonBody)
        {
            try
            {
                // EncoderFallbackException arises only when the encoding uses an exception
                // fallback and meets a character it cannot encode.
                return Encoding.GetBytes(jsonBody);
            }
            catch (EncoderFallbackException ex)
            {
                throw new System.IO.InvalidDataException($"Unable to encode the serialized JSON body string to binary format. See the inner exception for details.", ex);
            }
        }

        protected virtual string EncodingGetString(byte[] jsonInput)
        {
            try
            {
                // DecoderFallbackException and ArgumentNullException both derive from
                // ArgumentException, so they are caught before it. A null array comes out as
                // ArgumentNullException naming jsonInput, and the final catch wraps anything else.
                return Encoding.GetString(jsonInput);
            }
            catch (DecoderFallbackException ex)
            {
                throw new InvalidOperationException("Binary data in jsonInput has an invalid format", ex);
            }
            catch (ArgumentNullException ex)
            {
                throw new ArgumentNullException(nameof(jsonInput), ex);
            }
            catch (ArgumentException ex)
            {
                throw new ArgumentException($"{nameof(jsonInput)} cannot be empty", ex);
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
                // Accepts names such as "utf-8"; an unknown name throws ArgumentException, which
                // is reported as NotSupportedException.
                return Encoding.GetEncoding(jsonBodyEncoding);
            }
            catch (System.ArgumentException ex)
            {
                throw new NotSupportedException("INTERNAL INTEGRITY FAILURE!" + Environment.NewLine + 
                    "A jsonBodyEncoding with value '" + jsonBodyEncoding + "' is incompatible with the call to Encoding.GetEncoding(). The jsonBodyEncoding must contain a compatible encoding.", ex);
            }
        }

        protected virtual T JsonObjectToObject(JsonSerializer serializer, JObject jBodyObject, Type destinationType)
        {
            try
            {
                // The cast to T sits outside the catch, so if destinationType does not yield a T,
                // the InvalidCastException is not wrapped.
                return (T)jBodyObject.ToObject(destinationType, serializer);
            }
            catch (JsonSerializationException ex)
            {
                throw new InvalidOperationException($"An error occurred during conversion of the JSON body object to " +
                    $"the destination type {destinationType}. See the inner exception for details.", ex);
            }
        }

        protected virtual string ObjectToJson(JsonSerializerSettings settings, T body)
        {
            try
            {
                // Only JsonSerializationException is wrapped; any other failure propagates
                // unchanged.
                return JsonConvert.SerializeObject(body, settings);
            }
            catch (JsonSerializationException ex)
            {
                throw new InvalidOperationException($"An error occurred during serialization to JSON for object {body.GetType().ToString()}", ex);
            }
        }
        protected virtual JToken ParseJson(string jsonBody)
        {
            try
            {
                // Parse accepts any JSON token, not only objects; malformed text becomes
                // InvalidOperationException.
                return JToken.Parse(jsonBody);
            }
            catch (JsonReaderException ex)
            {
                throw new InvalidOperationException($"An error occurred while parsing the JSON body. See the inner exception for details.", ex);
            }
        }
    }
}
