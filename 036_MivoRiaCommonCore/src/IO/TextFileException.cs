using System;

namespace MivoRia.Common.Core.IO;

/// <summary>
/// Represents errors that occur during text file handling
/// </summary>
[Serializable]
public class TextFileException : BaseFileException {
    /// <summary>
    /// Each constructor passes its arguments unchanged to BaseFileException and adds no state.
    /// </summary>
    public TextFileException() : base() { }
    public TextFileException(string msg) : base(msg) { }
    public TextFileException(string msg, Exception innerEx) : base(msg, innerEx) { }
}
