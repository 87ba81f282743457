using MivoRia.Agent.Domain.Entities.Hawk;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
///     A type that supports the ability to execute a <see cref="StorageFeatureType.EmulatedPlus" /> <see cref="ITest" />.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface IEmulatedPlusTest : IEmulatedTest
{
    #region Instance Properties

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       The values of the <see cref="IEmulatedPlusTest" /> execution <see cref="String" /> when <br />
    ///       <see cref="UserAgentType" /> is <see cref="AvailableUserAgentType.Custom" />
    ///     </para>
    ///       </description>
    ///       <description>
    ///     <para>
    ///       This is not the same as <see cref="IWebTest.UserAgentString" />. <br />
    ///       Contrarily, this value is secondary to the <see cref="UserAgentType" /> value. <br />
    ///       Restrictions: Requires <see cref="UserAgentType" /> to be <see cref="AvailableUserAgentType.Custom" />
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.EmulatedPlusUserAgentString))]
    string UserAgentString { get; }

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       The values of the <see cref="IEmulatedPlusTest" /> execution <see cref="AvailableUserAgentType" /> <br />
    ///       Contrarily, when this value is <see cref="AvailableUserAgentType.Custom" /><br />
    ///       The <see cref="IEmulatedPlusTest" /> execution <see cref="String" /> is provided by the property <see cref="UserAgentString" />
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.EmulatedPlusUserAgentType))]
    AvailableUserAgentType UserAgentType { get; }

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       The value of the execution response returned by the back end <see cref="ISyntheticNodeTest.BrowserHarText" /> String <br />
    ///       Restrictions: Not applicable for any specific <see cref="AvailableTestType" />s. <br />
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.MiniHarLogObject))]
    ITestHar MiniHar { get; }

    #endregion
}

/// <summary>
/// Writable mirror of IEmulatedPlusTest. UserAgentString only takes effect when UserAgentType is
/// Custom, so set both together.
/// </summary>
public interface IEmulatedPlusTestMutable : IEmulatedTestMutable
{
    #region Instance Properties

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       This is not the same as <see cref="IWebTest.UserAgentString" />. <br />
    ///       Contrarily, this value is secondary to the <see cref="UserAgentType" /> value. <br />
    ///       Restrictions: Requires <see cref="UserAgentType" /> to be <see cref="AvailableUserAgentType.Custom" />
    ///     </para>
    ///       </description>
    ///       <description>
    ///     <para>
    ///       The value of the <see cref="IEmulatedPlusTest" /> execution <see cref="String" /> when <br />
    ///       <see cref="UserAgentType" /> is <see cref="AvailableUserAgentType.Custom" />
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    string UserAgentString { get; set; }

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       Contrarily, when this value is <see cref="AvailableUserAgentType.Custom" /><br />
    ///       The <see cref="IEmulatedPlusTest" /> execution <see cref="String" /> is provided by the property <see cref="UserAgentString" />
    ///     </para>
    ///       </description>
    ///       <description>
    ///     <para>
    ///       The value of the <see cref="IEmulatedPlusTest" /> execution <see cref="AvailableUserAgentType" /> <br />
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    AvailableUserAgentType UserAgentType { get; set; }

    #endregion
    /// <summary>
    /// MiniHar sits outside the region and has no remarks here. On the read-only side it is mapped
    /// from MiniHarLogObject.
    /// </summary>
    ITestHar MiniHar { get; set; }
}
