using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System.Net.Http;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

// ReSharper disable once InconsistentNaming

/// <summary>
///     A type that supports the ability to execute a <see cref="AvailableTestType.SingleObject" /> <see cref="ITest" />.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface ISingleObjectTest : IWebTest
{
    #region Instance Properties

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       Specifies the HTTP verb used for the <see cref="AvailableTestType.SingleObject" />
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.HttpMethodTypeId), ManualImplementation = true)]
    HttpMethod HttpVerb { get; }

    /// <summary>
    /// As a short this caps at 32767 ms, and it is read from the same ContinuousFrequencyMSec field
    /// as the ping and emulated checks.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ContinuousFrequencyMSec))]
    short ContinuousFrequencyMSec { get; }

    #endregion
}

// ReSharper disable once InconsistentNaming
public interface ISingleObjectTestMutable : IWebTestMutable
{
    #region Instance Properties

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       Specifies the HTTP verb used for the <see cref="AvailableTestType.SingleObject" />
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    HttpMethod HttpVerb { get; set; }

    /// <remarks>
    ///   Source: <see cref="ISyntheticNodeTest.ContinuousFrequencyMSec" />
    /// </remarks>
    short ContinuousFrequencyMSec { get; set; }

    #endregion
}
