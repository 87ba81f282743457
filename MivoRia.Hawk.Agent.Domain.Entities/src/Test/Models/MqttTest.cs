/*
 * Extends BaseTest with the MQTT publish message, publish topic, subscribe topic and an additional
 * configuration string, all stored as strings. The explicit IMqttTestMutable and
 * IAdditionalConfigurationDataFeatureMutable members forward to the public properties of the same
 * names.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class MqttTest : BaseTest, IMqttTest, IMqttTestMutable, IAdditionalConfigurationDataFeature, IAdditionalConfigurationDataFeatureMutable
    {

        /// <summary>
        /// size=0x4
        /// type=char[1000]
        /// offset=0x2a4
        /// </summary>
        #region Public Properties
        public string PublishMessage { get; set; }

        /// <summary>
        /// size=0x4
        /// type=char[100]
        /// offset=0x1d4
        /// </summary>
        public string PublishTopic { get; set; }

        /// <summary>
        /// size=0x4
        /// type=char[100]
        /// offset=0x254
        /// </summary>
        public string SubscribeTopic { get; set; }

        /// <summary>
        /// size=0x4
        /// type=int
        /// offset=0x8b1c
        /// </summary>
        public string AdditionalConfigurationData { get; set; }

        #endregion Public Properties
        #region Explicit Interface Properties

        /// <summary>
        /// The summaries above give fixed character sizes, but the property is an ordinary string,
        /// and no length is enforced when a value is set.
        /// </summary>
        string IMqttTestMutable.PublishMessage
        {
            get { return PublishMessage; }
            set { PublishMessage = value; }
        }

        /// <summary>
        /// Null or empty topics are stored unchanged, and nothing here checks topic syntax.
        /// </summary>
        string IMqttTestMutable.PublishTopic
        {
            get { return PublishTopic; }
            set { PublishTopic = value; }
        }

        string IMqttTestMutable.SubscribeTopic
        {
            get { return SubscribeTopic; }
            set { SubscribeTopic = value; }
        }

        /// <summary>
        /// DnsTest implements this same interface member, so code holding
        /// IAdditionalConfigurationDataFeatureMutable can set the value without knowing which kind
        /// of test it has.
        /// </summary>
        string IAdditionalConfigurationDataFeatureMutable.AdditionalConfigurationData
        {
            get { return AdditionalConfigurationData; }
            set { AdditionalConfigurationData = value; }
        }

        #endregion Explicit Interface Properties
    }
}
