using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
///     A type that supports the ability to execute a <see cref="AvailableTestType.Legacy" /> <see cref="ITest" />.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface ILegacyMonoTest : IBaseTest
{
    #region Instance Properties

    /// <remarks>
    ///   Source: <see cref="ISyntheticNodeTest.RequestPostData" />
    /// </remarks>
    byte[] Payload { get; }

    #endregion
}

/// <summary>
/// Writable mirror of ILegacyMonoTest. Payload shares the RequestPostData source that IDnsTest uses
/// for NameServer.
/// </summary>
public interface ILegacyMonoTestMutable : IBaseTestMutable
{
    #region Instance Properties

    /// <remarks>
    ///   Source: <see cref="ISyntheticNodeTest.RequestPostData" />
    /// </remarks>
    byte[] Payload { get; set; }

    #endregion
}
