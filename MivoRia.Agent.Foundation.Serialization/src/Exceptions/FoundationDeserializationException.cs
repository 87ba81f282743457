namespace MivoRia.Agent.Foundation.Serialization.Exceptions;

/// <summary> Exception thrown when the deserialization process fails for a specific API operation. </summary>
public class FoundationDeserializationException : Exception
{
    /// <summary> Gets the type of the input data being deserialized. </summary>
    /// <value> The type of the input data being deserialized. </value>
    public Type InputType { get; }

    /// <summary> Gets the type of the output data. </summary>
    /// <value> The type of the output data. </value>
    public Type OutputType { get; }


    /// <summary> Initializes a new instance of the <see cref="FoundationDeserializationException"/> class with serialization type information. </summary>
    /// <param name="inputType"> The input type. </param>
    /// <param name="outputType"> The output type. </param>
    public FoundationDeserializationException(Type inputType, Type outputType) : base($"Deserialization failed from output type '{outputType}' to input type '{inputType}'.")
    {
        // In this constructor's message, outputType is named as the source and inputType as the
        // target.
        InputType  = inputType;
        OutputType = outputType;
    }

    /// <summary> Initializes a new instance of the <see cref="FoundationDeserializationException"/> class with a specified error message and serialization type information. </summary>
    /// <param name="inputType"> The input type. </param>
    /// <param name="outputType"> The output type. </param>
    public FoundationDeserializationException(string message, Type inputType, Type outputType) : base($"{message} (Input type: '{inputType}', Output type: '{outputType}')")
    {
        // The message appends both types after the caller's text, e.g. "Bad data (Input type:
        // 'System.Int32', Output type: 'System.String')".
        InputType  = inputType;
        OutputType = outputType;
    }

    /// <summary> Initializes a new instance of the <see cref="FoundationDeserializationException"/> class with a specified error message and inner exception. </summary>
    /// <param name="inputType"> The input type. </param>
    /// <param name="outputType"> The output type. </param>
    public FoundationDeserializationException(string message, Type inputType, Type outputType, Exception innerException) : base($"{message} (Input type: '{inputType}', Output type: '{outputType}')", innerException)
    {
        // The inner exception is kept so the underlying Newtonsoft error and its details can still
        // be inspected.
        InputType  = inputType;
        OutputType = outputType;
    }
}
