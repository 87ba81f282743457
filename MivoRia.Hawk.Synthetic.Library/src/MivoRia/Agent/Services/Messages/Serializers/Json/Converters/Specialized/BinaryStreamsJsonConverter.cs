using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters.Specialized
{
    /// <inheritdoc cref="IBinaryStreamsJsonConverter"/>
    /// <summary>
    /// Specialized wrapping base class providing specialized serialization functionality for converting
    /// binary objects typically used in binary streams to/from JSON
    /// objects, which are then embedded into text-based serialized request message types.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Because binary objects are, by definition, a binary entity, they need
    /// to preserved in a non-text-compatible form for transport within the JSON object, which is then encapuslated
    /// as text. For that reason, binary objects are stripped from the JSON objects and embedded within a publicly
    /// accessible <see cref="DataBuffers"/> object, which can be referenced by an index number to point back to its
    /// relevant sister data buffer. As an example:<br/>
    /// {<br/>
    ///  "actionData": 325,<br/>
    ///  "actionTag": "SearchEnter",<br/>
    ///  "dataRestriction": "Normal",<br/>
    ///  "id": 4,<br/>
    ///  "requestJpg": {<br/>
    ///    "#buffer-index": 0<br/>
    ///  }
    /// }
    /// </para>
    /// <para>
    /// Where "requestJpg" is a JSON version of an equally named binary members and is associated
    /// with its <see cref="DataBuffers"/> member index value of "#buffer-index".
    /// </para>
    /// </remarks>
    internal class BinaryStreamsJsonConverter : JsonConverter, IBinaryStreamsJsonConverter
    {
        #region Public Properties

        /// <summary>
        /// The intermediary buffers into which the binary objects are serialized to complete the operation.
        /// </summary>
        /// <remarks>
        /// These buffers are temporary and are only used internally during serialization and deserialization
        /// to store the intermediate form of the binary objects and relate them
        /// via their <see cref="BufferIndexJsonKey"/> metatag value and their respective buffer index
        /// number within the DataBuffers collection. The rationale for this is that the DataBuffers are
        /// to be "merged" into the aggregate JSON string further down the stream processing layers to become
        /// part of a textual wrapping object instead of a binary object. It is up to the consuming end to
        /// parse the metatag information to look up the specific buffer objects by their indexes as they
        /// are related to their respective binary objects.<br/>
        /// For example:
        /// Builder end: <br/>
        /// ->byte[] buffer = "take these bytes and put them somewhere else";<br/>
        /// ->((BinaryStreamsConverter)instance).DataBuffers = (buffer)<br/>
        /// ->JSON -> "... "requestJpg": { "#buffer-index": 0 }" <br/>
        /// Consuming end:
        /// ->Parse "... "requestJpg": {...}" <br/>
        /// -><byte[]>DataBuffers[0]
        /// </remarks>
        public IList<byte[]> DataBuffers { get; } = new List<byte[]>();

        #endregion Public Properties


        #region Public Operator Methods

        /// <inheritdoc/>
        public override bool CanConvert(System.Type objectType)
        {
            // IsAssignableFrom matches any type that can be assigned to one of the listed types,
            // so any class implementing IEnumerable<byte> is claimed by this converter as well.
            return BinaryTypes.Any(type_ => type_.IsAssignableFrom(objectType));
        }

        /// <inheritdoc />
        /// <remarks>
        /// Although this method returns an <see cref="object"/> type, the return value
        /// will always be a byte[] instance, irrespective of which type is originally asked
        /// to deserialize into. This is a NewtonSoft.Json limitation in that the consumer,
        /// NewtonSoft.Json, will create an object instance representing the templated object
        /// type but will not allow it to be managed/referenced by object assignment post
        /// NewtonSoft.Json's processing. In other words, we can not use NewtonSoft.Json to
        /// create a deserialized object and then return that object ref from this method.
        /// One might be able to trick NewtonSoft.Json into doing so, but managing objects
        /// in this way would be difficult and fraught with pitfalls.
        /// </remarks>
        public override object? ReadJson(JsonReader reader, System.Type objectType, object? existingValue, JsonSerializer serializer)
        {
            // The whole token is read at once so the reader ends up past this value whichever
            // branch returns or throws.
            var token = JToken.ReadFrom(reader);

            switch (token.Type)
            {
                case JTokenType.Null: return null;
                case JTokenType.Array:
                {
                    // An empty array is how WriteJson encodes an empty buffer; any array with
                    // elements did not come from this converter.
                    if (token.HasValues)
                        ThrowJsonSerializationException(
                            "Non-empty JSON arrays are not supported.");

                    // A byte[] target gets an empty array; every other supported type gets a
                    // List<byte>, which can be assigned to all the interface types.
                    if (objectType == typeof(byte[])) return Array.Empty<byte>();
                    return new List<byte>();

                }
                case JTokenType.Object:
                    break;
                default:
                    ThrowJsonSerializationException(
                        $"Unexpected JSON token {token.Type} encountered during binary " +
                        "data deserialization");
                    break;
            }

            // Deserialization needs DataBuffers filled first, in the same order the writer added
            // them, or the indexes point at the wrong data.
            if (!DataBuffers.Any()) ThrowJsonSerializationException(
                $"The {nameof(DataBuffers)} property is empty and is expected to contain " +
                "binary arrays to support deserialization.");

            var jObject = (JObject)token;

            if (!jObject.TryGetValue(
                    BufferIndexJsonKey,
                    out JToken? bufferIndexToken) ||
                (bufferIndexToken.Type != JTokenType.Integer))
                ThrowJsonSerializationException(
                    $"Malformed buffer metadata object encountered in {jObject}");

            // The token is known to be an integer here; a value beyond the int range would fail
            // conversion rather than reach the range checks below.
            int bufferIndex = bufferIndexToken.Value<int>();

            if (bufferIndex < 0)
                ThrowJsonSerializationException(
                    $"Metatag {BufferIndexJsonKey} value of {bufferIndex} is an " +
                    "invalid index.");

            if (bufferIndex >= DataBuffers.Count)
                ThrowJsonSerializationException(
                    $"Metatag {BufferIndexJsonKey} value of {bufferIndex} is " +
                    "out of range for DataBuffers property.");

            byte[] dataBufferBytes = DataBuffers[bufferIndex];

            // WriteJson never stores an empty buffer, so an empty entry means the buffers do not
            // match this JSON.
            if (dataBufferBytes == null || !dataBufferBytes.Any())
                ThrowJsonSerializationException(
                    $"The buffer at index {bufferIndex} is either null or empty.");

            // A byte[] request returns the stored array itself, not a copy, so changes to the
            // result are seen in DataBuffers.
            if (objectType == dataBufferBytes.GetType())
                return dataBufferBytes;

            // This last return statement looks funny as the Function return type is <object>
            // vs. the binary type. The nature of NewtonSoft.Json is not very forgiving.
            // What this means is that the return object is neccessarily type 'object' rather than the binary type.
            // Newtonsoft.Json will take this object and attempt to assign it to whatever binary type requested
            // behind the scenes itself, and in doing so it removes the type requirements we have. What we can and
            // must do is convert the byte[] array of bytes we have into something that Newtonsoft can then take and
            // do what it wants with from there. This is why we take control here and force that conversion. Newtonsoft
            // will do what it wants here, so whatever object it thinks it needs to make, we abide.
            var list = new List<byte>(dataBufferBytes);
            return list;
        }



        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            // GetByteArray returns null both for a null value and for an unsupported type.
            var byteArray = GetByteArray(value);

            if (byteArray == null)
                ThrowJsonSerializationException(
                    $"Unable to convert input value of type {value.GetType()} " +
                    $"to a byte[] object.");

            // Only non-empty data takes a buffer slot; empty data is written inline as [] and
            // ReadJson maps that back without touching DataBuffers.
            if (byteArray.Any())
            {
                writer.WriteStartObject();

                // The index is taken before the Add below, so it equals the position the buffer
                // will have; with two buffers already stored this one is written as 2.
                int nextIndex = DataBuffers.Count;

                writer.WritePropertyName(BufferIndexJsonKey);
                writer.WriteValue(nextIndex);

                writer.WriteEndObject();

                // DataBuffers only ever grows, so one converter instance used for several messages
                // keeps numbering past the earlier buffers.
                DataBuffers.Add(byteArray);
            }
            else
            {
                // Empty buffer jpg
                writer.WriteStartArray();
                writer.WriteEndArray();
            }
        }

        #endregion Public Operator Methods


        #region Protected Methods

        /// <summary>
        /// Utility that coerces the input value of type <see cref="object"/> to type "byte[]", if possible.
        /// </summary>
        /// <param name="value">The input value to be converted into a byte[].</param>
        /// <returns>
        /// A byte[] object if the value can be converted to a byte[].<br/>
        /// If the value is null, or unable to be converted, a value of null is instead returned.
        /// </returns>
        /// <remarks>
        /// This routine loops over a collection of pre-initialized delegates that are aware of how to covert
        /// varying source types that can be otherwise considered a binary type to
        /// its underlying byte[] and copy the source data into a byte[] copy of the data.
        /// </remarks>
        protected byte[]? GetByteArray(object? value)
        {
            byte[]? byteArray = null;

            // The first functor to return a non-null array wins, so the order decides which
            // conversion applies; byte[] comes first and is returned as-is without copying.
            foreach (var converter in BinaryTypeConversionFunctors)
            {
                try { byteArray = converter(value); }
                catch (Exception cannotConvert)
                {
                    // A conversion failure is wrapped so callers only ever see
                    // JsonSerializationException from this converter.
                    ThrowJsonSerializationException(
                        $"Unexpected error encountered attempting to obtain a " +
                        $"byte[] object from value of type {value.GetType()}. " +
                        $"See inner exceptions for details.", cannotConvert);
                }
                if (byteArray != null) break;
            }

            return byteArray;
        }

        /// <summary>
        /// Utility to throw a <see cref="JsonSerializationException"/> exception with the supplied parameters.
        /// </summary>
        /// <param name="message">Exception message value.</param>
        /// <param name="innerException">Inner exception.</param>
        /// <param name="memberName">Caller member name.</param>
        /// <param name="sourceFilePath">Caller source file path.</param>
        /// <param name="sourceLineNumber">Caller line number.</param>
        /// <exception cref="JsonSerializationException">
        /// Always; the intended purpose of this method.
        /// </exception>
        protected void ThrowJsonSerializationException(
            string message,
            Exception? innerException = null,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Source carries the calling member, file and line so the throw site can be found from
            // the exception alone.
            throw new JsonSerializationException(message, innerException)
            {
                Source = $"{memberName}:{sourceFilePath}:{sourceLineNumber}"
            };
        }

        #endregion Protected Methods

        #region Protected Constants

        /// <summary>
        /// Key used to panel metadata related to underlying binary data object
        /// contained within.
        /// </summary>
        protected const string BufferIndexJsonKey = "#buffer-index";

        #endregion Protected Constants


        #region Private Readonly Constants

        /// <summary>
        /// Conversion functors for obtaining byte[] objects from objects.
        /// </summary>
        protected static readonly Func<
            object?, byte[]?>[] BinaryTypeConversionFunctors =
        {
            (obj_) => obj_ as byte[],
            (obj_) => (obj_ as List<byte>)?.ToArray(),
            (obj_) => (obj_ as IEnumerable<byte>)?.ToArray(),
            (obj_) => (obj_ as ICollection<byte>)?.ToArray(),
            (obj_) => (obj_ as IList<byte>)?.ToArray(),
            (obj_) => (obj_ as IReadOnlyCollection<byte>)?.ToArray(),
            (obj_) => (obj_ as IReadOnlyList<byte>)?.ToArray()
        };

        /// <summary>
        /// Enumeration of all supported input binary types.
        /// </summary>
        protected static readonly Type[] BinaryTypes =
        {
            typeof(byte[]),
            typeof(List<byte>),
            typeof(IEnumerable<byte>),
            typeof(ICollection<byte>),
            typeof(IList<byte>),
            typeof(IReadOnlyCollection<byte>),
            typeof(IReadOnlyList<byte>)
        };

        #endregion Private Readonly Constants
    }
}
