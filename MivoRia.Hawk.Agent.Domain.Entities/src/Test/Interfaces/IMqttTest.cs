/*
 * Defines an MQTT test as a base test with additional configuration data, plus one message to
 * publish, the topic it goes to and a topic to subscribe to. The read-only interface maps each
 * string to the same-named ISyntheticNodeTest property, and the mutable one exposes setters.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    [SourceEntityMapping(typeof(ISyntheticNodeTest))]
    public interface IMqttTest : IBaseTest, IAdditionalConfigurationDataFeature
    {
        /// <summary>
        /// ISyntheticNodeTest.PublishMessage
        /// </summary>
        
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "PublishMessage")]
        string PublishMessage { get; }

        /// <summary>
        /// ISyntheticNodeTest.PublishTopic
        /// </summary>

        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "PublishTopic")]
        string PublishTopic { get; }

        /// <summary>
        /// ISyntheticNodeTest.SubscribeTopic
        /// </summary>
        
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "SubscribeTopic")]
        string SubscribeTopic { get; }
    }
    
    /// <summary>
    /// Inherits the mutable versions of the same two base contracts.
    /// </summary>
    public interface IMqttTestMutable : IBaseTestMutable, IAdditionalConfigurationDataFeatureMutable
    {
        string PublishMessage { get; set; }
        string PublishTopic { get; set; }
        string SubscribeTopic { get; set; }
    }
}
