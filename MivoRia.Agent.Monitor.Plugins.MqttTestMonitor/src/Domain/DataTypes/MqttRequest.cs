// ==============================================================================
// MqttRequest.cs: 
//
//  This file contains the definition for MQTT request.
// ==============================================================================

using System;

namespace MivoRia.Agent.Monitor.Plugins.MqttTestMonitor.Domain.DataTypes
{
    /// <summary>
    /// Turns a request kind, topic and message into a typed MQTT request and measures its UTF-8
    /// size. The three-argument constructor matches "publish" or "subscribe" ignoring case and
    /// falls back to Invalid. The two-argument constructor accepts only "subscribe" and leaves
    /// Message null.
    /// </summary>
    internal class MqttRequest
    {
        #region Properties
        public MqttRequestType RequestType { get; set; }
        public String Topic { get; set; }
        public String Message { get; set; }
        #endregion

        #region Constructors

        public MqttRequest(String requestType, String topic, String message)
        {
            // A null requestType matches neither constant, so it ends as Invalid.
            if (PublishRequest.Equals(requestType, StringComparison.InvariantCultureIgnoreCase))
            {
                RequestType = MqttRequestType.Publish;
            }
            else if (SubscribeRequest.Equals(requestType, StringComparison.InvariantCultureIgnoreCase))
            {
                RequestType = MqttRequestType.Subscribe;
            }
            else
            {
                RequestType = MqttRequestType.Invalid;
            }
            Topic = topic;
            Message = message;
        }

        public MqttRequest(String requestType, String topic)
        {
            // String.Compare with null sorts before "subscribe", so null gives Invalid; "publish"
            // is also Invalid here.
            RequestType = String.Compare(requestType, SubscribeRequest, true) == 0 ? MqttRequestType.Subscribe : MqttRequestType.Invalid;
            Topic = topic;
        }
        #endregion
        #region constants
        private const string SubscribeRequest = "subscribe";
        private const string PublishRequest = "publish";
        #endregion

        #region public methods
        /// <summary>
        /// calculates the size of the request (topic and message) in bytes
        /// using UTF-8 encoding
        /// </summary>
        /// <returns>the UTF-8 byte count of the topic and message</returns>
        public int GetRequestSizeInBytes()
        {
            // Concatenation treats a null Message as empty, so topic "a/b" with no message counts
            // 3 bytes; an "é" would add 2.
            string ec = this.Topic + this.Message;
            return System.Text.Encoding.UTF8.GetByteCount(ec);
        }
        #endregion
    }

    internal enum MqttRequestType
    {
        /// <summary>
        /// As the first member, Invalid is the enum's default value.
        /// </summary>
        Invalid,
        Subscribe,
        Publish
    }
}
