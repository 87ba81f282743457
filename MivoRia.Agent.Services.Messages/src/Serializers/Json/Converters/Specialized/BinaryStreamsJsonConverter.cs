#region Using Directives

using MivoRia.Agent.Foundation.Object;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

#endregion

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters.Specialized
{
  /// <summary>
  /// Replaces each byte payload with a small JSON object holding an index into DataBuffers, so the
  /// bytes travel as separate buffers. The buffer list is per instance: the writer fills it and the
  /// reader must be given the same buffers, in the same order.
  /// </summary>
  internal class BinaryStreamsJsonConverter
    : JsonConverter, IBinaryStreamsJsonConverter
  {
    /// <summary>
    /// Expose the list of buffers gleaned from the serialization process.
    /// </summary>
    public IList<byte[]> DataBuffers { get; } = new List<byte[]>();

    /// <summary>
    /// Governs which types are supported at both serialization
    /// and deserialization. Also, use the order of the types in 
    /// this array to speed up custom type conversion functions
    /// by operating on likely-to-be-encountered types sooner.
    /// </summary>
    protected static readonly Func<object, byte[]>[] BinaryTypeConversionFunctors = new Func<object, byte[]>[]
    {
      obj_ => obj_ as byte[],
      obj_ => (obj_ as List<byte>)?.ToArray(),
      obj_ => (obj_ as IEnumerable<byte>)?.ToArray(),
      obj_ => (obj_ as ICollection<byte>)?.ToArray(),
      obj_ => (obj_ as IList<byte>)?.ToArray(),
      obj_ => (obj_ as IReadOnlyCollection<byte>)?.ToArray(),
      obj_ => (obj_ as IReadOnlyList<byte>)?.ToArray()
    };

    /// <summary>
    /// Types assignable from these are supported.
    /// </summary>
    protected static readonly Type[] BinaryTypes = new[]
    {
      typeof(byte[]),
      typeof(List<byte>),
      typeof(IEnumerable<byte>),
      typeof(ICollection<byte>),
      typeof(IList<byte>),
      typeof(IReadOnlyCollection<byte>),
      typeof(IReadOnlyList<byte>),
    };

    /// <summary>
    /// This key is shared by the writer and the reader. Renaming it breaks any JSON already
    /// produced with the old key.
    /// </summary>
    protected const string BufferIndexJsonKey = "#buffer-index";

    /// <summary>
    /// This matches exact types and their base types or interfaces. A type declared as
    /// IEnumerable&lt;byte&gt; matches, and so does List&lt;byte&gt; itself.
    /// </summary>
    public override bool CanConvert( Type objectType ) =>
      BinaryTypes.Any( type_ => type_.IsAssignableFrom( objectType ) );

    public override object ReadJson
    (
      JsonReader reader, 
      Type objectType, 
      object existingValue,
      JsonSerializer serializer
    )
    {
      // Serialized version of this type is always a JSON object.  Deserialize it and then examine it.
      var serializedData = JToken.ReadFrom( reader );

      // Null and empty arrays are handled before the object case, so an empty payload never needs
      // an entry in DataBuffers.
      switch ( serializedData.Type )
      {
        // A JSON null is to be passed through.
        case JTokenType.Null: return null;

        // JSON arrays are not supported...
        case JTokenType.Array:

          // Only the empty array written by WriteJson is accepted here. An array holding bytes
          // throws.
          if ( serializedData.HasValues )

            ThrowJsonSerializationException( $"Non-empty JSON arrays are not supported.");

          // ...however, empty arrays map well to a sensible C# byte* data type.
          return objectType == typeof( byte[] )
            ? new byte[ 0 ]
            : (object) new List<byte>();

        // The object case requires DataBuffers to be filled before ReadJson runs. For example,
        // {"#buffer-index": 2} needs at least three buffers.
        case JTokenType.Object:

          // Verify that there are some buffers to consume as the deserialization continues and this is expected.
          if ( !DataBuffers.Any() )

            ThrowJsonSerializationException
            (
              $"The {nameof( DataBuffers )} property is empty and is expected to " +
              $"contain binary arrays to support deserialization."
            );

          // This type handles JSON objects...
          var jsonObject = (JObject) serializedData;

          // ... but specifically it needs an expected metatag for buffer tracking.
          if ( !jsonObject.TryGetValue( BufferIndexJsonKey, out var bufferIndexJSON ) || 
            bufferIndexJSON.Type != JTokenType.Integer )

            ThrowJsonSerializationException
            (
              $"Malformed buffer metadata object encountered in {jsonObject}"
            );

          // Pull out the enclosed JSON integer.
          var bufferIndex = bufferIndexJSON.Value<int>();

          // Validate the integer is more or less an appropriate value to be used to index -DataBuffers-.
          if ( bufferIndex < 0 )

            ThrowJsonSerializationException
            (
              $"Metatag {BufferIndexJsonKey} value of {bufferIndex} is an " +
              $"invalid index."
            );

          // The index must be strictly below Count. With 3 buffers, indexes 0 to 2 are valid and 3
          // throws.
          if ( !( bufferIndex < DataBuffers.Count ) )

            ThrowJsonSerializationException
            (
              $"Metatag {BufferIndexJsonKey} value of {bufferIndex} is " +
              $"out of range for {nameof( DataBuffers )} property."
            );

          // Use the integer to isolate and then use the specific buffer desired.
          var retrievedBuffer = DataBuffers[ bufferIndex ];

          // Validate the buffer.
          if ( retrievedBuffer == null || !retrievedBuffer.Any() )

            ThrowJsonSerializationException
            (
              $"The buffer at index {bufferIndex} is either null or empty."
            );

          // No more sanctity checks are possible or at least expected; with the buffer validated,
          // deserialize it to the requested type.  Optimize the simple case: if the request calls
          // for a byte[], then just pass through the generated buffer.
          if ( objectType == retrievedBuffer.GetType() )

            return retrievedBuffer;

          // If a different type would work, e.g. List<byte>, then use the raw byte[] to form one of those.
          var result = new List<byte>( retrievedBuffer );

          // Any requested type other than byte[] gets a List<byte>. This satisfies every interface
          // in BinaryTypes, so the caller can assign it.
          return result;

        // Ummm.  Poseur!
        default: 

          // Because this is a custom converter type that requires a -JsonObject-, this sort of validation is appropriate.
          ThrowJsonSerializationException
          (
            $"Unexpected JSON token {serializedData.Type} encountered during binary " +
            $"data deserialization"
          );

          // Nothing to be done, really.  Should --ahem-- never happen, though!
          return null;
      }
    }

    /// <summary>
    /// Serializes data  assignable from one of the members of -<see cref="BinaryTypes"/>-
    /// as a JSON object comprising the index value that can be used by clients to derive
    /// the bytes associated with this data set from the binary data buffer defined within
    /// the actual serialization process.
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="value"></param>
    public override void WriteJson
    (
      JsonWriter writer, 
      object value,
      JsonSerializer serializer
    )
    {
      // Convert to the baseline supported type if any of the conversion functors are applicable.
      var converted = GetByteArray( value );

      // The list of bytes  which must have a valid value by now.
      if ( converted == null ) 
          
        ThrowJsonSerializationException
        (
          $"Unable to convert input value of type {value.GetType()} " +
          $"to a byte[] object."
        );

      // The basic parameter set is valid.  If there's any bytes in the buffer, submit it for serialization.
      if ( converted.Any() )
      {
        // The array of bytes is to be split into metadata, which tracks the buffer index into -DataBuffers-...
        writer.WriteStartObject();

        // This is the buffer index as it will be at the exact moment after adding it to -DataBuffers-.
        var bufferIndex = DataBuffers.Count;

        // The index is taken before the Add call, so the first payload gets 0, the next 1, and so
        // on. The order of writes therefore fixes each buffer's position.
        writer.WritePropertyName( BufferIndexJsonKey );
        writer.WriteValue( bufferIndex );

        // A JSON object is in the stream.
        writer.WriteEndObject();

        // All that's left to do is to capture the actual bytes.
        DataBuffers.Add( converted );
      }
      else
      {
        // Simple, empty arrays may as well be empty JSON arrays.
        writer.WriteStartArray();
        // An empty payload adds nothing to DataBuffers, so the indexes stay dense over the
        // non-empty buffers only.
        writer.WriteEndArray();
      }
    }

    /// <summary>
    /// Examines -<paramref name="value"/>- in the context of the conversion process
    /// defined by -<see cref="BinaryTypeConversionFunctors"/>-.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    protected byte[] GetByteArray( object value )
    {
      // The result of any successful conversion operation yields a value.
      byte[] result = null;

      // This is the conversion process around which the serialization hinges.
      foreach ( var conversionfunctor_ in BinaryTypeConversionFunctors )
      {
        // A failing conversion is rethrown as JsonSerializationException, with the original
        // exception kept as the inner exception.
        try
        { 
          result = conversionfunctor_( value );
        
        } catch ( Exception exception_ )
        { 
          ThrowJsonSerializationException
          (
            $"Unexpected error encountered attempting to obtain a " +
            $"byte[] object from value of type {value.GetType()}. See " +
            $"inner exceptions for details.",
            exception_
          );
        }

        // No further examination is necessary if things have panned out thus far.
        if ( result != null )
        {
          // The first converter to succeed wins. Since byte[] comes first, an array is returned as
          // is, without being copied.
          return result;
        }
      }

      // Null is returned when no converter matches. WriteJson then throws.
      return result;
    }

    /// <summary>
    /// Assumes error states have been considered, derives a new -<see cref="JsonSerializationException"/>-
    /// for throwing.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="innerException"></param>
    /// <param name="memberName"></param>
    /// <param name="sourceFilePath"></param>
    /// <param name="sourceLineNumber"></param>
    protected void ThrowJsonSerializationException
    (
      string message,
      Exception innerException = default,
      [CallerMemberName] string memberName = "",
      [CallerFilePath] string sourceFilePath = "",
      [CallerLineNumber] int sourceLineNumber = 0
    )
    {
      // Source records the caller's member, file and line, which the compiler supplies. Passing
      // these arguments explicitly would overwrite them.
      var serializationException = new JsonSerializationException
      (
        message, innerException
      )
      {
        Source = $"{memberName}:{sourceFilePath}:{sourceLineNumber}"
      };
    
      throw serializationException;
    }
  }
}
