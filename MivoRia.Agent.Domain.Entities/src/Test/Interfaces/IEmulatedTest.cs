using MivoRia.Agent.Domain.Entities.Hawk;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
///     A type that supports the ability to execute a <see cref="StorageFeatureType.Emulated" /> <see cref="ITest" />.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface IEmulatedTest : IWebTest
{
    #region Instance Properties

    /// <summary>
    /// As a short this caps at 32767 ms, which covers the documented 1000 to 30000 ms range for
    /// continuous checks.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ContinuousFrequencyMSec))]
    short ContinuousFrequencyMSec { get; }

    #endregion
}

/// <summary>
/// Writable mirror of IEmulatedTest. It adds only the continuous frequency on top of the web test
/// settings.
/// </summary>
public interface IEmulatedTestMutable : IWebTestMutable
{
    #region Instance Properties

    /// <remarks>
    ///   Source: <see cref="ISyntheticNodeTest.ContinuousFrequencyMSec" />
    /// </remarks>
    short ContinuousFrequencyMSec { get; set; }

    #endregion
}
