using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using System.Runtime.CompilerServices;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
///     A type that supports the ability to execute a <see cref="AvailableTestType.MQTT" /> <see cref="ITest" />.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface IMqttTest : IBaseTest, IAdditionalConfigurationDataFeature
{
    #region Instance Properties

    /// <remarks>
    ///   Example Runtime Values:
    ///   <list type="bullet">
    ///     <item>
    ///       <description>
    ///     <para>
    ///       The raw data of <see cref="MqttTest" />'s associated certificate.
    ///     </para>
    ///       </description>
    ///     </item>
    ///   </list>
    /// </remarks>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.CertificateData), ManualImplementation = true)]
    IReadOnlyList<byte> CertificateData { get; }

    /// <summary>
    /// This is mapped from the same CertificateData field as the certificate bytes. Both are
    /// manual, so the implementation splits passphrase and data itself.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.CertificateData), ManualImplementation = true)]
    TestPassword CertificatePassphrase { get; }

    /// <summary>
    /// Message text is taken unchanged from the feed's PublishMessage.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.PublishMessage))]
    // ReSharper disable once UnusedMember.Global
    string PublishMessage { get; }

    /// <summary>
    /// Topic the message is published to. It can differ from SubscribeTopic.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.PublishTopic))]
    string PublishTopic { get; }

    /// <inheritdoc cref="SyntheticNode.SubscribeTopic" />
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.SubscribeTopic))]
    // ReSharper disable once UnusedMember.Global
    string SubscribeTopic { get; }

    #endregion
}

/// <summary>
/// Writable mirror of IMqttTest, including the additional configuration data feature.
/// </summary>
public interface IMqttTestMutable : IBaseTestMutable, IAdditionalConfigurationDataFeatureMutable
{
    #region Instance Properties

    /// <summary>
    /// The list type is read-only, so the certificate bytes are replaced as a whole rather than
    /// edited in place.
    /// </summary>
    IReadOnlyList<byte> CertificateData { get; set; }

    /// <summary>
    /// The passphrase belongs with CertificateData and is only meaningful together with it.
    /// </summary>
    TestPassword CertificatePassphrase { get; set; }

    /// <summary>
    /// Settable publish payload text.
    /// </summary>
    string PublishMessage { get; set; }

    /// <summary>
    /// Settable publish topic.
    /// </summary>
    string PublishTopic { get; set; }

    /// <summary>
    /// Settable subscribe topic.
    /// </summary>
    string SubscribeTopic { get; set; }

    #endregion
}
