namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Stored as a byte, so the range is 0 to 255. Values are sparse: 8 to 10, 15 to 52 and others
    /// are unassigned.
    /// </summary>
    public enum AvailableMqttErrorCode :byte
    {
        /// <summary>
        /// Zero stands for no error and is not transmitted.
        /// </summary>
        None = 0,//index 0 for null coalescings (not sent over the wire)
        /// <summary>
        /// The trailing tokens name the matching wire error strings.
        /// </summary>
        DnsFailure = 1,//DNS_ERROR
        /// <summary>
        /// The CONNECT_ERROR wire token corresponds to this code.
        /// </summary>
        ConnectionFailure = 2,//CONNECT_ERROR
        /// <summary>
        /// The PUB_ERROR wire token corresponds to this code.
        /// </summary>
        PublishFailure = 3,//PUB_ERROR
        /// <summary>
        /// The SUB_ERROR wire token corresponds to this code.
        /// </summary>
        SubscribeFailure = 4,//SUB_ERROR
        /// <summary>
        /// The TIMEOUT wire token corresponds to this code.
        /// </summary>
        Timeout = 5,//TIMEOUT
        /// <summary>
        /// This code has no wire token comment.
        /// </summary>
        InvalidTopic = 6,

        /// <summary>
        /// For Sonar backwards compatibility
        /// </summary>
        InvalidRequest=7,

        /// <summary>
        /// CA-478, no steps was encountered.
        /// </summary>
        TransactionNoSteps=11,

        /// <summary>
        /// CA-478, invalid url was encountered.
        /// </summary>
        TransactionInvalidUrl=12,

        /// <summary>
        /// CA-478, too many steps was encountered.
        /// </summary>
        TransactionTooManySteps=13,

        /// <summary>
        /// CA-478, invalid transaction step: HEAD verb does not allow data to return and hence may return no data.
        /// </summary>
        TransactionVerbFailure=14,

        /// <summary>
        /// Content compare regex failure.
        /// </summary>
        OtherContentCompareRegexFailure=53,

        /// <summary>
        /// Address failure.
        /// </summary>
        OtherAddressFailure=58,

        /// <summary>
        /// We failed to reply or handle the request.
        /// </summary>
        Unknown=255,
        // members the BackEndDataObjects code (022/084) uses
        MqttConnect = ConnectionFailure,
        MqttDns = DnsFailure,
        MqttInternal = 8,
        MqttInvalidRequest = InvalidRequest,
        MqttInvalidTopic = InvalidTopic,
        MqttNetwork = 9,
        MqttProtocol = 10,
        MqttPublish = PublishFailure,
        MqttSslProtocol = 15,
        MqttSubscribe = SubscribeFailure,
        MqttTimeout = Timeout,
        MqttTransactionFailed = 16,
        MqttUnknown = Unknown,
        // names used by the Hawk synthetic library (009)
        Connection = ConnectionFailure, ConnectionRefused = ConnectionFailure, DnsResolutionFailure = DnsFailure,
        Generic = Unknown, InvalidHostNameFormat = InvalidRequest, OtherSocketFailure = MqttNetwork,
        PublishRefused = PublishFailure, SubscribeReceiveTimeout = Timeout, SubscribeRefused = SubscribeFailure,
        SubscribeTimeout = Timeout, SyntheicNodeJobInvalidUrl = TransactionInvalidUrl,
        ConnectionTimeOut = 17,
        DNSResolutionFailure = 18,
        InvalidUrl = 19,
        MqttConnectionError = 20,
        MqttDnsResolutionFailureError = 21,
        MqttPublishError = 22,
        MqttSubscribeError = 23,
        MqttSubscribeTimedOutError = 24,
        MqttUnContactableHostError = 25,
        MqttUnknownFailureError = 26
    }
}
