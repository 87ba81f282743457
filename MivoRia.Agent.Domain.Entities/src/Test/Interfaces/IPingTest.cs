using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.General;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
///     A type that supports the ability to execute a <see cref="AvailableTestType.Ping" /> <see cref="ITest" />.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface IPingTest : IBaseTest
{
    #region Instance Properties

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       An <see cref="int" /> value specifying the amount of pings to execute during the <see cref="IPingTest" /> <br />
    ///     </para>
    ///       </description>
    ///       <description>
    ///     <para>
    ///       By default, or when this value is <c>1</c>: <br />
    ///       The <see cref="IPingTest" /> will only execute a single ping.
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.PingAttempts))]
    int AttemptCount { get; }

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       Specifies the buffer size of the <see cref="IPingTest" /> in bytes.
    ///     </para>
    ///       </description>
    ///         <description>
    ///     <para>
    ///       By default, or when this value is <c>32</c>: <br />
    ///       The buffer size of the <see cref="IPingTest" /> will be <c>32</c>
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.PingBufferSize))]
    [CpUnit]
    Bytes BufferSize { get; }

    /// <summary>
    ///     Gets the <see cref="ContinuousFrequencyMSec" /> which specifies the rate of continuous <see cref="ITest" />'s.<br />
    ///     Example: <list type="bullet">
    ///         <item>
    ///             <description>A <see cref="ContinuousFrequencyMSec" /> value of <c>5000</c> will specify an rate of 5 seconds for a continuous <see cref="IPingTest" /></description>
    ///         </item>
    ///     </list>
    /// </summary>
    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       This value is intended to be specified for continuous tests, so that instead of having <br />
    ///       One specified <see cref="ExpectedRuntime" />, <br />
    ///       Tests will instead constantly repeat with a defined millisecond frequency <see cref="ContinuousFrequencyMSec" />.
    ///     </para>
    ///       </description>
    ///         <description>
    ///     <para>
    ///       This value can be between <c>1000</c> and <c>30000</c>. <br />
    ///       By default, or when this value is zero (<c>0</c>) or less than the minimum, <br />
    ///       The continuous test will Execute every <c>1000</c> ms.
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.ContinuousFrequencyMSec))]
    short ContinuousFrequencyMSec { get; }

    #endregion
}

/// <summary>
/// Writable mirror of IPingTest. The remarks repeat the same defaults: 1 attempt, a 32 byte buffer
/// and a continuous frequency clamped to 1000 ms when zero or below the minimum.
/// </summary>
public interface IPingTestMutable : IBaseTestMutable
{
    #region Instance Properties

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       An <see cref="Int32" /> value specifying the amount of pings to execute during the <see cref="IPingTest" /> <br />
    ///       Source <see cref="ISyntheticNodeTest.PingAttempts" />
    ///     </para>
    ///       </description>
    ///       <description>
    ///     <para>
    ///       By default, or when this value is <c>1</c>: <br />
    ///       The <see cref="IPingTest" /> will only execute a single ping.
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    int AttemptCount { get; set; }

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       Specifies the buffer size of the <see cref="IPingTest" /> in bytes. <br />
    ///       Source <see cref="ISyntheticNodeTest.PingBufferSize" />
    ///     </para>
    ///       </description>
    ///         <description>
    ///     <para>
    ///       By default, or when this value is <c>32</c>: <br />
    ///       The buffer size of the <see cref="IPingTest" /> will be <c>32</c>
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [CpUnit]
    Bytes BufferSize { get; set; }

    /// <summary>
    ///     Gets the <see cref="ContinuousFrequencyMSec" /> which specifies the rate of continuous <see cref="ITest" />'s.<br />
    ///     Example: <list type="bullet">
    ///         <item>
    ///             <description>A <see cref="ContinuousFrequencyMSec" /> value of <c>5000</c> will specify an rate of 5 seconds for a continuous <see cref="IPingTest" /></description>
    ///         </item>
    ///     </list>
    /// </summary>
    /// <remarks>
    ///     Source <see cref="ISyntheticNodeTest.ContinuousFrequencyMSec" />
    ///     <example>
    ///     <list type="bullet">
    ///         <item>This value is intended to be specified for continuous tests, so that instead of having one specified
    ///             <see cref="ExpectedRuntime" />,
    ///             Tests will instead constantly repeat with a defined millisecond frequency <see cref="ContinuousFrequencyMSec" />.
    ///         </item>
    ///         <item>
    ///             This value can be between <c>1000</c> and <c>30000</c>. By default, or when this value is zero (<c>0</c>)
    ///             or less than the minimum, The continuous test will Execute every <c>1000</c> ms.
    ///         </item>
    ///     </list>
    /// </example>
    /// </remarks>
    short ContinuousFrequencyMSec { get; set; }

    #endregion
}
