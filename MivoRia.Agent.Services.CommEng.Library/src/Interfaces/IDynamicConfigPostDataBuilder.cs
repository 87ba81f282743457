using System.Collections.Generic;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

/// <summary>
/// Exposed read-only, so callers cannot change the encoded request body.
/// </summary>
public interface IDynamicConfigPostDataBuilder
{
    ///<summary>
    /// Gets the verbatim array of bytes as constructed by this instance's construction data.
    ///</summary>
    IReadOnlyList<byte> EncodedPostData { get; }
}
