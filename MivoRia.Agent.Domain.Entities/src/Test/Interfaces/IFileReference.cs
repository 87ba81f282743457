using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
///     A type that supports the ability to reference a file in undefined storage, based on either the ID or Reference Name <see cref="String" />.
///     Capable of being managed by <see cref="DownloadCacheFileInfo" />, <see cref="DownloadCachePathLibrary" />, <see cref="DownloadObject" />
/// </summary>
[SourceEntityMapping(typeof(IFileReferenceData))]
public interface IFileReference
{
    #region Instance Properties

    /// <summary>
    /// The checksum is passed through as the feed's string. Nothing here fixes its format or
    /// algorithm.
    /// </summary>
    [SourceEntityMapping(typeof(IFileReferenceData), PropertyName = nameof(IFileReferenceData.Checksum))]
    // ReSharper disable once UnusedMember.Global
    string Checksum { get; }

    /// <summary>
    /// Division the file belongs to, as an int. It is not the DivisionId value type that
    /// ITestManagement uses.
    /// </summary>
    [SourceEntityMapping(typeof(IFileReferenceData), PropertyName = nameof(IFileReferenceData.DivisionId))]
    // ReSharper disable once UnusedMember.Global
    int DivisionId { get; }

    /// <summary>
    /// File name as supplied by the feed. It is distinct from ReferenceName, which is one of the
    /// two lookup keys.
    /// </summary>
    [SourceEntityMapping(typeof(IFileReferenceData), PropertyName = nameof(IFileReferenceData.FileName))]
    // ReSharper disable once UnusedMember.Global
    string FileName { get; }

    /// <summary>
    /// Id is one of the two keys the summary says a file can be found by. ReferenceName is the
    /// other.
    /// </summary>
    [SourceEntityMapping(typeof(IFileReferenceData), PropertyName = nameof(IFileReferenceData.Id))]
    // ReSharper disable once UnusedMember.Global
    int Id { get; }

    /// <summary>
    /// Mapped from FileReferenceName. It is the name-based alternative to Id when looking a file
    /// up.
    /// </summary>
    [SourceEntityMapping(typeof(IFileReferenceData), PropertyName = nameof(IFileReferenceData.FileReferenceName))]
    // ReSharper disable once UnusedMember.Global
    string ReferenceName { get; }

    #endregion
}

/// <summary>
/// Writable mirror of IFileReference. It carries no mapping attributes, so the source fields are
/// those listed on IFileReference.
/// </summary>
public interface IFileReferenceMutable
{
    #region Interface Members

    /// <summary>
    /// Member names and types match IFileReference one to one.
    /// </summary>
    string Checksum { get; set; }
    int DivisionId { get; set; }
    string FileName { get; set; }
    int Id { get; set; }
    string ReferenceName { get; set; }

    #endregion
}
