using MivoRia.Agent.Domain.Entities.Hawk;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
/// One captured request. Redirection links to the entry that followed a redirect.
/// </summary>
[SourceEntityMapping(typeof(IMiniHarEntry))]
public interface ITestHarEntry
{
    #region Instance Properties

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       The processed flags of the executed <see cref="ITest" />'s Mini HAR <see cref="ITestHar"/>
    ///     </para>
    ///       </description>
    ///       <description>
    ///     <para>
    ///       The flags of the executed <see cref="ITest" />'s <see cref="ITestHar"/> Entries. <br/>
    ///       <see cref="IMiniHarEntry"/> Flags are used to track redirects and authentication.
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(IMiniHarEntry), PropertyName = nameof(IMiniHarEntry.Flags))]
    MiniHarEntryFlags Flags { get; }

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       The mime type-encoded Post Data of the executed <see cref="ITest"/> <see cref="ITestHar"/>
    ///     </para>
    ///       </description>
    ///       <description>
    ///     <para>
    ///       The Post Data of the <see cref="ITest"/>'s <see cref="ITestHar"/> Entry. <br/>
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(IMiniHarEntry), PropertyName = nameof(IMiniHarEntry.PostData))]
    [CpValueType("EncodedDataBuffer")]
    IReadOnlyList<Byte> PostData { get; }

    /// <summary>
    /// Null when this request was not redirected. Following it walks a redirect chain.
    /// </summary>
    [SourceEntityMapping(typeof(IMiniHarEntry), PropertyName = nameof(IMiniHarEntry.Redirection))]
    ITestHarEntry? Redirection { get; }

    /// <summary>
    /// All request headers are kept as a single raw string, not parsed into pairs.
    /// </summary>
    [SourceEntityMapping(typeof(IMiniHarEntry), PropertyName = nameof(IMiniHarEntry.RequestHeaders))]
    string RequestHeaders { get; }

    /// <summary>
    /// Non-nullable here but nullable on the writable side.
    /// </summary>
    [SourceEntityMapping(typeof(IMiniHarEntry), PropertyName = nameof(IMiniHarEntry.Url))]
    Uri Url { get; }

    #endregion
}

/// <summary>
/// Writable mirror of ITestHarEntry, with no mapping attributes.
/// </summary>
public interface ITestHarEntryMutable
{
    #region Instance Properties

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       The processed flags of the executed <see cref="ITest" />'s Mini HAR <see cref="ITestHar"/>
    ///     </para>
    ///       </description>
    ///       <description>
    ///     <para>
    ///       The flags of the executed <see cref="ITest" />'s <see cref="ITestHar"/> Entries. <br/>
    ///       <see cref="MiniHarEntryFlags"/> Flags are used to track redirects and authentication.
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    MiniHarEntryFlags Flags { get; set; }

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       The mime type-encoded Post Data of the executed <see cref="ITest"/> <see cref="ITestHar"/>
    ///     </para>
    ///       </description>
    ///       <description>
    ///     <para>
    ///       The Post Data of the <see cref="ITest"/>'s <see cref="ITestHar"/> Entry. <br/>
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [CpValueType("EncodedDataBuffer")]
    IList<Byte> PostData { get; set; }

    /// <summary>
    /// Null when there is no redirect.
    /// </summary>
    ITestHarEntry? Redirection { get; set; }

    /// <summary>
    /// Raw header block stored as one string.
    /// </summary>
    string RequestHeaders { get; set; }

    /// <summary>
    /// This may be null while the entry is being built, although ITestHarEntry.Url is non-nullable.
    /// </summary>
    Uri? Url { get; set; }

    #endregion
}
