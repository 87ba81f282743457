using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.General;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
///     A type that supports the ability to execute a <see cref="AvailableTestType.FTP" /> <see cref="ITest" />.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
// ReSharper disable once IdentifierTypo
public interface IFtpTest : IBaseTest, IFtpTestBitFlagsFeature
{
    #region Instance Properties

    /// <summary>
    ///     File upload object size in bytes.
    /// </summary>
    /// <remarks>
    ///     Source: <see cref="ISyntheticNodeTest.FtpTestUploadFileSize" />
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.FtpTestUploadFileSize))]
    [CpUnit]
    Bytes UploadFileSize { get; }

    #endregion
}

/// <inheritdoc cref="IFtpTestBitFlagsFeature" />
[CpAddon]
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
// ReSharper disable once IdentifierTypo
public interface IFtpTestBitFlagsFeature
{
    /// <summary>
    ///     Specifies FTP flags that indicate actions performed by FTP test
    /// </summary>
    /// <remarks>
    ///     Source: <see cref="ISyntheticNodeTest.FtpTestBitFlags" />
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.FtpTestBitFlags))]
    AvailableFtpTestFlag FtpTestBitFlags { get; }
}

/// <summary>
/// Writable counterpart of the FTP flags feature. ISmtpTestMutable also includes it, so changes
/// here affect mail checks as well.
/// </summary>
[CpAddon]
public interface IFtpTestBitFlagsFeatureMutable
{
    /// <summary>
    ///     Specifies FTP flags that indicate actions performed by FTP test
    /// </summary>
    /// <remarks>
    ///     Source: <see cref="ISyntheticNodeTest.FtpTestBitFlags" />
    /// </remarks>
    AvailableFtpTestFlag FtpTestBitFlags { get; set; }
}

/// <summary>
/// Writable mirror of IFtpTest. It combines the base test settings with the shared FTP flag
/// feature.
/// </summary>
public interface IFtpTestMutable : IBaseTestMutable, IFtpTestBitFlagsFeatureMutable
{
    #region Instance Properties

    /// <summary>
    ///     File upload object size in bytes.<br />
    /// </summary>
    /// <remarks>
    ///     Source: <see cref="ISyntheticNodeTest.FtpTestUploadFileSize" />
    /// </remarks>
    [CpUnit]
    Bytes UploadFileSize { get; set; }

    #endregion
}
