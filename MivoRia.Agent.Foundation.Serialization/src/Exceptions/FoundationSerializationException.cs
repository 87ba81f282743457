namespace MivoRia.Agent.Foundation.Serialization.Exceptions;

/// <summary> Exception thrown when the serialization process fails for a specific API operation. </summary>
public class FoundationSerializationException : Exception
{
    /// <summary> Gets the type of the input data being serialized. </summary>
    /// <value> The type of the input data being serialized. </value>
    public Type InputType { get; }

    /// <summary> Gets the type of the output data after serialization. </summary>
    /// <value> The type of the output data after serialization. </value>
    public Type OutputType { get; }


    /// <summary> Initializes a new instance of the <see cref="FoundationSerializationException"/> class with serialization type information. </summary>
    /// <param name="inputType"> The input type. </param>
    /// <param name="outputType"> The output type. </param>
    public FoundationSerializationException(Type inputType, Type outputType) : base($"Serialization failed for input type '{inputType}' to output type '{outputType}'.")
    {
        // In this constructor's message, inputType is named as the source and outputType as the
        // target, the opposite order of FoundationDeserializationException.
        InputType  = inputType;
        OutputType = outputType;
    }

    /// <summary> Initializes a new instance of the <see cref="FoundationSerializationException"/> class with a specified error message and serialization type information. </summary>
    /// <param name="inputType"> The input type. </param>
    /// <param name="outputType"> The output type. </param>
    public FoundationSerializationException(string message, Type inputType, Type outputType) : base($"{message} (Input type: '{inputType}', Output type: '{outputType}')")
    {
        // The message appends both types after the caller's text, e.g. "Bad data (Input type:
        // 'System.Int32', Output type: 'System.String')".
        InputType  = inputType;
        OutputType = outputType;
    }

    /// <summary> Initializes a new instance of the <see cref="FoundationSerializationException"/> class with a specified error message and inner exception. </summary>
    /// <param name="inputType"> The input type. </param>
    /// <param name="outputType"> The output type. </param>
    public FoundationSerializationException(string message, Type inputType, Type outputType, Exception innerException) : base($"{message} (Input type: '{inputType}', Output type: '{outputType}')", innerException)
    {
        // The inner exception is kept so the underlying Newtonsoft error and its details can still
        // be inspected.
        InputType  = inputType;
        OutputType = outputType;
    }
}
