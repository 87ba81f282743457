/*
 * Holds MQTT test settings on BaseTest: client certificate bytes and passphrase, a message with
 * its publish topic, a subscribe topic and an extra configuration string. Every setting is one
 * auto-property, and the explicit mutable members, including the one from the additional
 * configuration feature interface, forward to it.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class MqttTest : BaseTest, IMqttTest, IMqttTestMutable
    {
        /// <summary>
        /// Kept as the list passed in, not a copy, and null until assigned.
        /// </summary>
        public IReadOnlyList<byte> CertificateData { get; set; }

        public TestPassword CertificatePassphrase { get; set; }

        public string PublishMessage { get; set; }

        public string PublishTopic { get; set; }

        public string SubscribeTopic { get; set; }

        /// <summary>
        /// Free text stored as given; nothing in this class parses it.
        /// </summary>
        public string AdditionalConfigurationData { get; set; }

        #region Implementation of IMqttTestMutable

        IReadOnlyList<byte> IMqttTestMutable.CertificateData
        {
            get => CertificateData;
            set => CertificateData = value;
        }

        TestPassword IMqttTestMutable.CertificatePassphrase
        {
            get => CertificatePassphrase;
            set => CertificatePassphrase = value;
        }

        string IMqttTestMutable.PublishMessage
        {
            get => PublishMessage;
            set => PublishMessage = value;
        }

        string IMqttTestMutable.PublishTopic
        {
            get => PublishTopic;
            set => PublishTopic = value;
        }

        string IMqttTestMutable.SubscribeTopic
        {
            get => SubscribeTopic;
            set => SubscribeTopic = value;
        }

        string IAdditionalConfigurationDataFeatureMutable.AdditionalConfigurationData
        {
            get => AdditionalConfigurationData;
            set => AdditionalConfigurationData = value;
        }


        #endregion

    }
}
